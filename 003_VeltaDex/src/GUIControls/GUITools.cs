using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Contains miscellaneous useful GUI-related methods.
	/// </summary>
	public static class GUITools
	{
		/// <summary>
		/// Lets a getter marshal its result back through Control.Invoke, which returns the
		/// delegate's value as an object.
		/// </summary>
		private delegate object ObjectReturnDelegate();

		[DllImport("User32.dll")] 
		public static extern int ToAscii(int uVirtKey, int uScanCode, byte[] lpbKeyState, byte[] lpChar, int uFlags);

		[DllImport("User32.dll")] 
		public static extern int GetKeyboardState (byte[] pbKeyState);

		/// <summary>
		/// Returns '\0' when the key produces no single character, for example a dead key or a key
		/// that yields two characters.
		/// </summary>
		public static char GetAsciiCharacter(int uVirtKey, int uScanCode) 
		{ 
			byte[] achar = new byte[2];
		 
			// GetKeyboardState fills exactly 256 bytes, one per virtual key, so the buffer must be
			// that size.
			byte[] keystate = new byte[256];     
			GetKeyboardState(keystate);

			// ToAscii returns 1 only when exactly one character was written; 0 and 2 are treated
			// alike as no usable character.
			if(ToAscii(uVirtKey, uScanCode, keystate, achar, 0) == 1)
				return (char) achar[0];

			return '\0';
		}

		/// <summary>
		/// The control argument is never used; the action runs on the thread that owns
		/// parentControl.
		/// </summary>
		public static void ControlSetProperty(Control parentControl,Control control, MethodInvoker action)
		{
			// Invoke blocks the calling thread until the UI thread has run the action, so a UI
			// thread waiting on this caller would deadlock.
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(action);
			}
			else
			{
				action();
			}
		}

		public static void ControlSetVisible(Control parentControl,Control control, bool visible)
		{
			// The delegate calls this same method again, so on the UI thread InvokeRequired is
			// false and the property is set directly. Every setter below follows this pattern.
			MethodInvoker mi = delegate { ControlSetVisible(parentControl, control, visible); };

			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				control.Visible = visible;
			}

		}

		public static void ControlRefresh(Control parentControl, Control control)
		{
			MethodInvoker mi = delegate { ControlRefresh(parentControl, control); };

			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				control.Refresh();
			}

		}


		public static void ControlSetEnabled(Control parentControl, Control control, bool enabled)
		{

			MethodInvoker mi = delegate { ControlSetEnabled(parentControl, control, enabled); };

			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				control.Enabled = enabled;
			}
		}

		public static void ControlSetBackColor(Control parentControl, Control control, System.Drawing.Color color)
		{
			MethodInvoker mi = delegate { ControlSetBackColor(parentControl, control, color); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				control.BackColor = color;
			}
		}

		public static void ControlSetText(Control parentControl, Control control, string text)
		{

			MethodInvoker mi = delegate { ControlSetText(parentControl, control, text); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				control.Text = text;
			}
		}

		/// <summary>
		/// This always marshals through Invoke, even on the UI thread, so parentControl must
		/// already have a window handle. A null Text would throw at ToString.
		/// </summary>
		public static string ControlGetText(Control parentControl, Control control)
		{
			ObjectReturnDelegate mi = delegate { return control.Text; };

			return parentControl.Invoke(mi).ToString();
		}

		/// <summary>
		/// Like ControlGetText, this marshals through Invoke even when the caller is already on the
		/// UI thread.
		/// </summary>
		public static object ComboBoxGetSelectedItem(Control parentControl, ComboBox comboBox)
		{
			ObjectReturnDelegate retrieveSelectedItem = delegate { return comboBox.SelectedItem; };

			return parentControl.Invoke(retrieveSelectedItem);
		}

		public static int ComboBoxGetSelectedIndex(Control parentControl, ComboBox comboBox)
		{
			ObjectReturnDelegate retrieveSelectedItem = delegate { return comboBox.SelectedIndex; };

			// Invoke boxes the index as an object; Convert unboxes it, including -1 when nothing
			// is selected.
			return Convert.ToInt32(parentControl.Invoke(retrieveSelectedItem));
		}

		/// <summary>
		/// This sets the index through Invoke without the InvokeRequired check. An index outside
		/// the item range throws on the UI thread.
		/// </summary>
		public static void ComboBoxSetSelectedIndex(Control parentControl, ComboBox comboBox, int index)
		{
			MethodInvoker mi = delegate { comboBox.SelectedIndex = index; };

			parentControl.Invoke(mi);
		}

		public static void CheckBoxSetChecked(Control parentControl, CheckBox checkBox, bool isChecked)
		{
			MethodInvoker mi = delegate { CheckBoxSetChecked(parentControl, checkBox, isChecked); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				checkBox.Checked = isChecked;
			}
		}

		/// <summary>
		/// This reads directly when on the UI thread and only marshals when called from another
		/// thread.
		/// </summary>
		public static bool CheckBoxGetChecked(Control parentControl, CheckBox checkBox)
		{
			ObjectReturnDelegate retrieveChecked = delegate { return checkBox.Checked; };

			if(parentControl.InvokeRequired)
			{
				return Convert.ToBoolean(parentControl.Invoke(retrieveChecked));
			}
			else
			{
				return checkBox.Checked;
			}
		}

		/// <summary>
		/// This overload takes a RadioButton but keeps the check-box names, so callers choose it by
		/// argument type.
		/// </summary>
		public static void CheckBoxSetChecked(Control parentControl, RadioButton checkBox, bool isChecked)
		{
			MethodInvoker mi = delegate { CheckBoxSetChecked(parentControl, checkBox, isChecked); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				checkBox.Checked = isChecked;
			}
		}

		public static bool CheckBoxGetChecked(Control parentControl, RadioButton checkBox)
		{

			ObjectReturnDelegate retrieveChecked = delegate { return checkBox.Checked; };

			if (parentControl.InvokeRequired)
			{
				return Convert.ToBoolean(parentControl.Invoke(retrieveChecked));
			}
			else
			{
				return checkBox.Checked;
			}
		}

		public static void ProgressBarSetMaximum(Control parentControl, ProgressBar progressBar, int max)
		{
			MethodInvoker mi = delegate { ProgressBarSetMaximum(parentControl, progressBar, max); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				progressBar.Maximum = max;
			}
		}

		public static void ProgressBarSetValue(Control parentControl, ProgressBar progressBar, int value)
		{

			MethodInvoker mi = delegate { ProgressBarSetValue(parentControl, progressBar, value); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				progressBar.Value = value;
			}
		}

		public static void ProgressBarPerformStep(Control parentControl, ProgressBar progressBar)
		{

			MethodInvoker mi = delegate { ProgressBarPerformStep(parentControl, progressBar); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				// The step is skipped when it would pass Maximum, so the bar stays at its last
				// value instead of being clamped to full.
				if (progressBar.Value + progressBar.Step <= progressBar.Maximum)
					progressBar.PerformStep();
			}
		}

		public static void ProgressBarSetStep(Control parentControl, ProgressBar progressBar, int step)
		{

			MethodInvoker mi = delegate { ProgressBarSetStep(parentControl, progressBar, step); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				progressBar.Step = step;
			}
		}

		public static void RichTextBoxSetSelectionColor(Control parentControl, RichTextBox textBox,
														System.Drawing.Color color)
		{

			MethodInvoker mi = delegate { RichTextBoxSetSelectionColor(parentControl,textBox,color); };
			if (parentControl.InvokeRequired)
			{
				parentControl.Invoke(mi);
			}
			else
			{
				textBox.SelectionColor = color;
			}
		}

		/// <summary>
		/// Determines whether the specified character is a valid part of a decimal-form number for input.
		/// </summary>
		/// <param name="KeyPressed">The character.</param>
		public static bool IsValidNumericKey(char KeyPressed)
		{
			string keyString;
			// The separator and signs come from the current culture, so a comma may count as a
			// decimal separator.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

			// Turn the character into a string representation.
			keyString = (string) KeyPressed.ToString();

			// If the keystroke is a number, decimal point, +, -, or a control character, then return True; otherwise return False.
			if (Char.IsDigit(KeyPressed)
				|| keyString == culture.NumberFormat.NumberDecimalSeparator
				|| keyString == culture.NumberFormat.PositiveSign
				|| keyString == culture.NumberFormat.NegativeSign
				|| Char.IsControl(KeyPressed))
			{
				return true;
			}
			else
				return false;

		} // end IsValidNumericKey

		/// <summary>
		/// Determines whether the specified character is a valid part of a strictly positive decimal-form number for input.
		/// </summary>
		/// <param name="KeyPressed">The character.</param>
		public static bool IsValidPositiveNumericKey(char KeyPressed)
		{
			string keyString;
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

			// Turn the character into a string representation.
			keyString = (string)KeyPressed.ToString();

			// If the keystroke is a number, decimal point, +, or a control character, then return True; otherwise return False.
			if (Char.IsDigit(KeyPressed)
				|| keyString == culture.NumberFormat.PositiveSign
				|| keyString == culture.NumberFormat.NumberDecimalSeparator
				|| Char.IsControl(KeyPressed))
			{
				return true;
			}
			else
				return false;
		} // end IsValidPositiveNumericKey

		/// <summary>
		/// Determines whether the specified character is a valid part of an integer-form number for input.
		/// </summary>
		public static bool IsValidIntegerKey(char KeyPressed)
		{
			string keyString;
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

			// Turn the character into a string representation.
			keyString = (string)KeyPressed.ToString();

			// If the keystroke is a number, +, -, or a control character, then return True; otherwise return False.
			if (Char.IsDigit(KeyPressed)
				|| keyString == culture.NumberFormat.PositiveSign
				|| keyString == culture.NumberFormat.NegativeSign
				|| Char.IsControl(KeyPressed))
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Determines whether the specified character is a valid part of a strictly positive integral number for input.
		/// </summary>
		/// <param name="KeyPressed">The character.</param>
		public static bool IsValidPositiveIntegerKey(char KeyPressed)
		{
			// No culture lookup is needed because only digits and control keys pass.
			if (Char.IsDigit(KeyPressed) || Char.IsControl(KeyPressed))
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Determines whether the specified string is a valid partial decimal number.
		/// </summary>
		public static bool IsValidPartialNumericString(string  numericString)
		{
			string numericTrimmed;
			System.Globalization.NumberFormatInfo numberFormat
				= System.Globalization.CultureInfo.CurrentCulture.NumberFormat;

			// Null and empty input are both rejected, not treated as partial numbers.
			if (numericString == null || numericString.Length <= 0)
				return false;

			numericTrimmed = numericString.Trim();

			if (numericTrimmed.Length == 0)
				return false;
			
			// Need to strip out the negative sign if it's there.
			if (numericTrimmed[0].ToString() == numberFormat.NegativeSign)
				numericTrimmed = numericTrimmed.Substring (1);

			// The number cannot have a negative sign anywhere else at this point.
			if (numericTrimmed.Contains(numberFormat.NegativeSign))
				return false;

			// Check only if the number contains a decimal point.
			if (!numericTrimmed.Contains(numberFormat.NumberDecimalSeparator))
				return true;

			// If there is a decimal point, then there can only be one.
			string[] pieces = numericTrimmed.Split(numberFormat.NumberDecimalSeparator.ToCharArray());
			if (pieces.Length > 2)
				return false;

			return true;
		} // end IsValidPartialNumericString
	}
}
