/*
 * Handles a form's logging, its operator buttons, image-file selection, print-layout preview and
 * head and tank grid setup. Log messages go to the application event log and, when flagged, are
 * marshalled onto the UI thread to be appended to the status box under statusSyncLock. Picking a
 * .velvovo or .ism file opens it, fills the preview, position, copy, direction, quality and info
 * controls from its header, then draws the layout. Changes to media edges rebuild the layout by
 * reopening the file named in the path text box. The grid methods seed rows from tendingManager
 * and keep headRowEdit and tempHeadEditRow under headDataGridSyncLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using VeltaDex.Global;
using VeltaDex.GUIControls;
using VeltaDex.Image;
using VeltaDex.Motion;
using DoubleBoardLib;
using VeltaDex.Iris.Head;

namespace VeltaDex.Iris
{
    public partial class IrisGUI : System.Windows.Forms.Form
    {
        private void LogEvent(LogEventArgs e)
        {
			// A category of -1 keeps a message out of the application log, so it can only reach
			// the status window.
			if (appLog != null && e.Category != -1)
				appLog.WriteEntry(e.Message, e.LogEntryType, e.EventID, e.Category);

			// The newline is added after the event-log write, so log entries carry none but each
			// status-window entry ends its own line. The caller's LogEventArgs object is changed
			// by this.
			e.Message += "\r\n";

			if (e.DisplayInStatusWindow)
				WriteToStatusWindow(e);
        }

        /// <summary>
        /// Event-handler form of the method above, so it can be hooked to events that carry a
        /// sender.
        /// </summary>
        private void LogEvent(object sender, LogEventArgs e)
        {
			LogEvent(e);
        }
        
        private void WriteToStatusWindow(LogEventArgs e)
        {
			// Setting the selection colour and appending must happen together under the lock, or a
			// message from another thread could be appended in the wrong colour. Warning entries
			// have no case, so they reuse whatever colour was set last.
			MethodInvoker refresher = delegate()
			{
				lock (statusSyncLock)
				{
					switch (e.LogEntryType)
					{
						case EventLogEntryType.Error:
							GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Red);
							break;
						case EventLogEntryType.Information:
							GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Black);
							break;
					}
					status_RichTextBox.AppendText(string.Format("{0:G} -- {1}", DateTime.Now, e.Message));
					GUITools.ControlRefresh(this, status_RichTextBox);
				}
			};

			// RichTextBox must be touched on the thread that owns the form, so calls from worker
			// threads are marshalled with Invoke and wait for it to finish.
			if (InvokeRequired)
				Invoke(refresher);
			else
				refresher();
        }

		/// <summary>
		/// Plain-string form: always black text, with the same timestamp format and threading as
		/// the LogEventArgs form.
		/// </summary>
		private void WriteToStatusWindow(string s)
		{
			MethodInvoker refresher = delegate()
			{
				lock (statusSyncLock)
				{
					GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Black);
					status_RichTextBox.AppendText(string.Format("{0:G} -- {1}", DateTime.Now, s));
					GUITools.ControlRefresh(this, status_RichTextBox);
				}
			};

			if (InvokeRequired)
				Invoke(refresher);
			else
				refresher();
		}

		private void printJetID_Button_Click(object sender, EventArgs e)
		{
			TestPrint(IrisGlobalConfigObject.installFolderPath + jetIDFilePath);
		}

		/// <summary>
		/// Both checks must pass before GoToBulbOn runs: the carriage at home first, then a good
		/// carriage encoder. A failure produces a warning shown in the status window.
		/// </summary>
		private void enableUVBulb_Button_Click(object sender, EventArgs e)
		{
			try
			{
				if (!motionControl.CarriageIsHome)
					LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at the maintenance station before the lamps can be turned on.", EventLogEntryType.Warning, 0, 0, true));
				else if (!motionControl.CarriageEncoderIsOkay())
					LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The bulbs cannot be turned on while the motion controller is in an error state..", EventLogEntryType.Warning, 0, 0, true));
                else
                    GoToBulbOn();
			}
			catch (DMCCommException)
			{
				// A DMCCommException from any of the motion-controller calls is reported as a
				// missing controller, not shown as a message.
				EventExtensions.Fire(MotionControllerAbsentEvent, this);
			}
		}

		private void disableUVBulb_Button_Click(object sender, EventArgs e)
		{
            GoToBulbOff();
		}

		private void profileVoltages_Button_Click(object sender, EventArgs e)
		{
			// pauseRestJet is set under restJetSyncLock, which is the lock its other users are
			// expected to take too.
			lock (restJetSyncLock)
			{
				pauseRestJet = true; // make sure nothing else will interfere with the calibration
			}

			// The modal dialog blocks here until closed. The calibration is then reloaded from
			// configuration and handed to the carriage's voltage controller.
			voltageCalibrationDialog.ShowDialog();

			// A true result from InitVoltageCalibration is treated as failure and fires the
			// load-failure event.
			if (configObject.InitVoltageCalibration())
			{
				EventExtensions.Fire(VoltageCalibrationLoadFailureEvent, this);
				return;
			}

			try { carriage.CarriageController.VoltageController.LoadCalibrationTable(configObject.VoltageCalibrationElements); }
			catch (ArgumentException) { MessageBox.Show("There was an error loading the voltage calibration table.  Recalibrate the voltage controller and try again.", "Recalibrate Voltage Controller!"); }

			lock (restJetSyncLock)
			{
				pauseRestJet = false;
			}
		}

        private void browseImage_Button_Click(object sender, EventArgs e)
        {
			// Only the extension is checked here. The file itself is opened later by
			// SelectedImageChanged.
			if (velvovoFile_OpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				string ext = Path.GetExtension(velvovoFile_OpenFileDialog.FileName).ToLower();

				if (ext == ".velvovo" || ext == ".ism")
				{
					GUITools.ControlSetText(this, imagePath_TextBox, velvovoFile_OpenFileDialog.FileName);					
					
					try
					{
						// SelectedImageChanged returns false on every path shown, so this early
						// return is not taken.
						if (SelectedImageChanged(velvovoFile_OpenFileDialog.FileName))
							return;
					}
					catch (Exception ex)
					{
						// Any failure while loading, including a missing file or one that will not
						// open, is logged in red and clears the path box.
						LogEvent(new LogEventArgs("VELVOVO", ex.Message, EventLogEntryType.Error, 0, 0, true));
                        GUITools.ControlSetText(this, imagePath_TextBox, "");
					}
				}
				else
				{
					// Category -1 keeps this message in the status window only.
					LogEventArgs le = new LogEventArgs("VELVOVO", "ERROR:  Only .velvovo or .ism files may be selected.", EventLogEntryType.Error, 0, -1, true);
					LogEvent(le);
				}
			}
        }

        private void status_RichTextBox_Click(object sender, EventArgs e)
        {
            // Called on click and again on every text change, so the caret stays hidden in the
            // read-only log.
            HideCaret(status_RichTextBox.Handle);
        }

        private void status_RichTextBox_TextChanged(object sender, EventArgs e)
        {
            HideCaret(status_RichTextBox.Handle);
            // Moving the caret to the end and scrolling keeps the newest entry in view after each
            // append.
            status_RichTextBox.SelectionStart = status_RichTextBox.Text.Length;
            status_RichTextBox.ScrollToCaret();
        }

		private void leftMediaEdge_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			// The edge is stored in inches whatever units the box shows, then the layout preview
			// is redrawn.
			configObject.GuiSettings.SavedLeftPosition = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			RecalculateExistingLayout();
		}

        private void topMediaEdge_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			configObject.GuiSettings.SavedTopPosition = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			RecalculateExistingLayout();
		}

        /// <summary>
        /// Setting Handled to true discards the keystroke, so only characters that GUITools accepts
        /// reach the box.
        /// </summary>
        private void HandlePositiveNumericKeyPress(KeyPressEventArgs e)
        {
            if (GUITools.IsValidPositiveNumericKey(e.KeyChar))
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void HandleNumericKeyPress(KeyPressEventArgs e)
        {
            if (GUITools.IsValidNumericKey(e.KeyChar))
                e.Handled = false;
            else
                e.Handled = true;
        }

		/// <summary>
		/// Rebuilds the layout by reopening the file named in the path box. An empty path or a
		/// missing file leaves the current layout picture unchanged.
		/// </summary>
		private void RecalculateExistingLayout()
		{
			IrisVELVOVOFile3 singleFile = null;
			VELVOVOMultifile multiFile = null;
			string filePath = imagePath_TextBox.Text;

			if (filePath != null && filePath.Length > 0 && File.Exists(filePath))
			{
				if (Path.GetExtension(filePath).ToLower() == ".velvovo")
				{
					try
					{
						// The file is disposed in finally even when Open or RecalculateLayout
						// throws.
						singleFile = new IrisVELVOVOFile3(filePath, FileMode.Open, FileAccess.Read);
						if (singleFile.Open())
						{
							RecalculateLayout(singleFile);
						}
					}
					finally
					{
						if (singleFile != null)
							singleFile.Dispose();
					}
				}

				// An extension that is neither .velvovo nor .ism matches neither branch and draws
				// nothing.
				if (Path.GetExtension(filePath).ToLower() == ".ism")
				{
					try
					{
						multiFile = new VELVOVOMultifile(filePath);
						multiFile.Open();

						if (multiFile.IsOpen)
						{
							RecalculateLayout(multiFile);
						}
					}
					finally
					{
						if (multiFile != null)
							multiFile.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Both overloads turn the file's size into preview pixels and pass it to SetupLayout.
		/// </summary>
		private void RecalculateLayout(IrisVELVOVOFile3 file)
		{
			Rectangle imageRect = GetImageRectangle(file);
			SetupLayout(imageRect);
		}

		private void RecalculateLayout(VELVOVOMultifile file) 
		{
			Rectangle imageRect = GetImageRectangle(file);
			SetupLayout(imageRect);
		}

		/// <summary>
		/// The copy spinners hold counts, but BuildLayoutBitmap wants the number of extra copies,
		/// so 1 is subtracted. A value of 3 passes 2, and the loop's 0..2 range still draws three
		/// copies.
		/// </summary>
		private void SetupLayout(Rectangle imageRect)
		{
			double xOrigin = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			double yOrigin = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);

			double hGap = horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			double vGap = verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);

			layoutBitmap = BuildLayoutBitmap(imageRect, xOrigin, yOrigin, (int)(horizontalCopies_NumericUpDown.Value) - 1, hGap, (int)(verticalCopies_NumericUpDown.Value) - 1, vGap);

			// The method shown always returns a bitmap, so the picture box is updated on each
			// call.
			if (layoutBitmap != null)
				layout_PictureBox.Image = layoutBitmap;
		}

		private Rectangle GetImageRectangle(IrisVELVOVOFile3 file)  			// these are different from the VELVOVOFile2.Width and VELVOVOFile2.Height functions as
																		// those are in units of PosXMult axial motor encoder counts, not inches
		{
            // Dots divided by dots-per-inch gives inches, which the scale factors turn into
            // preview pixels. With 3000 dots at 300 DPI and a factor of 5, the width is 10 inches
            // and 50 pixels.
            double width, height;
			Rectangle layoutRect = new Rectangle();

			width = file.HorizontalDots / file.HorizontalDotsPerInch;
			height = file.VerticalDots / file.VerticalDotsPerInch;
			layoutRect.Location = new Point(0, 0);
			layoutRect.Width = (int)(Math.Round(width * widthScaleFactor));
			layoutRect.Height = (int)(Math.Round(height * heightScaleFactor));

			return layoutRect;
		}

		/// <summary>
		/// The multifile's Width and Height are used directly as inches and scaled the same way as
		/// single files.
		/// </summary>
		private Rectangle GetImageRectangle(VELVOVOMultifile file)
		{
			Rectangle layoutRect = new Rectangle();
			layoutRect.Location = new Point(0, 0);
			layoutRect.Width = (int)(Math.Round(file.Width * widthScaleFactor));
			layoutRect.Height = (int)(Math.Round(file.Height * heightScaleFactor));

			return layoutRect;
		}

		/// <summary>
		/// Draws a white, red-bordered rectangle for every copy, in rows and columns, on a bitmap
		/// the size of the picture box. Copies that fall outside it are clipped.
		/// </summary>
		private Bitmap BuildLayoutBitmap(Rectangle srcRect, double xOrigin, double yOrigin, int hCopies, double hGap, int vCopies, double vGap)
		{
			Bitmap layoutBitmap = null;
			Pen borderPen;
			Graphics graphics;
			int wBuff, hBuff;
			int nX, nY;
			int gapDotsX, gapDotsY;

            int xOriginDots = (int)(Math.Round(xOrigin * widthScaleFactor));
            int yOriginDots = (int)(Math.Round(yOrigin * heightScaleFactor));
			gapDotsX = (int)(Math.Round(hGap * widthScaleFactor));
			gapDotsY = (int)(Math.Round(vGap * heightScaleFactor));
			wBuff = layout_PictureBox.ClientRectangle.Width;
			hBuff = layout_PictureBox.ClientRectangle.Height;

			layoutBitmap = new Bitmap(wBuff, hBuff);

			graphics = Graphics.FromImage(layoutBitmap);

			borderPen = new Pen(Color.Red, 1.0f);

			for (nY = 0; nY <= vCopies; nY++)
			{
				// Each row moves down by one image height plus one gap. With yOriginDots 10,
				// height 40 and gap 5, the tops are 10, 55, 100.
				int curTop = yOriginDots + (srcRect.Height * nY) + (gapDotsY * nY);

				for (nX = 0; nX <= hCopies; nX++)
				{
					int curLeft = xOriginDots + (srcRect.Width * nX) + (gapDotsX * nX);
					// Width and height are reduced by 1 so the one-pixel border stays inside the
					// image area and neighbouring copies with no gap do not overlap.
					graphics.FillRectangle(Brushes.White, curLeft, curTop, srcRect.Width - 1, srcRect.Height - 1);
					graphics.DrawRectangle(borderPen, curLeft, curTop, srcRect.Width - 1, srcRect.Height - 1);
				}
			}

			graphics.Dispose();

			return layoutBitmap;
		}

        /// <summary>
        /// Runs on the UI thread through SelectedImageChanged. The file is disposed in finally, so
        /// values needed afterwards, such as the preview, are read while it is open.
        /// </summary>
        private void SelectedImageChangedVELVOVO(string imagePath)
		{
			IrisVELVOVOFile3 singlePreviewFile = null;

			try
			{
				singlePreviewFile = new IrisVELVOVOFile3(imagePath, FileMode.Open, FileAccess.Read);
				
				// Throwing here reaches the browse handler, which logs the message and clears the
				// path.
				if (!singlePreviewFile.Open())
					throw new ApplicationException("Could not open image file.");

				previewBitmap = singlePreviewFile.Preview;

				if (previewBitmap != null)
					preview_PictureBox.Image = previewBitmap;
				else
					preview_PictureBox.Image = null;

				// set up the values as they should be if there is no layout
				if (configObject.GuiSettings.LoadPositionsFromPrintFile && !(singlePreviewFile.TestPrint))
				{
					leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(singlePreviewFile.XOffset, 2));
					topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(singlePreviewFile.YOffset, 2));
					horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(singlePreviewFile.HorizontalCopyGap, 2));
					verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(singlePreviewFile.VerticalCopyGap, 2));
					horizontalCopies_NumericUpDown.Value = singlePreviewFile.HorizontalCopies;
					verticalCopies_NumericUpDown.Value = singlePreviewFile.VerticalCopies;
				}
				else if (singlePreviewFile.TestPrint)
				{
					horizontalCopies_NumericUpDown.Value = 1;
					verticalCopies_NumericUpDown.Value = 1;
					horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0.0);
					verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0.0);
				}

				// Index 1 means bidirectional and index 0 covers every other direction.
				if (singlePreviewFile.PrintModeDirection == PrintDirection.Bidirectional)
					printDirection_ComboBox.SelectedIndex = 1;
				else
					printDirection_ComboBox.SelectedIndex = 0;
				
				// Test prints lock the direction box to the value just chosen.
				if (singlePreviewFile.TestPrint)
					printDirection_ComboBox.Enabled = false;
				else
					printDirection_ComboBox.Enabled = true;

				printQuality_ComboBox.Items.Clear();

				// The quality set is chosen by the file's horizontal and vertical DPI. If none
				// matches, the list stays empty after the Clear above.
				QualitySet set = QualitySet.GetQualitySet(configObject.QualitySets, singlePreviewFile.PrintModeHorizontalDpi, singlePreviewFile.PrintModeVerticalDpi);

				if (set != null)
				{
					set.Sort();

					foreach (QualityMapping passes in set.Mappings)
						printQuality_ComboBox.Items.Add(passes);
				
					printQuality_ComboBox.SelectedIndex = 0; // in case it isn't found below
			
					// The first item is kept unless one has the same pass count as the file. The
					// break stops at the first match.
					foreach (QualityMapping passes in printQuality_ComboBox.Items)
					{
						if (passes.Passes == singlePreviewFile.PrintModePasses)
						{
							printQuality_ComboBox.SelectedItem = passes;
							break;
						}
					}
				}

				SetSingleImageInfoText(singlePreviewFile);
				RecalculateLayout(singlePreviewFile);
			}
			finally
			{
				if (singlePreviewFile != null)
					singlePreviewFile.Dispose();
			}
		}

		/// <summary>
		/// Shows size in mm or inches according to metricMachine, resolution, and whether the
		/// colour map holds colour channels, white channels or both.
		/// </summary>
		private void SetSingleImageInfoText(IrisVELVOVOFile3 singlePreviewFile)
		{
			StringBuilder sb = new StringBuilder();
			double height = singlePreviewFile.VerticalDots / singlePreviewFile.VerticalDotsPerInch;
			double width = singlePreviewFile.HorizontalDots / singlePreviewFile.HorizontalDotsPerInch;

			if (metricMachine)
			{
				sb.AppendFormat("Image size:  {0:f2} x {1:f2} mm", MathUtils.InchesToMillimeters(width), MathUtils.InchesToMillimeters(height));
				sb.AppendLine();
			}
			else
			{
				sb.AppendFormat("Image size:  {0:f2} x {1:f2} inches", width, height);
				sb.AppendLine();
			}
			
			sb.AppendFormat("Resolution:  {0:f3} x {1:f3} DPI", singlePreviewFile.HorizontalDotsPerInch, singlePreviewFile.VerticalDotsPerInch);
			sb.AppendLine();

			bool containsColor = false;
			bool containsWhite = false;

			// Colour is present when any channel name lacks "white", and white is present when any
			// name contains it. An empty colour list sets neither flag, so it shows "White".
			if (singlePreviewFile.ColorMap.Colors.TrueForAll(delegate(string s) { return s.Contains("white"); }) == false)
				containsColor = true;

			if (singlePreviewFile.ColorMap.Colors.Find(delegate(string s) { return s.Contains("white"); }) != null)
				containsWhite = true;

			if (containsColor && (containsWhite != false))
				sb.Append("Type:  Color + White");
			else if (containsColor && (!containsWhite))
				sb.Append("Type:  Color");
			else
				sb.Append("Type:  White");

			imageInfo_TextBox.Text = sb.ToString();
		}

		/// <summary>
		/// Same flow as the .velvovo loader, but the direction, DPI, pass count and resolution come
		/// from the first layer only. The preview comes from the file's global preview.
		/// </summary>
		private void SelectedImageChangedISM(string imagePath)
		{
			VELVOVOMultifile imageFile = null;
			List<IrisVELVOVOFile3> layers = null;

			try
			{
				imageFile = new VELVOVOMultifile(imagePath);

				imageFile.Open();

				if (imageFile.IsOpen)
					layers = imageFile.GetLayers<IrisVELVOVOFile3>();
				else
					throw new ApplicationException("Could not open image file.");

				if (layers != null && layers.Count > 0)
				{
					// The global preview is copied into a new Bitmap, so the picture box does not
					// depend on the multifile object disposed in finally.
					previewBitmap = new Bitmap(imageFile.GlobalPreview);

					if (previewBitmap != null)
						preview_PictureBox.Image = previewBitmap;
					else
						preview_PictureBox.Image = null;

					// set up the values as they should be if there is no layout
					if (configObject.GuiSettings.LoadPositionsFromPrintFile && !(imageFile.TestPrint))
					{
						leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(imageFile.XOffset, 2));
						topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(imageFile.YOffset, 2));
						horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(imageFile.HorizontalCopyGap, 2));
						verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, Math.Round(imageFile.VerticalCopyGap, 2));
						horizontalCopies_NumericUpDown.Value = imageFile.HorizontalCopies;
						verticalCopies_NumericUpDown.Value = imageFile.VerticalCopies;
					}
					else if (imageFile.TestPrint)
					{
						horizontalCopies_NumericUpDown.Value = 1;
						verticalCopies_NumericUpDown.Value = 1;
						horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0.0);
						verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0.0);
					}

					if (layers[0].PrintModeDirection == PrintDirection.Bidirectional)
						printDirection_ComboBox.SelectedIndex = 1;
					else
						printDirection_ComboBox.SelectedIndex = 0;

					if (imageFile.TestPrint)
						printDirection_ComboBox.Enabled = false;
					else
						printDirection_ComboBox.Enabled = true;

					printQuality_ComboBox.Items.Clear();

					QualitySet set = QualitySet.GetQualitySet(configObject.QualitySets, layers[0].PrintModeHorizontalDpi, layers[0].PrintModeVerticalDpi);

					if (set != null)
					{
						set.Sort();

						foreach (QualityMapping passes in set.Mappings)
							printQuality_ComboBox.Items.Add(passes);

						printQuality_ComboBox.SelectedIndex = 0; // in case it isn't found below

						foreach (QualityMapping passes in printQuality_ComboBox.Items)
						{
							if (passes.Passes == layers[0].PrintModePasses)
							{
								printQuality_ComboBox.SelectedItem = passes;
								break;
							}
						}
					}

					SetMultiImageInfoText(imageFile, layers);
					RecalculateLayout(imageFile);
				}
				else
					throw new ApplicationException("Image file contains no layers.");
			}
			finally
			{
				// Every layer returned by GetLayers is disposed along with the multifile, even
				// when a step above throws.
				if (layers != null && layers.Count > 0)
				{
					foreach (IrisVELVOVOFile3 l in layers)
						l.Dispose();
				}

				if (imageFile != null)
					imageFile.Dispose();
			}
		}

		/// <summary>
		/// Size comes from the multifile, resolution from the first layer, and type from every
		/// layer in order. Two layers, one colour-only and one white-only, give "Type:  Color /
		/// White".
		/// </summary>
		private void SetMultiImageInfoText(VELVOVOMultifile multiFile, List<IrisVELVOVOFile3> layers)
		{
			StringBuilder sb = new StringBuilder();

			if (metricMachine)
			{
				sb.AppendFormat("Image size:  {0:f2} x {1:f2} mm", MathUtils.InchesToMillimeters(multiFile.Width), MathUtils.InchesToMillimeters(multiFile.Height));
				sb.AppendLine();
			}
			else
			{
				sb.AppendFormat("Image size:  {0:f2} x {1:f2} inches", multiFile.Width, multiFile.Height);
				sb.AppendLine();
			}

			sb.AppendFormat("Resolution:  {0:f3} x {1:f3} DPI", layers[0].HorizontalDotsPerInch, layers[0].VerticalDotsPerInch);
			sb.AppendLine();
			sb.Append("Type:  ");

			bool containsColor;
			bool containsWhite;

			for (int i = 0; i < layers.Count; i++)
			{
				containsColor = false;		// used to reinitialize the bools each time thru the loop
				containsWhite = false;

				if (layers[i].ColorMap.Colors.TrueForAll(delegate(string s) { return s.Contains("white"); }) == false)
					containsColor = true;

				if (layers[i].ColorMap.Colors.Find(delegate(string s) { return s.Contains("white"); }) != null)
					containsWhite = true;

				if (containsColor && (containsWhite != false))
					sb.Append("Color + White");
				else if (containsColor && (!containsWhite))
					sb.Append("Color");
				else
					sb.Append("White");

				// The separator goes between entries only, never after the last layer.
				if (i < layers.Count - 1)
					sb.Append(" / ");
			}

			imageInfo_TextBox.Text = sb.ToString();
		}

		/// <summary>
		/// Clears preview, layout, quality list and info together, so no control is left describing
		/// a file that is no longer selected.
		/// </summary>
		private void SelectedImageChangedInvalid()
		{
			preview_PictureBox.Image = null;
			previewBitmap = null;
            layout_PictureBox.Image = null;
            layoutBitmap = null;
            printQuality_ComboBox.Items.Clear();
            imageInfo_TextBox.Clear();
		}

        /// <summary>
        /// Reloads the quality sets, then picks the loader by extension and runs it on the UI
        /// thread. A true result from InitQualitySets is treated as failure: the failure event
        /// fires and nothing else runs.
        /// </summary>
        private bool SelectedImageChanged(string imagePath)
		{
			MethodInvoker velvovoInvoker = null;
			MethodInvoker ismInvoker = null;
			MethodInvoker nullInvoker = null;
			MethodInvoker invoker = null;

            if (configObject.InitQualitySets())
            {
				EventExtensions.Fire(QualityDefsLoadFailureEvent, this);
				return false;
            }

			// An empty or null path clears the screen through SelectedImageChangedInvalid. A path
			// to a file that does not exist throws instead.
			if (imagePath != null && imagePath != "")
			{
				if (!File.Exists(imagePath))
					throw new FileNotFoundException("ERROR:  The selected file does not exist.");

				// This try covers only choosing the delegate. The loading itself runs in Invoke or
				// invoker() below, so its exceptions pass straight to the caller.
				try
				{
					GUITools.ControlSetText(this, imageInfo_TextBox, "");

					if (Path.GetExtension(imagePath).ToLower() == ".velvovo")
					{
						if (velvovoInvoker == null)
						{
							velvovoInvoker = delegate()
							{
								SelectedImageChangedVELVOVO(imagePath);
							};
						}
						
						invoker = velvovoInvoker;
					}

					if (Path.GetExtension(imagePath).ToLower() == ".ism")
					{
						if (ismInvoker == null)
						{
							ismInvoker = delegate()
							{
								SelectedImageChangedISM(imagePath);
							};
						}

						invoker = ismInvoker;
					}
				}
				catch
				{
					preview_PictureBox.Image = null;
					previewBitmap = null;
					GUITools.ControlSetText(this, imageInfo_TextBox, "");

					throw new ApplicationException("ERROR:  There was an error opening the selected image file.");
				}
			}
			else
			{
				if (nullInvoker == null)
				{
					nullInvoker = delegate()
					{
						SelectedImageChangedInvalid();
					};
				}

				invoker = nullInvoker;
			}

			// A path whose extension is neither .velvovo nor .ism leaves invoker null, so the screen
			// keeps whatever the last file showed.
			if (invoker != null)
			{
				if (this.InvokeRequired)
					Invoke(invoker);
				else
					invoker();
			}

			return false;
		}

		/// <summary>
		/// Builds one head row per module and one tank row per tank, in enumeration order. The
		/// dictionaries map each row index to its head address or tank colour.
		/// </summary>
		private void InitGridView()
		{
			int address;

			int newRow = 0;

			lastInkLowMessageTimes = new Dictionary<string, DateTime>();
			headModuleOrderInDataGrid = new Dictionary<int, int>();
			tankModuleOrderInDataGrid = new Dictionary<int, string>();

			foreach (ZenlaVoHeadStats head in tendingManager.HeadModules)
			{
				address = head.Address;

				headData_DataGridView.Rows.Add();
				headData_DataGridView.Rows[newRow].Cells["headNum_DataGridViewColumn"].Value = address;
				headModuleOrderInDataGrid.Add(newRow, address);

				newRow++;
			}

			newRow = 0;

			foreach (IrisTank tank in tendingManager.TankModules.Values)
			{
				tankData_DataGridView.Rows.Add();
				tankData_DataGridView.Rows[newRow].Cells["tankColor_DataGridViewColumn"].Value = tank.Color;
				// Every tank's last low-ink time starts at DateTime.MinValue. Two tanks with the
				// same colour would make Add throw.
				lastInkLowMessageTimes.Add(tank.Color, DateTime.MinValue);
				tankModuleOrderInDataGrid.Add(newRow, tank.Color);

				newRow++;
			}

            // Clears the default selection the grids make when rows are added.
            DeselectAllDataGridViewCells();
		}

        private void DeselectAllDataGridViewCells()
        {
            foreach (DataGridViewRow row in headData_DataGridView.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Selected = false;
                }
            }

            foreach (DataGridViewRow row in tankData_DataGridView.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Selected = false;
                }
            }
        }

		/// <summary>
		/// Keeps a fresh temporary row only when the cancelled row sits just above the new-row
		/// placeholder and past every existing head module. With 4 modules and 6 grid rows, that is
		/// headRowEdit 4. Otherwise the edit state is reset.
		/// </summary>
		private void headData_DataGridView_CancelRowEdit(object sender, QuestionEventArgs e)
		{
			lock (headDataGridSyncLock)
			{
				if (headRowEdit == headData_DataGridView.Rows.Count - 2 &&
					headRowEdit == tendingManager.HeadModules.Count)
						tempHeadEditRow = new DataGridViewRow();
				else
				{
					tempHeadEditRow = null;
					headRowEdit = -1;
				}
			}
		}

		/// <summary>
		/// Reports the row as dirty only when the current cell has uncommitted changes.
		/// </summary>
		private void headData_DataGridView_RowDirtyStateNeeded(object sender, QuestionEventArgs e)
		{
			lock (headDataGridSyncLock)
			{
				e.Response = headData_DataGridView.IsCurrentCellDirty;
			}
		}

		/// <summary>
		/// Creates the temporary edit row only when the new row's index equals the head-module
		/// count, which is the first position after the existing modules.
		/// </summary>
		private void headData_DataGridView_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
		{
			lock (headDataGridSyncLock)
			{
				if (tendingManager.HeadModules.Count == e.Row.Index)
				{
					tempHeadEditRow = new DataGridViewRow();
					headRowEdit = -1;
				}
			}
		}
    }
}
