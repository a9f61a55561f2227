using System;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// The base class for the Unit Conversion controls.
	/// </summary>
	public abstract class UnitConversionRoundingNumericTextBox : RoundingNumericTextBox
	{
		// Delegate for implementing custom conversion algorithms
		protected delegate double Conversion(double input);

		/// <summary>
		/// Subclasses supply the unit formulas as Conversion delegates.
		/// </summary>
		public UnitConversionRoundingNumericTextBox()
		{}

		/// <summary>
		/// Converts the input according to the provided Conversion delegate.
		/// </summary>
		/// <param name="conversion">A Conversion delegate which implements the conversion algorithm to be used.</param>
		/// <param name="input">The input argument to that conversion algorithm.</param>
		/// <returns>The output argument from that conversion algorithm.</returns>
		protected virtual double Convert(Conversion conversion, double input) {
			// A null conversion throws NullReferenceException here.
			return conversion(input);
		}
	}
}
