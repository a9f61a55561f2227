using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace VeltaDex.GUIControls
{
	/// <summary>
	/// A text box that holds a double within [Minimum, Maximum], defaulting to 0 to 100, and raises
	/// ValueChanged whenever Value is assigned.
	/// </summary>
	public class NumericTextBox : TextBox
	{

		public event EventHandler ValueChanged;

		// Stores the current value of the NumericTextBox.
		protected double numericValue;

		// Stores the minimum value allowed by the NumericTextBox.
		protected double minimum;

		// Stores the maximum value allowed by the NumericTextBox.
		protected double maximum;

		// Stores the previous text of the NumericTextBox in case an undo is needed.
		private String previousText;

		public NumericTextBox() 
		{
			// Value is assigned before the limits are set; 0 passes only because the fields still
			// hold their default of 0.
			Value = 0.0;
			minimum = 0.0;
			maximum = 100.0;

			previousText = Text;
		}

		/// <summary>
		/// Sets the minimum and maximum values allowed by the NumericTextBox.
		/// </summary>
		/// <param name="min">The smallest value allowed.</param>
		/// <param name="max">The largest vaue allowed.</param>
		public void SetLimits(double min, double max) 
		{
			// First check to see if the desired extremes are valid.
			if (min > max)
				throw new ArgumentOutOfRangeException("Minimum cannot exceed maximum.");

			// Set the minimum and maximum values.
			minimum = min;
			maximum = max;

			// Narrowing the limits clamps the current value into range, which also raises
			// ValueChanged.
			if (numericValue < minimum)
				Value = minimum;
			else if (numericValue > maximum)
				Value = maximum;
		} // end SetLimits()


		/// <summary>
		/// Causes the ValueChanged event to fire if there are subscribers.
		/// </summary>
		protected void FireValueChangedEvent()
		{
			// Raise the event if there are any subscribers.
			if (ValueChanged != null)
				ValueChanged(this, null);
		} // end FireValueChangedEvent

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Get the ASCII character from the keystroke.
			char ch = GUITools.GetAsciiCharacter(e.KeyValue, e.KeyValue);

			// Cancel the keystroke event if it's not a numeric value.
			if (!GUITools.IsValidNumericKey(ch))
				e.SuppressKeyPress = true;

			base.OnKeyDown(e);
		}

		protected override void OnValidated(EventArgs e)
		{
			try
			{
				// Set the value of the NumericTextBox.
				double newValue = Convert.ToDouble(Text);
				// The setter throws ArgumentOutOfRangeException for an out-of-range value; the
				// catch turns that into restoring the previous value.
				Value = newValue;
			}
			catch
			{
				// If the Convert method failed, then restore the original value.
				Value = Value;
			}

			base.OnValidated(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// Verify that the text was modified by the user.
			if (Modified)
			{
				// Check for an empty string (everything has been erased).
				if (Text.Trim() != string.Empty)
				{
					// Check that the new text is a valid partial numeric string.
					if (!GUITools.IsValidPartialNumericString(Text))
					{
						// Save the current cursor position.
						int cursorPosition = SelectionStart;
						
						// Restore the previous value.
						Text = previousText;

						// Restore cursor position.  If the cursor was beyond the end of the
						// restored string, move it to the end.  If the cursor was at the very
						// beginning of the string, then restore it to the beginning.
						if (cursorPosition >= Text.Length)
							SelectionStart = Text.Length;
						else if (cursorPosition <= 0)
							SelectionStart = 0;
						else
							SelectionStart = cursorPosition;
					}
					else
						previousText = Text;
				}
			}
			else
				previousText = Text;

			base.OnTextChanged (e);
		} // end OnTextChanged

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg,
											  System.Windows.Forms.Keys keyData)
		{
			// 0x100 is the Windows key-down message.
			if (msg.Msg == 0x100) // Key Down
			{
				if (keyData == Keys.Return || keyData == Keys.Return)
				{
					try
					{
						// Set the NumericTextBox value to the value of Text
						double newValue = Convert.ToDouble(Text);
						Value = newValue;
					}
					catch
					{
						// If the Convert method failed just restore the previous value.
						Value = Value;
					}
					DeselectAll();
					SelectionStart = Text.Length;

					// Returning true consumes Enter, so it never reaches a form's AcceptButton.
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);	
		}

		#region Properties
		[Description("The current value of the NumericTextBox control.")]
		[Category("Appearance")]
		public virtual double Value
		{
			get { return numericValue; }
			set 
			{
				// Check that value is within limits.
				if (value >= minimum && value <= maximum)
				{
					// Set the value.
					numericValue = value;

					// Display value in Text.
					GUITools.ControlSetText(this,this,numericValue.ToString());

					// Raise the ValueChanged event.
					FireValueChangedEvent();
				}
				else if (value < minimum)
					throw new ArgumentOutOfRangeException("Attempted to set Value below minimum.");
				else if (value > maximum)
					throw new ArgumentOutOfRangeException("Attempted to set Value above maximum.");
			} // end set value
		} // end Value

		[Category("Data")]
		[Description("The minimum value allowed in the NumericTextBox control.")]
		public virtual double Minimum
		{
			get { return minimum; }
			set 
			{	
				// Make sure that the input value is not larger than the maximum.
				if (value > maximum)
					throw new ArgumentOutOfRangeException("Minimum cannot exceed maximum.");
			
				// Set the minimum.
				minimum = value;

				// Values must stay within the specified limits.
				if (numericValue < minimum)
					Value = minimum;
			} 
		} // end Minimum

		[Category("Data")]
		[Description("The maximum value allowed in the NumericTextBox control.")]
		public virtual double Maximum
		{
			get { return maximum; }
			set 
			{	
				// Make sure that the input value is not smaller than the minimum.
				if (value < minimum)
					throw new ArgumentOutOfRangeException("Maximum cannot exceed minimum.");
			
				// Set the maximum.
				maximum = value;

				// Values must stay within the specified limits.
				if (numericValue > maximum)
					Value = maximum;
			} 
		} // end Maximum
		#endregion
	}
}
