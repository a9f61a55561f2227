/*
 * Stateless numeric helpers. They find a line's slope and y-intercept from two points, round int
 * and long values up to powers of two, convert between inches and microns, millimetres and
 * centimetres at 25.4 mm per inch, take an integer base-2 logarithm, decode one ASCII hex digit,
 * and reduce angles by whole turns. Only LineYIntercept and the centimetre conversions call other
 * members of the class.
 */
namespace VeltaDex.Global
{
    public static class MathUtils
    {
        public static double LineSlope(double x1, double y1, double x2, double y2)
        {
            // For a vertical line (x1 == x2) this returns 0 and does not divide by zero.
            if ((x2 - x1) == 0.0)
            {
                return 0.0;
            }

            return (y2 - y1) / (x2 - x1);
        }

        public static double LineYIntercept(double x1, double y1, double x2, double y2)
        {
            double slope = MathUtils.LineSlope(x1, y1, x2, y2);

            // Example: (0, 1) and (2, 5) give slope 2 and intercept 1. For a vertical line the
            // slope is 0, so the result is y1.
            return y1 - (slope * x1);
        }

        public static int AlignToPowerOf2(int align)
        {
            int newAlign;

            newAlign = align;

            // Powers of two come back unchanged. The align <= 0 test is needed because 0 & -1 is
            // 0, which would otherwise count 0 as a power of two.
            if ( ((align & (align-1)) != 0) || (align <= 0) )
            {
                int i;

                newAlign = newAlign - 1;

                for ( i = 1; i < 32; i = i << 1 )
                {
                    // Shifting by 1, 2, 4, 8 and 16 copies the highest set bit into every lower
                    // bit. Example: 5 becomes 4, then 6, then 7, and adding 1 gives 8. Zero and
                    // negative inputs smear to -1 and return 0, and inputs above 2^30 wrap to
                    // int.MinValue.
                    newAlign = newAlign | (newAlign >> i);
                }

                newAlign = newAlign + 1;
            }

            return newAlign;
        }

        public static long AlignToPowerOf2(long align)
        {
            long newAlign;

            newAlign = align;

            if ( ((align & (align-1)) != 0) || (align <= 0) )
            {
                int shiftFactor;
                newAlign = newAlign - 1;

                // The shifts 1, 2, 4, 8, 16 and 32 cover all 64 bits, the same as the int version.
                for ( shiftFactor = 1; shiftFactor < 64; shiftFactor = shiftFactor << 1 )
                {
                    newAlign = newAlign | (newAlign >> shiftFactor);
                }

                newAlign = newAlign + 1;
            }

            return newAlign;
        }

        /// <summary>
        /// One inch is 25,400 microns.
        /// </summary>
        public static double MicronsToInches(double microns)
        {
            return microns / 25400.00;
        }

        public static double InchesToMicrons(double inches)
        {
            return inches * 25400.00;
        }

        public static double InchesToMillimeters(double inches)
        {
            return inches * 25.4;
        }

        public static double MillimetersToInches(double mm)
        {
            return mm / 25.4;
        }

        public static double InchesToCentimeters(double inches)
        {
            double mm = MathUtils.InchesToMillimeters(inches);

            return mm / 10.0;
        }

        public static double CentimetersToInches(double cm)
        {
            // This passes centimetres to MillimetersToInches and multiplies by 10, which works out
            // to cm / 2.54. Example: 2.54 becomes 0.1, then 1 inch.
            double mm = MathUtils.MillimetersToInches(cm);

            return mm * 10.0;
        }

        public static int TwoPowered(int number)
        {
            // Starting at -1 makes 0 return -1. For positive numbers the result is the index of
            // the highest set bit, so 8 gives 3 and 9 also gives 3.
            int retVal = -1;

            while (number != 0)
            {
                number = (number >> 1);
                ++retVal;
            }

            return retVal;
        }

        public static byte AsciiToHex(byte b)
        {
            // '0'–'9' (48–57) become 0–9, 'A'–'F' (65–70) minus 55 become 10–15, and 'a'–'f'
            // (97–102) minus 87 become 10–15.
            if (b < 58)
            {
                b -= 48;
            }
            else if (b < 71)
            {
                b -= 55;
            }
            else
            {
                b -= 87;
            }

            return b;
        }
        public static double ClampDegreesToUnitCircle(double degrees)
        {
            // 360 itself is returned unchanged and not folded to 0.
            if (degrees >= 0 && degrees <= 360.0)
                return degrees;
            if (degrees > 360.0)
                return degrees % 360.0;
            // The C# remainder keeps the dividend's sign, so negative angles stay negative: -370
            // gives -10, and -30 stays -30.
            return degrees % -360.0;
        }
        public static double ClampRadiansToUnitCircle(double rads)
        {
            // This follows the degree version with 2π in place of 360, and 2π itself is returned
            // unchanged.
            if (rads >= 0.0 && rads <= (2 * System.Math.PI))
                return rads;
            if (rads > (2 * System.Math.PI))
                return rads % (2 * System.Math.PI);
            return rads % (-2 * System.Math.PI);
        }
    }
}
