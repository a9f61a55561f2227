/*
 * Turns one raw heater-board reading into per-tank values and temperatures in degrees. The
 * constructor looks up each tank's wiring by name and takes the float state and thermistor number
 * from it. Thermistor picks that thermistor's count from the ADC reading and converts it to
 * degrees with TemperatureResistanceLookup. The water loops use fixed thermistor numbers from the
 * wiring, and the set points are copied from the board as they are.
 */
using System;
using DoubleBoardLib;

namespace VeltaDex.Iris
{
    /// <summary>
    /// One heater-board reading sorted by tank: each tank's float state (a
    /// HeaterDoubleBoard.FloatStatus value) and temperature, the water heaters' set points and the
    /// water loops' inlet and outlet temperatures, all in degrees.
    /// </summary>
    public class HeaterData
    {
        public int CyanTankInkState;
        public double CyanTankTemperature;
        public int MagentaTankInkState;
        public double MagentaTankTemperature;
        public int YellowTankInkState;
        public double YellowTankTemperature;
        public int BlackTankInkState;
        public double BlackTankTemperature;
        public int WhiteATankInkState;
        public double WhiteATankTemperature;
        public int WhiteBTankInkState;
        public double WhiteBTankTemperature;
        public double WaterHeater0SetPoint;
        public double WaterHeater1SetPoint;
        public double WaterTank0InTemperature;
        public double WaterTank0OutTemperature;
        public double WaterTank1InTemperature;
        public double WaterTank1OutTemperature;

        /// <summary>
        /// Each tank takes its float and thermistor from the T1000 tank wiring.
        /// </summary>
        internal HeaterData(HeaterDoubleBoard.BoardData board)
        {
            // Tank names must match the names T1000Wiring knows. Each tank is looked up twice,
            // once for its float and once for its thermistor.
            CyanTankInkState = InkState(board, "cyan");
            CyanTankTemperature = TankTemperature(board, "cyan");
            MagentaTankInkState = InkState(board, "magenta");
            MagentaTankTemperature = TankTemperature(board, "magenta");
            YellowTankInkState = InkState(board, "yellow");
            YellowTankTemperature = TankTemperature(board, "yellow");
            BlackTankInkState = InkState(board, "black");
            BlackTankTemperature = TankTemperature(board, "black");
            WhiteATankInkState = InkState(board, "white1");
            WhiteATankTemperature = TankTemperature(board, "white1");
            WhiteBTankInkState = InkState(board, "white2");
            WhiteBTankTemperature = TankTemperature(board, "white2");

            // Copied straight from the board; only the thermistor counts go through the
            // count-to-degree lookup.
            WaterHeater0SetPoint = board.WaterHeater0SetPoint;
            WaterHeater1SetPoint = board.WaterHeater1SetPoint;
            // The water loops have no tank entry, so their thermistor numbers come straight from
            // the wiring constants.
            WaterTank0InTemperature = Thermistor(board.ADCReading, T1000Wiring.Water0InThermistor);
            WaterTank0OutTemperature = Thermistor(board.ADCReading, T1000Wiring.Water0OutThermistor);
            WaterTank1InTemperature = Thermistor(board.ADCReading, T1000Wiring.Water1InThermistor);
            WaterTank1OutTemperature = Thermistor(board.ADCReading, T1000Wiring.Water1OutThermistor);
        }

        private static int InkState(HeaterDoubleBoard.BoardData board, string tank)
        {
            // The float status is stored as its integer value, indexed by the tank's float number.
            return (int)board.Floats[T1000Wiring.FindTank(tank).InkFloatNumber];
        }

        private static double TankTemperature(HeaterDoubleBoard.BoardData board, string tank)
        {
            return Thermistor(board.ADCReading, T1000Wiring.FindTank(tank).TemperatureThermistorNumber);
        }

        /// <summary>
        /// Thermistor n's count converted to degrees.
        /// </summary>
        private static double Thermistor(HeaterDoubleBoard.ADCReading reading, int thermistor)
        {
            Int16 counts;
            // ADCReading holds the thermistors as separate fields, so the number is matched by
            // hand. A number outside 0 to 7 throws, and the whole HeaterData constructor fails
            // with it.
            switch (thermistor)
            {
                case 0: counts = reading.Therm0; break;
                case 1: counts = reading.Therm1; break;
                case 2: counts = reading.Therm2; break;
                case 3: counts = reading.Therm3; break;
                case 4: counts = reading.Therm4; break;
                case 5: counts = reading.Therm5; break;
                case 6: counts = reading.Therm6; break;
                case 7: counts = reading.Therm7; break;
                default: throw new ArgumentOutOfRangeException("thermistor", "The heater board has thermistors 0 to 7.");
            }
            // For example, 697 counts gives about 25 C and 520 gives about 45 C. Counts are
            // clamped to 1..1023, so a count of 0 is read as 1 and gives a very high temperature,
            // not an error.
            return TemperatureResistanceLookup.CountToTemperature(counts);
        }
    }
}
