/*
 * Lets a configuration property declare an inclusive double range. The configuration system reads
 * ValidatorInstance to get a DoubleValidator built from the MinValue and MaxValue held here.
 */
using System;
using System.Configuration;

namespace VeltaDex.Global
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DoubleValidatorAttribute : ConfigurationValidatorAttribute
	{
		/// <summary>
		/// With no arguments the range stays from Double.MinValue (the most negative double) to
		/// Double.MaxValue, so only NaN and the infinities fail.
		/// </summary>
		public DoubleValidatorAttribute() : base(typeof(DoubleValidator))
		{
		}

		public DoubleValidatorAttribute(double minValue, double maxValue) : base(typeof(DoubleValidator))
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
		}

		public override ConfigurationValidatorBase ValidatorInstance
		{
			get
			{
				// A new validator is built on each read. If MinValue has been set above MaxValue,
				// the DoubleValidator constructor throws ArgumentOutOfRangeException here and not
				// when the properties are set.
				DoubleValidator validator = new DoubleValidator(minValue, maxValue);

                return validator;
			}
		}

		public double MinValue
		{
			get
			{
				return minValue;
			}

			set
			{
				minValue = value;
			}
		}

		public double MaxValue
		{
			get
			{
				return maxValue;
			}

			set
			{
				maxValue = value;
			}
		}

		double minValue = Double.MinValue;
		double maxValue = Double.MaxValue;
	}
}
