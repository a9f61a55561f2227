/*
 * Shows a preview image and file details in a panel beside an extended open-file dialog while the
 * user browses for print image files. OnFileNameChanged lower-cases the path and checks its
 * extension. Paths ending in ".velvovo" are read as a single VELVOVOFile3. Paths ending in ".ism"
 * or ".ajp" are read as a VELVOVOMultifile, and its first layer fills the per-layer labels. The
 * preview picture box holds a bitmap that each handler disposes before replacing or clearing it,
 * and any read failure blanks every field.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using VeltaDex.Image;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for OpenVelvovoFileDialog.
	/// </summary>
	public class OpenVELVOVOFileDialog : OpenFileDialogEx
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Designer-created controls; each "...Value" label is filled by OnFileNameChanged and
		/// cleared when nothing can be shown.
		/// </summary>
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox pbxPreview;
		private System.Windows.Forms.Label resolutionLabel;
		private System.Windows.Forms.Label sizeLabel;
		private System.Windows.Forms.Label sizeValue;
		private System.Windows.Forms.Label resolutionValue;
		private System.Windows.Forms.Label passValue;
		private System.Windows.Forms.Label passLabel;
		private System.Windows.Forms.Label dirValue;
		private System.Windows.Forms.Label dirLabel;
		private System.Windows.Forms.Label vdpiValue;
		private System.Windows.Forms.Label vdpiLabel;
		private System.Windows.Forms.Label layerValue;
		private System.Windows.Forms.Label layerLabel;
		private System.Windows.Forms.GroupBox printmodeGroupbox;

		public OpenVELVOVOFileDialog()
		{			
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();			
		}
		
		private System.Windows.Forms.Label bppValue;
		private System.Windows.Forms.Label bppLabel;
		private System.Windows.Forms.Label verValue;
		private System.Windows.Forms.Label verLabel;

		/// <summary>
		/// Called with the selected path; fills the preview and labels for recognised extensions,
		/// otherwise clears them.
		/// </summary>
		public override void OnFileNameChanged(string filePath)
		{			
			// Lower-casing makes the extension tests case-insensitive, so "C:\Art\Logo.ISM"
			// becomes "c:\art\logo.ism" and takes the multifile branch; the lower-cased path is
			// also the one opened.
			filePath = filePath.ToLower();
			if(filePath.EndsWith(".velvovo")||filePath.EndsWith(".ism")||filePath.EndsWith(".ajp"))
			{
				// The previous bitmap is released before a new one is assigned, so browsing many
				// files does not accumulate undisposed images.
				if(pbxPreview.Image!=null)
					pbxPreview.Image.Dispose();
				try
				{
					if(filePath.EndsWith(".velvovo"))
					{
						VELVOVOFile3 layer=new VELVOVOFile3(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
						layer.Open();
						pbxPreview.Image = layer.Preview;
						
						bppValue.Text=layer.BitsPerPixel.ToString();
						verValue.Text=layer.Version.ToString("0.0");
						resolutionValue.Text=layer.HorizontalDotsPerInch.ToString("0.000")+"h x "+layer.VerticalDotsPerInch.ToString("0.000")+"v";
						// Physical size in inches is dots divided by dots per inch on each axis,
						// e.g. 3600 horizontal dots at 360 dpi shows "10.0".
						sizeValue.Text=(layer.HorizontalDots/layer.HorizontalDotsPerInch).ToString("0.0")+" x "+(layer.VerticalDots/layer.VerticalDotsPerInch).ToString("0.0");

						passValue.Text=layer.PrintModePasses.ToString();
						dirValue.Text=layer.PrintModeDirection.ToString();
						vdpiValue.Text=layer.PrintModeHorizontalDpi.ToString("0.000")+" x "+layer.PrintModeVerticalDpi.ToString("0.000");
						// A single-file image always reports one layer.
						layerValue.Text="1";
						layer.Dispose();
						
					}
					else 
					{
						VELVOVOMultifile multifile=new VELVOVOMultifile(filePath);
						multifile.Open();
						// The global preview is cloned into a separate bitmap; a missing preview
						// leaves the box empty rather than throwing.
						pbxPreview.Image = multifile.GlobalPreview==null?null:(Bitmap)multifile.GlobalPreview.Clone();
						
						List<VELVOVOFile3> layers=multifile.GetLayers<VELVOVOFile3>();
						
						// Only the first layer supplies bpp, version, resolution and print-mode
						// values; an empty layer list throws here and the catch block blanks all
						// fields.
						VELVOVOFile3 layer=layers[0];
						bppValue.Text=layer.BitsPerPixel.ToString();
						verValue.Text=layer.Version.ToString("0.0");
						resolutionValue.Text=layer.HorizontalDotsPerInch.ToString("0.000")+"h x "+layer.VerticalDotsPerInch.ToString("0.000")+"v";
						// Multifile size comes from the container's own Width and Height, not from
						// a layer's dots and dpi.
						sizeValue.Text=multifile.Width.ToString("0.0")+" x "+multifile.Height.ToString("0.0");
						
						passValue.Text=layer.PrintModePasses.ToString();
						dirValue.Text=layer.PrintModeDirection.ToString();
						vdpiValue.Text=layer.PrintModeHorizontalDpi.ToString("0.000")+" x "+layer.PrintModeVerticalDpi.ToString("0.000");
						layerValue.Text=layers.Count.ToString();
						// The container is disposed first, then each layer it returned.
						multifile.Dispose();

						foreach(VELVOVOFile3 l in layers)
							l.Dispose();
					}
				
				}
				catch(Exception)
				{
					// On any read or parse failure, the preview and every value label are reset so
					// no stale data from a previous file remains.
					if(pbxPreview.Image!=null)
						pbxPreview.Image.Dispose();
					pbxPreview.Image = null;
					bppValue.Text=string.Empty;
					verValue.Text=string.Empty;
					resolutionValue.Text=string.Empty;
					sizeValue.Text=string.Empty;
					
					passValue.Text=string.Empty;
					dirValue.Text=string.Empty;
					vdpiValue.Text=string.Empty;
					layerValue.Text=string.Empty;
				}
			}
			else
			{
				// Files with other extensions get the same blank state as a failed read.
				if(pbxPreview.Image!=null)
					pbxPreview.Image.Dispose();
				pbxPreview.Image = null;
				bppValue.Text=string.Empty;
				verValue.Text=string.Empty;
				resolutionValue.Text=string.Empty;
				sizeValue.Text=string.Empty;
				
				passValue.Text=string.Empty;
				dirValue.Text=string.Empty;
				vdpiValue.Text=string.Empty;
				layerValue.Text=string.Empty;
			}			
		}

		/// <summary>
		/// Moving to another folder drops only the preview image; the text labels keep their last
		/// values.
		/// </summary>
		public override void OnFolderNameChanged(string folderName)
		{			
			if(pbxPreview.Image!=null)
				pbxPreview.Image.Dispose();
			pbxPreview.Image = null;
		}

		/// <summary>
		/// Releases the preview bitmap when the dialog closes.
		/// </summary>
		public override void OnClosingDialog()
		{			
			if(pbxPreview.Image!=null)
				pbxPreview.Image.Dispose();
			pbxPreview.Image = null;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pbxPreview = new System.Windows.Forms.PictureBox();
			this.resolutionLabel = new System.Windows.Forms.Label();
			this.sizeLabel = new System.Windows.Forms.Label();
			this.sizeValue = new System.Windows.Forms.Label();
			this.resolutionValue = new System.Windows.Forms.Label();
			this.passValue = new System.Windows.Forms.Label();
			this.passLabel = new System.Windows.Forms.Label();
			this.dirValue = new System.Windows.Forms.Label();
			this.dirLabel = new System.Windows.Forms.Label();
			this.vdpiValue = new System.Windows.Forms.Label();
			this.vdpiLabel = new System.Windows.Forms.Label();
			this.layerValue = new System.Windows.Forms.Label();
			this.layerLabel = new System.Windows.Forms.Label();
			this.printmodeGroupbox = new System.Windows.Forms.GroupBox();
			this.bppValue = new System.Windows.Forms.Label();
			this.bppLabel = new System.Windows.Forms.Label();
			this.verValue = new System.Windows.Forms.Label();
			this.verLabel = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbxPreview)).BeginInit();
			this.printmodeGroupbox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.pbxPreview);
			this.groupBox1.Location = new System.Drawing.Point(5, 30);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(225, 213);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Preview";
			// 
			// pbxPreview
			// 
			this.pbxPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pbxPreview.Location = new System.Drawing.Point(3, 16);
			this.pbxPreview.Name = "pbxPreview";
			this.pbxPreview.Size = new System.Drawing.Size(219, 194);
			this.pbxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pbxPreview.TabIndex = 4;
			this.pbxPreview.TabStop = false;
			// 
			// resolutionLabel
			// 
			this.resolutionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.resolutionLabel.Location = new System.Drawing.Point(5, 261);
			this.resolutionLabel.Name = "resolutionLabel";
			this.resolutionLabel.Size = new System.Drawing.Size(62, 14);
			this.resolutionLabel.TabIndex = 4;
			this.resolutionLabel.Text = "Resolution:";
			// 
			// sizeLabel
			// 
			this.sizeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.sizeLabel.Location = new System.Drawing.Point(5, 279);
			this.sizeLabel.Name = "sizeLabel";
			this.sizeLabel.Size = new System.Drawing.Size(60, 14);
			this.sizeLabel.TabIndex = 5;
			this.sizeLabel.Text = "Size(inch):";
			// 
			// sizeValue
			// 
			this.sizeValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.sizeValue.Location = new System.Drawing.Point(73, 279);
			this.sizeValue.Name = "sizeValue";
			this.sizeValue.Size = new System.Drawing.Size(158, 14);
			this.sizeValue.TabIndex = 8;
			// 
			// resolutionValue
			// 
			this.resolutionValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.resolutionValue.Location = new System.Drawing.Point(73, 261);
			this.resolutionValue.Name = "resolutionValue";
			this.resolutionValue.Size = new System.Drawing.Size(158, 14);
			this.resolutionValue.TabIndex = 7;
			// 
			// passValue
			// 
			this.passValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.passValue.Location = new System.Drawing.Point(80, 18);
			this.passValue.Name = "passValue";
			this.passValue.Size = new System.Drawing.Size(136, 14);
			this.passValue.TabIndex = 10;
			// 
			// passLabel
			// 
			this.passLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.passLabel.Location = new System.Drawing.Point(23, 18);
			this.passLabel.Name = "passLabel";
			this.passLabel.Size = new System.Drawing.Size(38, 14);
			this.passLabel.TabIndex = 9;
			this.passLabel.Text = "Pass:";
			// 
			// dirValue
			// 
			this.dirValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.dirValue.Location = new System.Drawing.Point(80, 32);
			this.dirValue.Name = "dirValue";
			this.dirValue.Size = new System.Drawing.Size(136, 14);
			this.dirValue.TabIndex = 12;
			// 
			// dirLabel
			// 
			this.dirLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.dirLabel.Location = new System.Drawing.Point(4, 32);
			this.dirLabel.Name = "dirLabel";
			this.dirLabel.Size = new System.Drawing.Size(56, 14);
			this.dirLabel.TabIndex = 11;
			this.dirLabel.Text = "Direction:";
			// 
			// vdpiValue
			// 
			this.vdpiValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.vdpiValue.Location = new System.Drawing.Point(80, 49);
			this.vdpiValue.Name = "vdpiValue";
			this.vdpiValue.Size = new System.Drawing.Size(136, 14);
			this.vdpiValue.TabIndex = 14;
			// 
			// vdpiLabel
			// 
			this.vdpiLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.vdpiLabel.Location = new System.Drawing.Point(3, 49);
			this.vdpiLabel.Name = "vdpiLabel";
			this.vdpiLabel.Size = new System.Drawing.Size(71, 14);
			this.vdpiLabel.TabIndex = 13;
			this.vdpiLabel.Text = "HDpi x VDpi:";
			// 
			// layerValue
			// 
			this.layerValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.layerValue.Location = new System.Drawing.Point(73, 294);
			this.layerValue.Name = "layerValue";
			this.layerValue.Size = new System.Drawing.Size(158, 14);
			this.layerValue.TabIndex = 16;
			// 
			// layerLabel
			// 
			this.layerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.layerLabel.Location = new System.Drawing.Point(5, 294);
			this.layerLabel.Name = "layerLabel";
			this.layerLabel.Size = new System.Drawing.Size(42, 14);
			this.layerLabel.TabIndex = 15;
			this.layerLabel.Text = "Layer:";
			// 
			// printmodeGroupbox
			// 
			this.printmodeGroupbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.printmodeGroupbox.Controls.Add(this.vdpiValue);
			this.printmodeGroupbox.Controls.Add(this.passValue);
			this.printmodeGroupbox.Controls.Add(this.vdpiLabel);
			this.printmodeGroupbox.Controls.Add(this.passLabel);
			this.printmodeGroupbox.Controls.Add(this.dirValue);
			this.printmodeGroupbox.Controls.Add(this.dirLabel);
			this.printmodeGroupbox.Location = new System.Drawing.Point(8, 310);
			this.printmodeGroupbox.Name = "printmodeGroupbox";
			this.printmodeGroupbox.Size = new System.Drawing.Size(223, 74);
			this.printmodeGroupbox.TabIndex = 17;
			this.printmodeGroupbox.TabStop = false;
			this.printmodeGroupbox.Text = "Print Mode";
			// 
			// bppValue
			// 
			this.bppValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.bppValue.Location = new System.Drawing.Point(47, 246);
			this.bppValue.Name = "bppValue";
			this.bppValue.Size = new System.Drawing.Size(49, 14);
			this.bppValue.TabIndex = 19;
			// 
			// bppLabel
			// 
			this.bppLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.bppLabel.Location = new System.Drawing.Point(5, 246);
			this.bppLabel.Name = "bppLabel";
			this.bppLabel.Size = new System.Drawing.Size(36, 14);
			this.bppLabel.TabIndex = 18;
			this.bppLabel.Text = "Bpp:";
			// 
			// verValue
			// 
			this.verValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.verValue.Location = new System.Drawing.Point(175, 246);
			this.verValue.Name = "verValue";
			this.verValue.Size = new System.Drawing.Size(49, 14);
			this.verValue.TabIndex = 21;
			// 
			// verLabel
			// 
			this.verLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.verLabel.Location = new System.Drawing.Point(133, 246);
			this.verLabel.Name = "verLabel";
			this.verLabel.Size = new System.Drawing.Size(36, 14);
			this.verLabel.TabIndex = 20;
			this.verLabel.Text = "Ver:";
			// 
			// OpenVELVOVOFileDialog
			// 
			this.Controls.Add(this.verValue);
			this.Controls.Add(this.verLabel);
			this.Controls.Add(this.bppValue);
			this.Controls.Add(this.bppLabel);
			this.Controls.Add(this.layerValue);
			this.Controls.Add(this.layerLabel);
			this.Controls.Add(this.printmodeGroupbox);
			this.Controls.Add(this.sizeValue);
			this.Controls.Add(this.resolutionValue);
			this.Controls.Add(this.sizeLabel);
			this.Controls.Add(this.resolutionLabel);
			this.Controls.Add(this.groupBox1);
			this.Name = "OpenVELVOVOFileDialog";
			this.Size = new System.Drawing.Size(236, 387);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbxPreview)).EndInit();
			this.printmodeGroupbox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
