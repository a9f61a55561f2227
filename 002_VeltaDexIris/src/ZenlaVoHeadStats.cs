/*
 * Tracks one print head's temperature against an inclusive band and keeps a short history of fire
 * voltage readings, which it turns into a weighted average. UpdateVoltage feeds the history and
 * keeps at most five readings, or empties it when given a negative value. GetFireVoltage reads the
 * history back, weighting newer readings more heavily, and reports an average outside 0 to 40
 * through the log event. All private state is guarded by statsSyncLock, while LogEvent subscribers
 * are added and removed under the instance lock that MethodImplOptions.Synchronized takes. GetCopy
 * yields a snapshot with its own list and no log subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VeltaDex.Global;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VeltaDex.Iris {
    public class ZenlaVoHeadStats : ILog {
        public int Address;
        public string Name;

        protected double headTemp;
        protected double targetTemp;
        protected double highLimit;
        protected double lowLimit;
        protected double fireVoltageAdjustment;
        protected double targetVoltage;
        protected List<double> voltageList = new List<double>();

        private object statsSyncLock = new object();
        /// <summary>
        /// The static smoothingFactors array is initialized before any instance exists, so this is
        /// 5 even though the array is declared below it. The weights sum to 1.0, and changing the
        /// array length changes both the history length and the number of weights applied.
        /// </summary>
        private int readingCount = smoothingFactors.Length;

        //The oldest voltage will be multiplied by 0.05, the next oldest by 0.05, the next oldest by 0.1, the next oldest by
        //0.1 and the most recent by 0.7.
        private static double[] smoothingFactors = { 0.05, 0.05, 0.1, 0.1, 0.7 };

        public ZenlaVoHeadStats() {
            // With both limits at 0, IsAtTemp is true only for a head temperature of exactly 0
            // until real limits are assigned.
            HighLimit = 0; //Set these equal to zero as sanity checks at the start.
            LowLimit = 0;
        }

        public ZenlaVoHeadStats GetCopy() {
            ZenlaVoHeadStats retVal = new ZenlaVoHeadStats();

            // The property accessors take statsSyncLock again while it is already held, which is
            // allowed on the same thread. The voltage list is copied into a new List, so later
            // updates to either object do not reach the other. logEvent is not copied, so the
            // snapshot starts with no log subscribers.
            lock (statsSyncLock) {
                retVal.Address = Address;
                retVal.Name = Name;
                retVal.HeadTemp = HeadTemp;
                retVal.TargetTemp = TargetTemp;
                retVal.HighLimit = HighLimit;
                retVal.LowLimit = LowLimit;
                retVal.FireVoltageAdjustment = FireVoltageAdjustment;
                retVal.TargetVoltage = TargetVoltage;
                retVal.voltageList = new List<double>(voltageList);
            }

            return retVal;
        }

        public void UpdateVoltage(double voltage) {
            lock(statsSyncLock) {
                // Any negative voltage empties the history; a reading of 0 is kept like any other.
                if (voltage < 0) { //Clear the list
                    voltageList.Clear();
                } else {
                    voltageList.Add(voltage);
                    // Drops from the front so that the oldest reading goes first: adding a sixth
                    // reading to [1,2,3,4,5] leaves [2,3,4,5,6].
                    while (voltageList.Count > readingCount) {
                        voltageList.RemoveAt(0);
                    }
                }
            }
        }

        public double GetFireVoltage() { //Output the smoothed average of the fire voltages
            double retVal = 0;

            lock (statsSyncLock) {
                //Output the smoothed average of the fire voltages
                if (voltageList.Count > 0) {
                    // UpdateVoltage already keeps the list at five or fewer; this trim holds the
                    // same limit here before indexing against the weights.
                    while (voltageList.Count > smoothingFactors.Length) {
                        voltageList.RemoveAt(0);
                    }
                    // Until five readings exist, no weighting is done and the newest raw reading
                    // is returned: for [12, 13] the result is 13.
                    if (voltageList.Count < readingCount) {
                        retVal = voltageList[voltageList.Count-1];
                    } else {
                        // Index 0 is the oldest reading. For [10,10,10,10,20] the result is
                        // 0.5+0.5+1+1+14 = 17.
                        for (int i = 0; i < readingCount; i++) {
                            retVal += (voltageList[i] * smoothingFactors[i]);
                        }
                    }
                }

                //Sanity checking
                if ((retVal < 0) || (retVal > 40)) {
                    // An empty list leaves the result at 0, which passes this check, so the
                    // indexing below only runs with at least one reading. The message lists the
                    // readings from oldest to newest.
                    StringBuilder sb = new StringBuilder(string.Format("ERROR:  Voltage average was out of bounds.  Average:  {0}\nVoltage aging list contains [", retVal));

                    for (int i = 0; i < voltageList.Count - 1; i++) {
                        sb.Append(string.Format("{0}, ", voltageList[i]));
                    }

                    sb.Append(string.Format("{0}].", voltageList[voltageList.Count-1]));
                    // The event is raised while statsSyncLock is still held, so handlers run
                    // inside that lock.
                    FireLogEvent("Norvex", sb.ToString(), EventLogEntryType.Error, 0, 0, false);
                }
            }
            return retVal;
        }
        #region ILog

        LogEventDelegate<LogEventArgs> logEvent;
        /// <summary>
        /// Add/Remove handler for adding function to update event viewers and log files
        /// </summary>
        public event LogEventDelegate<LogEventArgs> LogEvent {
            // Synchronized accessors lock on this instance, which is a different lock from
            // statsSyncLock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                logEvent = (LogEventDelegate<LogEventArgs>)Delegate.Combine(logEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                logEvent = (LogEventDelegate<LogEventArgs>)Delegate.Remove(logEvent, value);
            }
        }
        /// <summary>
        /// Preferred - Calls the log event delegate, which provides main form with the information it needs to log the event message
        /// </summary>
        public void FireLogEvent(LogEventArgs e) {
            // With no subscribers, the message is dropped without any other output.
            if (logEvent != null) {
                logEvent(this, e);
            }
        }

        /// <summary>
        /// Calls the log event delegate, which provides main form with the information it needs to log the event message
        /// </summary>
        public void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay) {
            if (logEvent != null) {
                logEvent(this, new LogEventArgs(eventSource, eventMessage, eventEntryType, id, eventCategory, statusDisplay));
            }
        }
        #endregion ILog
        #region props

        public bool IsAtTemp {
            get {
                bool retVal = false;
                lock (statsSyncLock) {
                    // Both bounds are inclusive, as in the tank check: with limits 40 and 45, a
                    // head temperature of 45.0 is at temp.
                    if ((HeadTemp >= LowLimit) && (HeadTemp <= HighLimit))
                        retVal = true;
                }
                return retVal;
            }
        }

        public double HeadTemp {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = headTemp;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    headTemp = value;
                }
            }
        }

        public double TargetTemp {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = targetTemp;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    targetTemp = value;
                }
            }
        }

        public double HighLimit {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = highLimit;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    highLimit = value;
                }

            }
        }

        public double LowLimit {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = lowLimit;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    lowLimit = value;
                }
            }
        }

        /// <summary>
        /// This value and TargetVoltage are only stored and copied here; no calculation in this
        /// class reads them.
        /// </summary>
        public double FireVoltageAdjustment {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = fireVoltageAdjustment;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    fireVoltageAdjustment = value;
                }
            }
        }

        public double TargetVoltage {
            get {
                double retVal;
                lock (statsSyncLock) {
                    retVal = targetVoltage;
                }
                return retVal;
            }
            set {
                lock (statsSyncLock) {
                    targetVoltage = value;
                }
            }
        }

        #endregion props
    }
}
