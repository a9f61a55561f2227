/*
 * Holds the shared state of one ink tank: its color, its measured and target temperature, the band
 * the temperature must sit in, and the float sensor status with a timestamp used to time ink-level
 * periods. Every private field is read and written only inside tankSyncLock, so each property
 * access is atomic on its own. GetCopy takes that lock once to build a snapshot whose fields all
 * come from the same moment. Writing InkLevelStatus is what moves inkLowStart, which
 * LowInkDuration later subtracts from the current time.
 */
using System;
using DoubleBoardLib;

namespace VeltaDex.Iris {
    public class IrisTank {

        public string Color;
        
        private double tankTemp;
        private double targetTankTemp;
        /// <summary>
        /// Starts as COVERED, so a COVERED write right after construction leaves inkLowStart
        /// untouched; only a change from UNCOVERED to COVERED stamps the time.
        /// </summary>
        private HeaterDoubleBoard.FloatStatus inkLevelStatus = HeaterDoubleBoard.FloatStatus.COVERED;
        /// <summary>
        /// Assigned only by the InkLevelStatus setter; until the first assignment it holds
        /// default(DateTime).
        /// </summary>
        private DateTime inkLowStart;
        private double highLimit;
        private double lowLimit;

        /// <summary>
        /// One lock guards every private field; the public Color field is read and written without
        /// it.
        /// </summary>
        private object tankSyncLock = new object();

        public IrisTank() {
            // With both limits at 0, IsAtTemp is true only for a temperature of exactly 0 until
            // real limits are assigned.
            HighLimit = 0; //Set these equal to zero as sanity checks at the start.
            LowLimit = 0;
        }

        public IrisTank GetCopy() {
            IrisTank retVal = new IrisTank();

            // The fields are copied directly rather than through the properties, so the whole copy
            // happens under this one lock.
            lock (tankSyncLock) {
                retVal.Color = this.Color;
                retVal.tankTemp = this.tankTemp;
                retVal.targetTankTemp = this.targetTankTemp;
                retVal.inkLevelStatus = this.inkLevelStatus;
                retVal.inkLowStart = this.inkLowStart;
                retVal.highLimit = this.highLimit;
                retVal.lowLimit = this.lowLimit;
            }

            return retVal;
        }

        #region Props

        public double TankTemp {
            get {
                double retVal;
                lock (tankSyncLock) {
                    retVal = tankTemp;
                }
                return retVal;
            }
            set {
                lock (tankSyncLock) {
                    tankTemp = value;
                }
            }
        }

        public double TargetTankTemp {
            get {
                double retVal;
                lock (tankSyncLock) {
                    retVal = targetTankTemp;
                }
                return retVal;
            }
            set {
                lock (tankSyncLock) {
                    targetTankTemp = value;
                }
            }
        }

        public double HighLimit {
            get {
                double retVal;
                lock (tankSyncLock) {
                    retVal = highLimit;
                }
                return retVal;
            }
            set {
                lock (tankSyncLock) {
                    highLimit = value;
                }
            }
        }

        public double LowLimit {
            get {
                double retVal;
                lock (tankSyncLock) {
                    retVal = lowLimit;
                }
                return retVal;
            }
            set {
                lock (tankSyncLock) {
                    lowLimit = value;
                }
            }
        }

        public HeaterDoubleBoard.FloatStatus InkLevelStatus {
            get {
                HeaterDoubleBoard.FloatStatus retVal;
                lock (tankSyncLock) {
                    retVal = inkLevelStatus;
                }
                return retVal;
            }
            set {
                lock (tankSyncLock) {
                    // Example: UNCOVERED then COVERED sets inkLowStart to now; COVERED written
                    // twice keeps the first stamp; any value other than COVERED resets it to
                    // DateTime.MaxValue.
                    if (value == HeaterDoubleBoard.FloatStatus.COVERED) {
                        if (inkLevelStatus == HeaterDoubleBoard.FloatStatus.UNCOVERED) {
                            inkLowStart = DateTime.Now;
                        }
                    } else {
                        inkLowStart = DateTime.MaxValue;
                    }
                    inkLevelStatus = value;
                }
            }
        }

        public TimeSpan LowInkDuration {
            get {
                TimeSpan retVal;

                lock (tankSyncLock) {
                    // While UNCOVERED the duration is reported as zero; in any other state it is
                    // the time elapsed since the stamp set by the InkLevelStatus setter.
                    if (inkLevelStatus == HeaterDoubleBoard.FloatStatus.UNCOVERED) {
                        retVal = TimeSpan.Zero;
                    } else {
                        retVal = DateTime.Now - inkLowStart;
                    }
                }

                return retVal;
            }
        }

        public bool IsAtTemp {
            get {
                lock (tankSyncLock) {
                    // The properties take tankSyncLock again while it is already held, which a
                    // Monitor allows on the same thread. Both bounds are inclusive: with limits 40
                    // and 45, a temperature of 45.0 is at temp and 45.1 is not.
                    if ((TankTemp >= LowLimit) && (TankTemp <= HighLimit))
                        return true;
                    else
                        return false;
                }
            }
        }
        #endregion
    }
}
