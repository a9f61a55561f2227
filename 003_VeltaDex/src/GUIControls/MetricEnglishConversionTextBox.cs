/*
 * A numeric text box that keeps its value, minimum and maximum in inches, centimetres or
 * millimetres and can switch between them. Setting Units calls ConvertUnits, which picks
 * FromInches, FromCentimeters or FromMillimeters by the current unit. That method converts
 * maximum, minimum and RawValue with the delegates built in the constructor, and the new unit and
 * figures are then stored together. SetFromUnits and GetInUnits convert a single value into or out
 * of the current unit with the same delegates, leaving the unit unchanged.
 */
using System;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for MetricEnglishConversionTextBox.
	/// </summary>
	public class MetricEnglishConversionTextBox : UnitConversionRoundingNumericTextBox
	{
		/// <summary>
		/// The aliases share the numeric value of their base unit, so every switch below treats
		/// them exactly as Inches or Millimeters.
		/// </summary>
		public enum ConversionUnits
		{
			Inches = 0,
			Centimeters = 1,
			Millimeters = 2,
			// Other names for the same units: English and the inch forms are inches, Metric and
			// mmUnits are millimetres.
			English = Inches,
			inches = Inches,
			InchesFrac16 = Inches,
			Metric = Millimeters,
			mmUnits = Millimeters
		}

		/// <summary>
		/// The unit that maximum, minimum, RawValue and Value are currently held in; it starts as
		/// Inches and is changed here only by ConvertUnits.
		/// </summary>
		protected ConversionUnits units;

		/// <summary>
		/// One delegate per ordered pair of units, passed to the base Convert method; callers
		/// choose one by source and target unit.
		/// </summary>
		protected Conversion inchesToCentimeters;
		protected Conversion inchesToMillimeters;
		protected Conversion centimetersToInches;
		protected Conversion centimetersToMillimeters;
		protected Conversion millimetersToInches;
		protected Conversion millimetersToCentimeters;

	
		public MetricEnglishConversionTextBox()
		{
			units = ConversionUnits.Inches;
			
			inchesToCentimeters = new Conversion(VeltaDex.Global.MathUtils.InchesToCentimeters);
			inchesToMillimeters = new Conversion(VeltaDex.Global.MathUtils.InchesToMillimeters);
			centimetersToInches = new Conversion(VeltaDex.Global.MathUtils.CentimetersToInches);
			// Centimetres and millimetres differ by exactly ten, so these two are written inline:
			// 2.5 cm gives 25 mm and 25 mm gives 2.5 cm.
			centimetersToMillimeters = new Conversion(delegate(double input) { return input * 10.0; });
			millimetersToInches = new Conversion(VeltaDex.Global.MathUtils.MillimetersToInches);
			millimetersToCentimeters = new Conversion(delegate(double input) { return input / 10.0; });
		}

		protected void ConvertUnits(ConversionUnits targetUnits)
		{
			if (targetUnits != units)
			{
				double max;
				double min;
				double raw;
				max = min = raw = 0.0;

				// The From method reads maximum, minimum and RawValue while they are still in the
				// old unit, so it must run before any of the assignments below.
				switch(units)
				{
					case ConversionUnits.Inches:
						FromInches(targetUnits,ref max, ref min, ref raw);
						break;
					case ConversionUnits.Centimeters:
						FromCentimeters(targetUnits,ref max, ref min, ref raw);
						break;
					case ConversionUnits.Millimeters:
						FromMillimeters(targetUnits,ref max, ref min, ref raw);
						break;
				}

				units = targetUnits;

				// The limits are written before RawValue, so both are already in the new unit when
				// RawValue is set.
				minimum = min;
				maximum = max;
				RawValue = raw;
			}
		}

		/// <summary>
		/// Fills the ref arguments with maximum, minimum and RawValue converted from inches to the
		/// target; for any other target they are left as passed in.
		/// </summary>
		protected virtual void FromInches(ConversionUnits conversion, ref double convertedMax, ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Centimeters:
					convertedMax = Convert(inchesToCentimeters,maximum);
					convertedMin = Convert(inchesToCentimeters,minimum);
					convertedRawValue = Convert(inchesToCentimeters,RawValue);
					break;
				case ConversionUnits.Millimeters:
					convertedMax = Convert(inchesToMillimeters,maximum);
					convertedMin = Convert(inchesToMillimeters,minimum);
					convertedRawValue = Convert(inchesToMillimeters,RawValue);
					break;
				default:
					break;

			}
		}

		protected virtual void FromCentimeters(ConversionUnits conversion, ref double convertedMax, ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Inches:
					convertedMax = Convert(centimetersToInches,maximum);
					convertedMin = Convert(centimetersToInches,minimum);
					convertedRawValue = Convert(centimetersToInches,RawValue);
					break;
				case ConversionUnits.Millimeters:
					convertedMax = Convert(centimetersToMillimeters,maximum);
					convertedMin = Convert(centimetersToMillimeters,minimum);
					convertedRawValue = Convert(centimetersToMillimeters,RawValue);
					break;
				default:
					break;
			}
		}

		protected virtual void FromMillimeters(ConversionUnits conversion, ref double convertedMax, ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Inches:
					convertedMax = Convert(millimetersToInches,maximum);
					convertedMin = Convert(millimetersToInches,minimum);
					convertedRawValue = Convert(millimetersToInches,RawValue);
					break;
				case ConversionUnits.Centimeters:
					convertedMax = Convert(millimetersToCentimeters,maximum);
					convertedMin = Convert(millimetersToCentimeters,minimum);
					convertedRawValue = Convert(millimetersToCentimeters,RawValue);
					break;
				default:
					break;

			}
		}

		/// <summary>
		/// Converts input from inputUnits into the current unit and assigns it to Value. With units
		/// Millimeters and input 2 in Centimeters, centimetersToMillimeters gives 20.
		/// </summary>
		public virtual void SetFromUnits(ConversionUnits inputUnits, double input)
		{
			// Stays 0.0, and is assigned as such, if no case below matches.
			double convertedValue = 0.0;

			if(units == inputUnits)
			{
				convertedValue = input;
			}
			else
			{
				switch(inputUnits)
				{
					case ConversionUnits.Inches:
						if(units == ConversionUnits.Centimeters)
						{
							convertedValue = Convert(inchesToCentimeters,input);
						}
						else if(units == ConversionUnits.Millimeters)
						{
							convertedValue = Convert(inchesToMillimeters,input);
						}
						break;
					case ConversionUnits.Centimeters:
						if(units == ConversionUnits.Inches)
						{
							convertedValue = Convert(centimetersToInches,input);
						}
						else if(units == ConversionUnits.Millimeters)
						{
							convertedValue = Convert(centimetersToMillimeters, input);
						}
						break;
					case ConversionUnits.Millimeters:
						if(units == ConversionUnits.Inches)
						{
							convertedValue = Convert(millimetersToInches,input);
						}
						else if (units ==  ConversionUnits.Centimeters)
						{
							convertedValue = Convert(millimetersToCentimeters,input);
						}
						break;
					default:
						break;

				}
			}

			Value = convertedValue;
		}

		/// <summary>
		/// Reports Value in outputUnits without changing the control; with units Inches and
		/// outputUnits Millimeters it applies inchesToMillimeters. It returns 0.0 when no case
		/// matches.
		/// </summary>
		public virtual double GetInUnits(ConversionUnits outputUnits)
		{
			if(units == outputUnits)
			{
				return this.Value;
			}

			switch(outputUnits)
			{
				case ConversionUnits.Inches:
					if(units == ConversionUnits.Centimeters)
					{
						return Convert(centimetersToInches,Value);
					}
					else if(units == ConversionUnits.Millimeters)
					{
						return Convert(millimetersToInches,Value);
					}
					break;
				case ConversionUnits.Centimeters:
					if(units == ConversionUnits.Inches)
					{
						return Convert(inchesToCentimeters,Value);
					}
					else if(units == ConversionUnits.Millimeters)
					{
						return Convert(millimetersToCentimeters,Value);
					}
					break;
				case ConversionUnits.Millimeters:
					if(units == ConversionUnits.Inches)
					{
						return Convert(inchesToMillimeters,Value);
					}
					else if (units ==  ConversionUnits.Centimeters)
					{
						return Convert(centimetersToMillimeters,Value);
					}
					break;
				default:
					break;

			}

			return 0.0;
		}

		#region properties
		[System.ComponentModel.Category("Data")]
		public ConversionUnits Units
		{
			get
			{
				return units;
			}
			set
			{
				// ConvertUnits repeats this check, so setting the same unit leaves every figure
				// untouched.
				if(value != units) ConvertUnits(value);
			}
		}
		#endregion
	}
}
