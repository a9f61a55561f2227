using System;

namespace DoubleBoardLib
{
    /// <summary>
    /// Converts between degrees Celsius and the heater board's thermistor counts. Each channel is a
    /// 10 kOhm (at 25 C), B = 3435 NTC thermistor below a 4700 Ohm pull-up, read by the board's
    /// 10-bit ADC against the same supply, so counts = 1024 * R / (R + 4700): 25 C gives 697,
    /// 45 C gives 520, 72 C about 314 (the default heater cutoff). Counts fall as the temperature
    /// rises.
    /// </summary>
    public static class TemperatureResistanceLookup
    {
        private const double FullScale = 1024.0;
        private const double PullUpOhms = 4700.0;
        private const double NominalOhms = 10000.0;
        private const double NominalKelvin = 298.15;
        private const double Beta = 3435.0;
        private const double KelvinOffset = 273.15;

        /// <summary>
        /// Counts for a temperature, rounded to the nearest count.
        /// </summary>
        public static short TemperatureToCount(int degrees)
        {
            double kelvin = degrees + KelvinOffset;
            double resistance = NominalOhms * Math.Exp(Beta * (1.0 / kelvin - 1.0 / NominalKelvin));
            return (short)Math.Round(FullScale * resistance / (resistance + PullUpOhms));
        }

        /// <summary>
        /// Temperature for a count. Counts are clamped to 1..1023, the range the divider can give.
        /// </summary>
        public static double CountToTemperature(short count)
        {
            double counts = Math.Min(Math.Max((double)count, 1.0), FullScale - 1.0);
            double resistance = PullUpOhms * counts / (FullScale - counts);
            return 1.0 / (Math.Log(resistance / NominalOhms) / Beta + 1.0 / NominalKelvin) - KelvinOffset;
        }

        /// <summary>
        /// The change in degrees that a heater offset of the given counts makes at the target
        /// temperature.
        /// </summary>
        public static double GetOffsetTemperature(double targetDegrees, short offset)
        {
            short target = TemperatureToCount((int)Math.Round(targetDegrees));
            return CountToTemperature((short)(target + offset)) - CountToTemperature(target);
        }
    }
}
