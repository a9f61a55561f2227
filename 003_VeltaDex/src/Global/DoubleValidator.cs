/*
 * Configuration validator that accepts a boxed double only when it lies within an inclusive
 * minimum and maximum fixed at construction. It is created by DoubleValidatorAttribute.
 */
using System;
using System.Configuration;

namespace VeltaDex.Global
{
	public class DoubleValidator : ConfigurationValidatorBase
	{
		public DoubleValidator(double minValue, double maxValue)
		{
			this.minValue = minValue;
			// Equal bounds are allowed and admit exactly one value.
			if ( maxValue < minValue )
			{
				throw new ArgumentOutOfRangeException("MaxValue", "Maximum value must be greater than minimum value.");
			}

			this.maxValue = maxValue;
		}

		public override bool CanValidate(Type type)
		{
			return (type == typeof(double));
		}

		public override void Validate(object value)
		{
			// This is an unboxing cast, so a boxed value of any other type throws
			// InvalidCastException before the range test runs.
			double valValue = (double) value;

			// NaN needs its own test because every comparison with NaN is false. Infinities fail
			// the bounds test, because no bound can exceed Double.MaxValue.
			if ( (valValue > this.maxValue) || (valValue < this.minValue) || (Double.IsNaN(valValue) == true) )
			{
				throw new ArgumentException(string.Format("The value must be in the range {0}-{1}.", this.minValue, this.maxValue));
			}
		}

		double minValue = Double.MinValue;
		double maxValue = Double.MaxValue;
	}
}
