using System;

namespace VeltaDex.Iris {
    /// <summary>
    /// EventArgs object for events that need to give the user a pressure update
    /// </summary>
    public class InkValuesUpdatedEventArgs : EventArgs {
        /// <summary>
        /// Vacuum readings from the two boards, in inches of water, in the same order as the
        /// constructor arguments.
        /// </summary>
        public double VacuumInInchesOfWaterBoard1;
        public double VacuumInInchesOfWaterBoard2;

        public InkValuesUpdatedEventArgs(double vacuumPressure1, double vacuumPressure2) {
            VacuumInInchesOfWaterBoard1 = vacuumPressure1;
            VacuumInInchesOfWaterBoard2 = vacuumPressure2;
        }
    }
}
