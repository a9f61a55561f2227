using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for RoundingNumericTextBox.
	/// </summary>
	public class RoundingNumericTextBox : NumericTextBox
	{
		/// <summary>
		/// Stores the number of decimal places to show.
		/// </summary>
		protected int decimalPlaces;

		/// <summary>
		/// Stores the rounded value.
		/// </summary>
		protected double roundedValue;


		public RoundingNumericTextBox()
		{}

		#region Properties
		/// <summary>
		/// Value returns the rounded figure, while RawValue keeps the unrounded input.
		/// </summary>
		[Browsable(false)]
		public override double Value
		{
			get	{ return roundedValue; }
			set 
			{	
				RawValue = value;
			}
		}

		[Description("The value of the RoundingNumericTextBox before rounding.")]
		[Category("Data")]
		public virtual double RawValue
		{
			get	{ return numericValue; }
			set 
			{
				// Check that value is withlin limits.
				if (value >= minimum && value <= maximum)
				{
					// Set the raw value.
					numericValue = value; 

					// If we are rounding, then round the value.
					// Otherwise, set the rounded value equal to the raw value.
					if (decimalPlaces > -1)
					{
						// Set the rounded value and round the value.
						roundedValue = Math.Round(numericValue,decimalPlaces);

						// Make sure the rounded value is not greater
						// than maximum.
						if (roundedValue > maximum)
						{
							double t = Math.Pow(10,decimalPlaces);
							roundedValue = Math.Truncate(roundedValue*t)/t;
						}
					}
					else
					{
						// With rounding off (-1), the raw and rounded values are the same.
						roundedValue = value;
					}
					
					// Set the rounded value into Text.
					GUITools.ControlSetText(this,this,roundedValue.ToString());

					// Raise the ValueChanged event.
					FireValueChangedEvent();
				}
				else if (value < minimum)
					throw new ArgumentOutOfRangeException("Attempted to set RawValue below minimum.");
				else if (value > maximum)
					throw new ArgumentOutOfRangeException("Attempted to set RawValue above maximum.");
			} // end set value
		} // end RawValue

		[Category("Data")]
		[Description("Indicates the number of decimal places to display.  Setting this to -1 will disable rounding.")]
		public virtual int DecimalPlaces
		{
			get { return decimalPlaces; }
			set 
			{
				// Only allow a range from 0 - the maximum number of decimal places.
				if (value < 0) { decimalPlaces = -1; }
				else if (value > 15) { decimalPlaces = 15; }
				else { decimalPlaces = value; }
			} 
		} // end DecimalPlaces
		#endregion
	}
}
