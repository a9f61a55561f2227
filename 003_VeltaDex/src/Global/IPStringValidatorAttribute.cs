/*
 * Attribute that attaches an IPStringValidator to a configuration property.
 */
using System.Configuration;

namespace VeltaDex.Global
{
	public class IPStringValidatorAttribute : ConfigurationValidatorAttribute
	{
		public override ConfigurationValidatorBase ValidatorInstance
		{
			get
			{
				return new IPStringValidator();
			}
		}
	}
}
