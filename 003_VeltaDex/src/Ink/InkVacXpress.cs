using System;
using VeltaDex.USB;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Pump and meniscus-vacuum controller on a USBXpress board. The messages are the firmware's
    /// own, so each firmware version supplies them in a subclass (for example InkVacXpress20).
    /// </summary>
    public abstract class InkVacXpress : XpressTransportDevice
    {
        /// <summary>
        /// Static, so pump runs and purges on every controller instance run one at a time.
        /// </summary>
        public static object inkVacSyncLock = new object();

        /// <summary>
        /// Runs one pump for the given time.
        /// </summary>
        public abstract void RunPump(int pump, int milliseconds);

        /// <summary>
        /// Starts a purge of the given length and returns at once.
        /// </summary>
        public abstract void Purge(double seconds);

        /// <summary>
        /// The target is in inches of water; range and filter are in board units.
        /// </summary>
        public abstract void UpdateVacuumSettings(double inchesOfWater, short vacuumRange, short vacuumFilter);

        /// <summary>
        /// Changes the target only; range and filter keep their last values.
        /// </summary>
        public abstract void UpdateVacuumSettings(double inchesOfWater);

        /// <summary>
        /// The averaged vacuum reading in inches of water.
        /// </summary>
        public abstract double VacuumInInchesOfWater { get; }
    }
}
