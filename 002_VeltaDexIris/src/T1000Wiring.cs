using System;
using System.Collections.Generic;

namespace VeltaDex.Iris
{
    /// <summary>
    /// How the T1000 boards are found and wired: the serial-number prefixes the tending boards are
    /// opened by, the six ink tanks (float, thermistor, fill pump, recirculation valve, purge group)
    /// in the TankGroup form of tankdefs.xml, and the heater board's water thermistors.
    /// </summary>
    internal static class T1000Wiring
    {
        /// <summary>
        /// Serial-number prefixes passed to XpressTransportDevice.Init.
        /// </summary>
        public const string HeaterBoardId = "irisheater_";
        public const string VacuumBoardId = "irisvacuum_";
        public const string BulkInkBoardId = "irisbulkink_";

        /// <summary>
        /// Heater-board thermistors of the two water loops (0 = colour heads, 1 = white heads).
        /// Thermistors 0 and 1 measure the colour and white ink tanks.
        /// </summary>
        public const int Water0OutThermistor = 2;
        public const int Water0InThermistor = 3;
        public const int Water1OutThermistor = 4;
        public const int Water1InThermistor = 5;

        /// <summary>
        /// Bulk-ink sensor channels of the five supply bottles.
        /// </summary>
        public const int CyanBulkChannel = 0;
        public const int MagentaBulkChannel = 1;
        public const int YellowBulkChannel = 2;
        public const int BlackBulkChannel = 3;
        public const int WhiteBulkChannel = 4;

        /// <summary>
        /// The group names are the colour prefixes that purges are asked for ("cmyk", "w"). The
        /// colour tanks share ink heater 0 and its thermistor, the white tanks ink heater 1; only
        /// the white tanks recirculate.
        /// </summary>
        public static readonly List<TankGroup> TankGroups = new List<TankGroup>()
        {
            Group("cmyk", 0,
                Tank("cyan", 0, 0, 0, -1),
                Tank("magenta", 1, 0, 1, -1),
                Tank("yellow", 2, 0, 2, -1),
                Tank("black", 3, 0, 3, -1)),
            Group("w", 1,
                Tank("white1", 4, 1, 4, 0),
                Tank("white2", 5, 1, 5, 1)),
        };

        /// <summary>
        /// The tank of that name (any case), or null.
        /// </summary>
        public static TankDefinition FindTank(string name)
        {
            foreach (TankGroup group in TankGroups)
            {
                foreach (TankDefinition tank in group.Tanks)
                {
                    if (String.Compare(tank.Name, name, true) == 0)
                    {
                        return tank;
                    }
                }
            }
            return null;
        }

        private static TankGroup Group(string name, int purgeGroup, params TankDefinition[] tanks)
        {
            TankGroup group = new TankGroup();
            group.Name = name;
            group.PurgeGroup = purgeGroup;
            group.Tanks.AddRange(tanks);
            return group;
        }

        private static TankDefinition Tank(string name, int inkFloat, int thermistor, int fillPump, int recircValve)
        {
            TankDefinition tank = new TankDefinition();
            tank.Name = name;
            tank.InkFloatNumber = inkFloat;
            tank.TemperatureThermistorNumber = thermistor;
            tank.FillPump = fillPump;
            tank.RecircValve = recircValve;
            return tank;
        }
    }
}
