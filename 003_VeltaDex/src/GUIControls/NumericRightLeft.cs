/*
 * A small spin control: a text box between a left and a right arrow image, holding a double in
 * numericValue. The left arrow steps down and the right arrow steps up by Increment while staying
 * within Minimum and Maximum. Pressing Enter in the text box parses the typed text and accepts it
 * only inside that range. Every accepted change goes through FireValueChangedEvent, which rewrites
 * the text and raises ValueChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using VeltaDex.Properties;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for NumericRightLeft.
	/// </summary>
	public class NumericRightLeft : System.Windows.Forms.UserControl
	{
		public event EventHandler ValueChanged;
		/// <summary>
		/// The defaults give a range of 0 to 100, steps of 1 and two decimal places.
		/// </summary>
		private double numericValue;
		private int decimalPlaces = 2;
		private double minimum;
		private double maximum = 100;
		private double increment = 1;
		private bool readOnly;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TextBox textBox1;

		public NumericRightLeft()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Rewrites the text with a fixed-point pattern built from decimalPlaces, so with 2 places
		/// 3.14159 shows as "3.14"; handlers receive null as the event arguments.
		/// </summary>
		private void FireValueChangedEvent()
		{
			textBox1.Text = String.Format("{0:f" + decimalPlaces + "}",this.Value);
			textBox1.SelectionStart = 0;
			textBox1.SelectionLength = 0;
			if(ValueChanged != null)ValueChanged(this, null);
		}

		/// <summary>
		/// Digits, '.', '-' and Backspace pass through and Enter commits the typed text. Every other
		/// character is swallowed.
		/// </summary>
		private void textBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(IsValidNumericKey(e.KeyChar))
			{
				e.Handled = false;
			}
			else if(e.KeyChar == System.Convert.ToChar(System.Windows.Forms.Keys.Return))
			{
				e.Handled = true;
				try
				{
					// Parsing uses the current culture. Text that fails to parse is caught below
					// and an out-of-range number is ignored; either way numericValue and the typed
					// text stay as they are and no event is raised.
					double val = System.Convert.ToDouble(textBox1.Text);
					if(val >= minimum && val <= maximum)
					{
						numericValue = val;
						
						FireValueChangedEvent();
					}
				}
				catch{}
			}
			else if(e.KeyChar == '\b')
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}

		private bool IsValidNumericKey(System.Char KeyPressed)
		
			//This subroutine allows numbers, minus sign and decimal point
		{
			//Numbers from 0 to 9 acceptable
			if ((Char.IsDigit(KeyPressed)) || 
				//Allow a decimal on the screen
				(KeyPressed == '.') ||
				// Allow negative numbers as well 
				(KeyPressed == '-'))	
			{
				return true;
			}
			return false;
		}

		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
			// Steps only if the result stays at or above minimum: with minimum 0, increment 1 and
			// value 0.5, nothing happens.
			if(this.numericValue >= this.minimum + this.increment)
			{
				this.numericValue = this.numericValue - this.increment;

				FireValueChangedEvent();
			}
		}

		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			// Mirrors the left arrow: with maximum 100 and increment 1, 99.5 stays put while 99
			// steps to 100.
			if(this.numericValue <= this.maximum - this.increment)
			{
				this.numericValue = this.numericValue + this.increment;

				FireValueChangedEvent();
			}
		}

		#region Properties

		[Category("Behavior")]
		[Description("Indicates whether the edit box is read-only.")]

		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}

			set
			{
				readOnly = value;

				//These assignments must occur in the main thread.  
				VeltaDex.GUIControls.GUITools.ControlSetProperty(this, this,
					new MethodInvoker(delegate() { this.textBox1.ReadOnly = value; }));
			}
		}

		[Category("Appearance")]
		[Description("The current value of the numeric right-left control.")]
		public double Value
		{
			get
			{
				return this.numericValue;
			}

			set
			{
				// Unlike the arrows and Enter, this does no range check, and the event fires even
				// when the value is unchanged.
				this.numericValue = value;

				FireValueChangedEvent();
			}
		}

		/// <summary>
		/// Changing a limit does not re-check the current value.
		/// </summary>
		[Category("Data")]
		[Description("Indicates the minimum value for the numeric right-left control.")]
		public double Minimum
		{
			get
			{
				return minimum;
			}

			set
			{
				minimum = value;
			}
		}

		[Category("Data")]
		[Description("Indicates the maximum value for the numeric right-left control.")]
		public double Maximum
		{
			get
			{
				return maximum;
			}

			set
			{
				maximum = value;
			}
		}

		[Category("Data")]
		[Description("Indicates the amount to increment or decrement with each button click.")]
		public double Increment
		{
			get
			{
				return increment;
			}

			set
			{
				increment = value;
			}
		}

		[Category("Data")]
		[Description("Indicates the number of decimal places to display.")]
		public int DecimalPlaces
		{
			get
			{
				return this.decimalPlaces;
			}

			// Takes effect the next time the text is rewritten, not immediately.
			set
			{
				this.decimalPlaces = value;
			}
		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only when disposing is true; the base class is called
			// in either case.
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
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox2
			// 
			this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.pictureBox2.Image = ((System.Drawing.Image)(Resources.right));
			this.pictureBox2.Location = new System.Drawing.Point(106, 1);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(14, 16);
			this.pictureBox2.TabIndex = 1;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(Resources.left));
			this.pictureBox1.Location = new System.Drawing.Point(0, 1);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(14, 16);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(14, -1);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(92, 20);
			this.textBox1.TabIndex = 2;
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
			// 
			// NumericRightLeft
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.Name = "NumericRightLeft";
			this.Size = new System.Drawing.Size(120, 18);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		
	}
}
