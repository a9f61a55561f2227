/*
 * Turns an enum value into display text. Each named value may carry an
 * EnumValueDescriptionAttribute, whose Description replaces the member name in the output, and
 * combined flag values are handled piece by piece.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Reflection;

namespace VeltaDex.Global
{
    public class EnumValueDescriptionAttribute : Attribute
	{
        public EnumValueDescriptionAttribute(string description)
		{
			this.Description = description;
		}

        public string Description;
	}

    public static class EnumUtils
    {
        private const char EnumFlaggedValueSeparator = ',';

        /// <summary>
        /// Example: in a flags enum where Red = 1 has the description "Bright red" and Blue = 2 has
        /// none, the value 3 with the separator " | " gives "Bright red | Blue".
        /// </summary>
        public static string EnumToString(Enum item, string separator)
        {
            StringBuilder bString = new StringBuilder();

            Type enumType = item.GetType();
            // Enum.ToString writes combined flag values as "A, B". Splitting on the comma and
            // trimming each piece yields the member names one by one.
            string[] enumNames = item.ToString().Split(new char[] {EnumFlaggedValueSeparator});

            foreach(string enumName in enumNames)
            {
                FieldInfo fieldInfo = enumType.GetField(enumName.Trim());	// remove any extraneous white space

                // A value with no matching member formats as a number such as "12". GetField finds
                // no field for it, so the number text is used as it is.
                if(fieldInfo != null)
                {
                    EnumValueDescriptionAttribute[] descriptionAttributes = (EnumValueDescriptionAttribute[]) fieldInfo.GetCustomAttributes(typeof(EnumValueDescriptionAttribute), false);

                    if(bString.Length > 0)
                    {
                        bString.Append(separator);
                    }

                    // A description is used only when the field carries exactly one such
                    // attribute. In any other case the member name is used.
                    if((descriptionAttributes != null) && (descriptionAttributes.Length == 1))
                    {
                        bString.Append(descriptionAttributes[0].Description);
                    }
                    else // no attribute found
                    {
                        bString.Append(enumName.Trim());
                    }
                }
                else // not named enum value
                {
                    bString.Append(enumName.Trim());
                }
            }

            return bString.ToString();
        }
    }
}
