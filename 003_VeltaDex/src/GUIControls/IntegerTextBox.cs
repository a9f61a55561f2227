using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Implements a NumericTextBox which also accepts strictly integer values.
	/// </summary>
	public class IntegerTextBox : NumericTextBox
	{
		/// <summary>
		/// Stores the integer value.
		/// </summary>
		protected int integerValue;

		/// <summary>
		/// Handled = true blocks characters outside the integer rules from reaching the text.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (GUITools.IsValidIntegerKey(e.KeyChar))
				e.Handled = false;
			else
				e.Handled = true;

			base.OnKeyPress(e);
		}

		protected override void OnValidating(CancelEventArgs e)
		{
			try
			{
				// Try to convert text to an integer.
				int i = Convert.ToInt32(Text);
				e.Cancel = false;
				integerValue = i;
			}
			catch
			{
				// Cancelling keeps focus in the box after the text has been reset to "0".
				e.Cancel = true;
				GUITools.ControlSetText(this,this,"0");
				integerValue = 0;
			}
			base.OnValidating(e);
		}

		protected override void OnValidated(EventArgs e)
		{
			try
			{
				// Try to convert the text to an integer.
				int i = Convert.ToInt32(Text);

				// Set text to stored integer.
				GUITools.ControlSetText(this,this,i.ToString());

				// Store the integer.
				integerValue = i;
			}
			catch
			{
				// Set to + 0.
				GUITools.ControlSetText(this,this,"0");
				integerValue = 0;
			}
			base.OnValidated(e);
		}

		/// <summary>
		/// Text that does not parse is ignored, so integerValue keeps the last integer that did
		/// parse.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			try 
			{
				// Try to convert the text to an integer.
				int i = Convert.ToInt32(Text);

				// Store the integer.
				integerValue = i;
			}
			catch
			{}
			base.OnTextChanged (e);
		}

		/// <summary>
		/// Gets the value of the IntegerTextBox.
		/// </summary>
		public int Value
		{
			get	{ return integerValue; }
			set 
			{	
				integerValue = value;
				Text = integerValue.ToString();
			}
		}
	}
}
