/*
 * Configuration validator for string properties that accepts a value when its text contains a
 * dotted-quad IPv4 address whose four parts are each 0–255.
 */
using System;
using System.Configuration;
using System.Text.RegularExpressions;

namespace VeltaDex.Global
{
	public class IPStringValidator : ConfigurationValidatorBase
	{
		public override bool CanValidate(Type type)
		{
			return (type == typeof(string));
		}

		private static string IPValidateRegex = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";

		public override void Validate(object value)
		{
			// ToString is called on the object as given, so a null value throws here.
			Match match = Regex.Match(value.ToString(), IPValidateRegex);

			// A failed Regex.Match returns Match.Empty, and that is the only case rejected.
			if ( match == Match.Empty )
			{
				throw new ConfigurationErrorsException("IP address was not in the correct format.");
			}
		}
	}
}
