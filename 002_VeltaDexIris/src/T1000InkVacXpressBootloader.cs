/*
 * Drives an ink and vacuum controller over a USB Express device. One command message and one
 * status message are filled in and exchanged with the device under a single lock. Pressure maps
 * between sensor counts and inches of water along a straight line through two calibration points.
 * Init must run first, since it opens the device, allocates both messages, and loads or keeps the
 * calibration. Purges run on thread pool workers that drop the vacuum target to zero, run a purge
 * pump, restore the target and raise PurgeDoneEvent.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using VeltaDex.USB;

namespace VeltaDex.Iris
{
    public class T1000InkVacXpressBootloader : IDisposable
    {
        // The number of inksupply pumps.
        public const Int32 NumInkChannels = 10;

        /// <summary>
        /// Both purge constants are 9, so the white, color and all-purge paths all drive pump 9,
        /// and PurgeAll runs it twice per pass.
        /// </summary>
        private const Int16 whiteAPurgePump = 9;
        private const Int16 colorPurgePump = 9;

        // Internal protected variables
        protected InkCommandMsg commMsg;
        /// <summary>
        /// commMsg is reused for every control and status request. statMsg is replaced by each
        /// Send, and is set to null when the device can't be reached, which GetControllerStatus
        /// turns into an exception.
        /// </summary>
        protected InkStatusMsg statMsg;

        // Minimum and maximum ADC values for vacuum in counts
        protected Int16 vacuumAdcTarget;
        /// <summary>
        /// vacuumAdcTarget is kept in sensor counts, not inches. UpdateVacuumSettings accepts
        /// vacuumAdcRange only from 1 to 25 and vacuumFilterSetting only from 1 to 50.
        /// </summary>
        protected Int16 vacuumAdcRange;
        protected Int16 vacuumFilterSetting;

        // Calibration low and high inches of water and counts.
        protected Double interpolateM;
        /// <summary>
        /// Slope and intercept of the line inches = interpolateM * counts + interpolateB through
        /// the two calibration points. With the defaults, m = (5 - 17.875) / (730 - 190) ≈ -0.02384
        /// and b ≈ 22.405.
        /// </summary>
        protected Double interpolateB;
        /// <summary>
        /// Higher pressure reads as fewer counts: the defaults pair 190 counts with 17.875 inches
        /// and 730 counts with 5 inches.
        /// </summary>
        protected Double highCounts;
        protected Double highInches;
        protected Double lowCounts;
        protected Double lowInches;

        // Used to know where to purge background thread instead of having multiple background threads
        private Int32 whitePurgeCount;
        /// <summary>
        /// Per-kind request counters. The call that raises one from 0 to 1 starts the worker, later
        /// calls only add passes that the running worker still makes, and the worker counts down to
        /// zero.
        /// </summary>
        private Int32 colorPurgeCount;
        private Int32 allPurgeCount;

        /// <summary>
        /// Stored calibration read from the device is accepted only if each point lies within this
        /// many inches of the current value.
        /// </summary>
        protected Double highInchRangeThreshold;
        protected Double lowInchRangeThreshold;

        protected String deviceID;
        /// <summary>
        /// Opened from deviceID by IsDeviceAlive, and reopened there whenever it is null or no
        /// longer valid.
        /// </summary>
        protected MUSBExpressDevice device;

        #region PurgeDoneEvent Code
        public event EventHandler PurgeDoneEvent;
        protected void FirePurgeDoneEvent()
        {
            if (this.PurgeDoneEvent != null)
            {
                this.PurgeDoneEvent(this, null);
            }
        }
        #endregion//PurgeDoneEvent Code


        /// <summary>
        /// Monitor locks are re-entrant, so public methods holding this lock can call Send,
        /// ClearPumps and the other locked helpers on the same thread.
        /// </summary>
        protected readonly Object inkVacSyncLock = new Object(); // synchronization lock

        /// <summary>
        /// Upper bounds that CalibrationValid applies to the stored calibration. The inch limits
        /// are in thousandths, so 20500 is 20.5 inches and 10500 is 10.5 inches.
        /// </summary>
        protected UInt16 highPressureCountLimit = 16383;
        protected UInt16 lowPressureCountLimit = 16383;
        protected UInt16 highPressureInchLimit = 20500;
        protected UInt16 lowPressureInchLimit = 10500;

        // The message structures are setup here.  Each property in each message structure
        // maps to a member of the message.
        [StructLayout(LayoutKind.Sequential)]
        protected class InkCommandMsg : MessageHeader
        {
            /// <summary>
            /// Sequential layout with fixed-size inline arrays: the marshalled length comes from
            /// SizeConst, so PumpOpCode has to keep NumInkChannels entries to match it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = T1000InkVacXpressBootloader.NumInkChannels)]
            public readonly Byte[] PumpOpCode;
            public Int16 VacuumAdcTarget;
            public Int16 VacuumAdcRange;
            public Int16 VacuumFilterSetting;
            public UInt16 HighPressureInches;
            public UInt16 HighPressureCounts;
            public UInt16 LowPressureInches;
            public UInt16 LowPressureCounts;

            public InkCommandMsg()
            {
                PumpOpCode = new Byte[NumInkChannels];
                MsgID = (Int32)InkCommandMsgType.INK_CONTROL_MESSAGE;
                MsgLength = 18;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        protected class InkStatusMsg : MessageHeader
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = T1000InkVacXpressBootloader.NumInkChannels)]
            public readonly Byte[] PumpStatus;
            public Int16 VacuumSensorAdcReading;
            public Int16 VacuumSensorAdcAverage;
            public Byte ShutdownActive;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public readonly Byte[] SwitchStatus;
            public Int16 VccAdcCounts;
            public UInt16 HighPressureInches;
            public UInt16 HighPressureCounts;
            public UInt16 LowPressureInches;
            public UInt16 LowPressureCounts;

            public InkStatusMsg()
            {
                PumpStatus = new Byte[NumInkChannels];
                SwitchStatus = new Byte[5];
                MsgID = (Int32)InkCommandMsgType.INK_STATUS_MESSAGE;
                MsgLength = 24;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private class InkCalibrateMsg : MessageHeader
        {
            /// <summary>
            /// Carries both calibration points, with inches sent as thousandths, so 17.875 goes out
            /// as 17875.
            /// </summary>
            public UInt16 HighPressureInches;
            public UInt16 HighPressureCounts;
            public UInt16 LowPressureInches;
            public UInt16 LowPressureCounts;

            public InkCalibrateMsg()
            {
            }
        }

        /// <summary>
        /// Values are implicit and sent as integers, so member order fixes the IDs:
        /// INK_CONTROL_MESSAGE is 2, INK_STATUS_REQUEST 4 and INK_CALIBRATE_MESSAGE 5.
        /// </summary>
        internal enum InkCommandMsgType
        {
            NO_MESSAGE = 0,
            USB_COMM_TEST_MESSAGE,
            INK_CONTROL_MESSAGE,
            INK_STATUS_MESSAGE,
            INK_STATUS_REQUEST,
            INK_CALIBRATE_MESSAGE
        }

        /// <summary>
        /// RunPump sends 1 to 253 as a run of that many 100 ms ticks and 254 for a run with no time
        /// given. ClearPumps uses 255 to leave a pump as it is, and 0 is the off code.
        /// </summary>
        internal enum PumpOpcode
        {
            PUMP_OFF_OPCODE = 0,
            PUMP_ON_OPCODE = 254,
            PUMP_NOP_OPCODE = 255
        }

        public T1000InkVacXpressBootloader()
        {
            highCounts = 190;
            lowCounts = 730;
            highInches = 17.875;
            lowInches = 5;

            interpolateM = (lowInches - highInches) / (lowCounts - highCounts);
            interpolateB = lowInches - interpolateM * lowCounts;

            highInchRangeThreshold = 1D;
            lowInchRangeThreshold = 1D;

            vacuumAdcRange = 8;
            vacuumFilterSetting = 40;

            // Needs interpolateM and interpolateB set just above. 2.5 inches gives (2.5 - 22.405)
            // / -0.02384 ≈ 834.85, rounded to 835 counts.
            vacuumAdcTarget = InchesOfWaterToCounts(2.5);
        }

        public void Dispose()
        {
            // Only a valid device is disposed.
            if (device != null && device.IsValid)
            {
                device.Dispose();
            }
        }

        /// <summary>
        /// Returns whether the device can be used, reopening it by deviceID when needed. After a
        /// reconnect outside Init, it resends the vacuum settings. Init passes true because commMsg
        /// is not yet allocated at that point, and UpdateVacuumSettings writes into it.
        /// </summary>
        private bool IsDeviceAlive(bool callFromInit)
        {
            lock (inkVacSyncLock)
            {
                if (device == null || !device.IsValid)
                {
                    // The reconnect path calls back through UpdateVacuumSettings and Send, which
                    // call this method again. By then the device is valid, so the nesting stops
                    // after one level.
                    device = MUSBExpressDevice.GetDevice(deviceID);
                    if(device != null && device.IsValid)
                    {
                        if (!callFromInit)
                            // We were reconnected, so update the vacuum settings
                            UpdateVacuumSettings(VacuumAdcTargetInches);
                        
                        return device.IsValid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        
        /// <summary>
        /// Must precede every other call that uses commMsg. Returns false, leaving both messages
        /// unallocated, when the device can't be opened.
        /// </summary>
        public bool Init(String deviceID)
        {
            // Find the device to create.
            this.deviceID = deviceID;
            lock (inkVacSyncLock)
            {
                if (IsDeviceAlive(true))
                {
                    // Allocate the command and status messages.
                    commMsg = new InkCommandMsg();
                    statMsg = new InkStatusMsg();

                    // Seeds the calibration fields so the first control messages carry the default
                    // points, with inches scaled to thousandths, 5 becoming 5000.
                    commMsg.HighPressureCounts = Convert.ToUInt16(highCounts);
                    commMsg.HighPressureInches = Convert.ToUInt16(highInches * 1000);
                    commMsg.LowPressureCounts = Convert.ToUInt16(lowCounts);
                    commMsg.LowPressureInches = Convert.ToUInt16(lowInches * 1000);
                    
                    // A new PumpOpCode array is all zeros, the off code. Setting every pump to
                    // no-op here means the request sent by CheckCalibration leaves each pump as it
                    // is.
                    ClearPumps();
                    CheckCalibration();
                    return true;
                }
                return false;
            }
        }

        // check calibration and calibrate if needed
        private void CheckCalibration()
        {
            lock (inkVacSyncLock)
            {
                // Sends the shared command message as a status request, so the reply in statMsg
                // carries the calibration stored on the device. The ID is set back to control
                // straight after.
                commMsg.MsgID = (Int32)InkCommandMsgType.INK_STATUS_REQUEST;
                Send();

                commMsg.MsgID = (Int32)InkCommandMsgType.INK_CONTROL_MESSAGE;
                // Stored points are adopted only if they pass the hard limits and sit within the
                // thresholds of the current values. For example, 18500 thousandths, 18.5 inches,
                // is within 17.875 ± 1 and accepted, while 19000 is not. Either way the line is
                // recomputed and the points are sent back.
                if (CalibrationValid() && CalibrationIsInRange())
                {
                    highCounts = statMsg.HighPressureCounts;
                    highInches = (Double)(statMsg.HighPressureInches / 1000.0);
                    lowCounts = statMsg.LowPressureCounts;
                    lowInches = (Double)(statMsg.LowPressureInches / 1000.0);
                }
                interpolateM = (lowInches - highInches) / (lowCounts - highCounts);
                interpolateB = lowInches - interpolateM * lowCounts;
                Calibrate((UInt16)highCounts, highInches, (UInt16)lowCounts, lowInches);
            }
        }

        /// <summary>
        /// Rejects a missing reply, zero counts for either point, and values above the count and
        /// inch limits. There is no lower bound on the inch values.
        /// </summary>
        private bool CalibrationValid()
        {
            if ((statMsg == null) ||
                (statMsg.HighPressureCounts > highPressureCountLimit) ||
                (statMsg.HighPressureCounts == 0) ||
                (statMsg.LowPressureCounts > lowPressureCountLimit) ||
                (statMsg.LowPressureCounts == 0) ||
                (statMsg.HighPressureInches > highPressureInchLimit) ||
                (statMsg.LowPressureInches > lowPressureInchLimit))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Compares the stored inch values, converted from thousandths, with the current highInches
        /// and lowInches; counts are not compared. A subclass may override this rule.
        /// </summary>
        protected virtual bool CalibrationIsInRange()
        {
            Double headInches = (Double)(statMsg.HighPressureInches / 1000.0);
            Double pressInches = (Double)(statMsg.LowPressureInches / 1000.0);

            if (headInches < this.highInches - highInchRangeThreshold ||
                headInches > this.highInches + highInchRangeThreshold ||
                pressInches < this.lowInches - lowInchRangeThreshold ||
                pressInches > this.lowInches + lowInchRangeThreshold)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the four values and sends them in a calibrate message. The slope and intercept
        /// are not touched here; CheckCalibration computes them before calling this.
        /// </summary>
        public void Calibrate(UInt16 highPressureCounts, Double highPressureInches, UInt16 lowPressureCounts, Double lowPressureInches)
        {
            InkCalibrateMsg calMsg = new InkCalibrateMsg();

            lock (inkVacSyncLock)
            {
                highCounts = highPressureCounts;
                highInches = highPressureInches;
                lowCounts = lowPressureCounts;
                lowInches = lowPressureInches;

                calMsg.MsgID = (Int32)InkCommandMsgType.INK_CALIBRATE_MESSAGE;
                calMsg.MsgLength = NumInkChannels;

                calMsg.HighPressureCounts = ((UInt16)highCounts);
                // The cast truncates rather than rounds, so 17.8755 inches becomes 17875.
                calMsg.HighPressureInches = ((UInt16)(highInches * 1000));
                calMsg.LowPressureCounts = ((UInt16)lowCounts);
                calMsg.LowPressureInches = ((UInt16)(lowInches * 1000));

                // The reply replaces statMsg, so later readers of statMsg see the device's answer
                // to the calibrate message.
                statMsg = new InkStatusMsg();

                UsbXpressMsgHelper.SendReceiveMarshal(device, calMsg, statMsg);
            }
        }

        /// <summary>
        /// Runs one pump per call, since ClearPumps first sets all the others to no-op. Passing -1
        /// sends the on code with no time limit. Other values go as whole 100 ms ticks, so 1550
        /// becomes 15 and anything under 100 becomes 0, the off code. Any other negative value
        /// makes Convert.ToByte throw OverflowException.
        /// </summary>
        public virtual void RunPump(Int32 pumpNum, Int32 milliseconds)
        {

            if (pumpNum < 0 || pumpNum > 9)
            {
                throw new ArgumentOutOfRangeException("pumpNum", String.Format("Pump number is out of range.  Acceptable pump numbers are in the range of 0 to {0}.", NumInkChannels));
            }

            lock (inkVacSyncLock)
            {
                commMsg.MsgID = (Int32)InkCommandMsgType.INK_CONTROL_MESSAGE;
                ClearPumps();
                if (milliseconds > 25300)
                {
                    // A cap of 253 ticks keeps the byte below the on and no-op codes, 254 and 255.
                    // For example, 30000 ms becomes 25300, which is sent as 253.
                    milliseconds = 25300;  // Maximum operating time is 253 ticks or 253 * 100 millisecs.
                }
                if (milliseconds == -1)
                {
                    commMsg.PumpOpCode[pumpNum] = (Byte)PumpOpcode.PUMP_ON_OPCODE;
                }
                else
                {
                    commMsg.PumpOpCode[pumpNum] = Convert.ToByte(milliseconds / 100);
                }
                Send();
            }
        }

        /// <summary>
        /// Sets every channel to 255, the no-op code, so a following Send changes only the pumps
        /// set afterwards.
        /// </summary>
        protected void ClearPumps()
        {
            lock (inkVacSyncLock)
            {
                for (Int32 i = 0; i < NumInkChannels; i++)
                {
                    commMsg.PumpOpCode[i] = Convert.ToByte(PumpOpcode.PUMP_NOP_OPCODE);
                }
            }
        }

        /// <summary>
        /// Checks range and filter before storing either, and throws without sending if one is out.
        /// targetAdcCounts is sent but not stored, which lets the purge workers send a zero target
        /// while vacuumAdcTarget keeps the saved one.
        /// </summary>
        protected void UpdateVacuumSettings(Int16 targetAdcCounts, Int16 vacuumRange, Int16 vacuumFilter)
        {
            lock (inkVacSyncLock)
            {
                if (vacuumRange > 0 && vacuumRange <= 25)
                {
                    vacuumAdcRange = vacuumRange;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("The ADC range value must be in the range of 1 to 25.");
                }

                if (vacuumFilter > 0 && vacuumFilter <= 50)
                {
                    vacuumFilterSetting = vacuumFilter;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("The filter setting must be in the range of 1 to 50.");
                }


                // Send the vacuum settings individually so that the pressure calibration sent on the previous call isn't erased
                commMsg.MsgID = (Int32)InkCommandMsgType.INK_CONTROL_MESSAGE;

                commMsg.VacuumAdcRange = vacuumRange;
                commMsg.VacuumAdcTarget = targetAdcCounts;
                commMsg.VacuumFilterSetting = vacuumFilter;

                // The calibration points ride along in every control message, scaled to
                // thousandths of an inch.
                commMsg.HighPressureCounts = (UInt16)highCounts;
                commMsg.HighPressureInches = (UInt16)(highInches * 1000);
                commMsg.LowPressureCounts = (UInt16)lowCounts;
                commMsg.LowPressureInches = (UInt16)(lowInches * 1000);

                Send();
            }
        }

        /// <summary>
        /// Converts the target from inches to counts and stores it. The error range is passed
        /// through as counts.
        /// </summary>
        public void UpdateVacuumSettings(Double targetInches, Int16 vacuumErrorRange, Int16 vacuumFilter)
        {
            lock (inkVacSyncLock)
            {
                vacuumAdcTarget = InchesOfWaterToCounts(targetInches);
                UpdateVacuumSettings(vacuumAdcTarget, vacuumErrorRange, vacuumFilter);
            }
        }

        public void UpdateVacuumSettings(Double targetInches, Double vacuumErrorRange, Int16 vacuumFilter)
        {
            lock (inkVacSyncLock)
            {
                vacuumAdcTarget = InchesOfWaterToCounts(targetInches);
                // Converts the error range from inches to counts by dividing by the slope, with
                // Math.Abs because the slope is negative. With the default slope, 0.2 inches gives
                // 0.2 / 0.02384 ≈ 8.4, rounded to 8 counts.
                Int16 vacuumErrorRangeAdc = Math.Abs(Convert.ToInt16(vacuumErrorRange / this.interpolateM));
                UpdateVacuumSettings(vacuumAdcTarget, vacuumErrorRangeAdc, vacuumFilter);
            }
        }

        public void UpdateVacuumSettings(Double targetInches, Double vacuumErrorRange)
        {
            lock (inkVacSyncLock)
            {
                UpdateVacuumSettings(targetInches, vacuumErrorRange, this.vacuumFilterSetting);
            }
        }

        public void UpdateVacuumSettings(Double targetInches)
        {
            lock (inkVacSyncLock)
            {
                vacuumAdcTarget = InchesOfWaterToCounts(targetInches);
                // Keeps the current range and filter, so only the target changes. IsDeviceAlive
                // uses this overload after a reconnect.
                UpdateVacuumSettings(vacuumAdcTarget, vacuumAdcRange, vacuumFilterSetting);
            }
        }

        /// <summary>
        /// Sends a control message with every pump at no-op and the current vacuum settings, so
        /// statMsg holds fresh status. Throws when Send could not reach the device and left statMsg
        /// null.
        /// </summary>
        public void GetControllerStatus()
        {
            lock (inkVacSyncLock)
            {
                ClearPumps();
                commMsg.MsgID = (Int32)InkCommandMsgType.INK_CONTROL_MESSAGE;
                commMsg.VacuumAdcRange = vacuumAdcRange;
                commMsg.VacuumAdcTarget = vacuumAdcTarget;
                commMsg.VacuumFilterSetting = vacuumFilterSetting;
                Send();

                if (statMsg == null)
                {
                    throw new USBExpressDeviceException(String.Format("Failed to get a valid response from device !",
                        deviceID));
                }
            }
        }

        /// <summary>
        /// Each call replaces statMsg: with a fresh reply when the device is reachable, otherwise
        /// with null, which callers check to detect the failure.
        /// </summary>
        private void Send()
        {
            lock (inkVacSyncLock)
            {
                if (IsDeviceAlive(false))
                {
                    statMsg = new InkStatusMsg();
                    UsbXpressMsgHelper.SendReceiveMarshal(device, commMsg, statMsg);
                }
                else
                {
                    statMsg = null;
                }
            }
        }

        /// <summary>
        /// Returns at once; the purge runs on a thread pool worker, and PurgeDoneEvent is raised
        /// from that worker rather than the caller's thread.
        /// </summary>
        public void Purge(Double seconds)
        {
            ThreadPool.QueueUserWorkItem(delegate(object junk) { ThreadPurge(seconds); });
        }

        /// <summary>
        /// Holds the lock for the whole purge, sleep included, so every other locked call on this
        /// object waits until it ends. The target is sent as zero during the run, then resent: the
        /// current target if it changed and isn't zero, otherwise the saved one. A 500 ms pause
        /// follows either way.
        /// </summary>
        protected void ThreadPurge(Double seconds)
        {
            lock (inkVacSyncLock)
            {
                Int16 oldVacuumAdcTarget = this.vacuumAdcTarget;
                try
                {
                    ClearPumps();
                    UpdateVacuumSettings(0, vacuumAdcRange, this.vacuumFilterSetting);
                    // For example, 2.5 seconds runs pump 9 for 2500 ms, 25 ticks, and the thread
                    // sleeps the same time before the target is restored.
                    RunPump((Int32)colorPurgePump, Convert.ToInt32(seconds * 1000));
                    Thread.Sleep(Convert.ToInt32(seconds * 1000));
                }
                finally
                {
                    if (oldVacuumAdcTarget != this.vacuumAdcTarget && this.vacuumAdcTarget != 0)
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    else
                        UpdateVacuumSettings(oldVacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    Thread.Sleep(500);
                }
                this.FirePurgeDoneEvent();
            }
        }

        public void PurgeWhite(TimeSpan duration)
        {
            // Only the first request starts a worker; requests made while it runs raise the count,
            // and the worker makes one more pass for each. Three calls in a row give one worker
            // that purges three times.
            if (Interlocked.Increment(ref whitePurgeCount) == 1)
            {
                ThreadPool.QueueUserWorkItem(delegate(object junk) { ThreadPurgeWhite(duration); });
            }
        }

        public void PurgeColor(TimeSpan duration)
        {
            if (Interlocked.Increment(ref colorPurgeCount) == 1)
            {
                ThreadPool.QueueUserWorkItem(delegate(object junk) { ThreadPurgeSingle(duration, colorPurgePump); });
            }
        }

        public void PurgeAll(TimeSpan duration)
        {
            if (Interlocked.Increment(ref allPurgeCount) == 1)
            {
                ThreadPool.QueueUserWorkItem(delegate(object junk) { ThreadPurgeAll(duration); });
            }
        }

        /// <summary>
        /// Loops until the counter reaches zero, running the white purge pump, sleeping the same
        /// time and raising PurgeDoneEvent once per pass. On an exception the counter is reset to
        /// zero, so the next request starts a new worker, and the exception is not passed on.
        /// </summary>
        private void ThreadPurgeWhite(TimeSpan duration)
        {
            lock (inkVacSyncLock)
            {
                Int16 oldVacuumAdcTarget = this.vacuumAdcTarget;

                Int32 millisecond = (Int32)(duration.TotalSeconds * 1000);
                try
                {
                    ClearPumps();
                    UpdateVacuumSettings(0, vacuumAdcRange, this.vacuumFilterSetting);

                    while (!Object.Equals(whitePurgeCount, 0))
                    {
                        RunPump((Int32)whiteAPurgePump, millisecond);
                        Thread.Sleep(millisecond);
                        Interlocked.Decrement(ref whitePurgeCount);
                        FirePurgeDoneEvent();
                    }
                }
                catch { Interlocked.Exchange(ref whitePurgeCount, 0); }
                finally
                {
                    if (oldVacuumAdcTarget != this.vacuumAdcTarget && this.vacuumAdcTarget != 0)
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    else
                        UpdateVacuumSettings(oldVacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Same pass loop as the white purge, driven by colorPurgeCount for the pump number given.
        /// </summary>
        private void ThreadPurgeSingle(TimeSpan duration, Int16 purgePumpNumber)
        {
            lock (inkVacSyncLock)
            {
                Int16 oldVacuumAdcTarget = this.vacuumAdcTarget;

                Int32 millisecond = (Int32)(duration.TotalSeconds * 1000);
                try
                {
                    ClearPumps();
                    UpdateVacuumSettings(0, vacuumAdcRange, this.vacuumFilterSetting);

                    while (!Object.Equals(colorPurgeCount, 0))
                    {
                        RunPump((Int32)purgePumpNumber, millisecond);
                        Thread.Sleep(millisecond);
                        Interlocked.Decrement(ref colorPurgeCount);
                        FirePurgeDoneEvent();
                    }
                }
                catch { Interlocked.Exchange(ref colorPurgeCount, 0); }
                finally
                {
                    if (oldVacuumAdcTarget != this.vacuumAdcTarget && this.vacuumAdcTarget != 0)
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    else
                        UpdateVacuumSettings(oldVacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Each pass runs both purge pumps in turn and sleeps the full duration after each, so one
        /// pass takes twice the duration. PurgeDoneEvent is raised once per pass, not once per
        /// pump.
        /// </summary>
        private void ThreadPurgeAll(TimeSpan duration)
        {
            lock (inkVacSyncLock)
            {
                Int16 oldVacuumAdcTarget = this.vacuumAdcTarget;

                Int32 millisecond = (Int32)(duration.TotalSeconds * 1000);
                List<Int32> purgePumpNumbers = new List<Int32>();
                purgePumpNumbers.Add(colorPurgePump);
                purgePumpNumbers.Add(whiteAPurgePump);

                try
                {
                    ClearPumps();
                    UpdateVacuumSettings(0, vacuumAdcRange, this.vacuumFilterSetting);

                    while (!Object.Equals(allPurgeCount, 0))
                    {
                        for (Int32 i = 0; i < purgePumpNumbers.Count; ++i)
                        {
                            RunPump(purgePumpNumbers[i], millisecond);
                            Thread.Sleep(millisecond);
                        }
                        Interlocked.Decrement(ref allPurgeCount);
                        FirePurgeDoneEvent();
                    }
                }
                catch { Interlocked.Exchange(ref allPurgeCount, 0); }
                finally
                {
                    if (oldVacuumAdcTarget != this.vacuumAdcTarget && this.vacuumAdcTarget != 0)
                        this.UpdateVacuumSettings(this.vacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    else
                        UpdateVacuumSettings(oldVacuumAdcTarget, this.vacuumAdcRange, this.vacuumFilterSetting);
                    Thread.Sleep(500);
                }
            }
        }


        /// <summary>
        /// Works on its own message pair, so statMsg is left alone. If the device can't be reached,
        /// the all-zero status gives counts 0, which maps to the intercept (about 22.405 inches
        /// with the defaults), and shutdown false.
        /// </summary>
        public void GetPressureAndShutdown(out Double vacuumInInchesOfWater, out Boolean shutdownActive)
        {
            InkStatusMsg msg = GetControllerStatusBlock();
            vacuumInInchesOfWater = CountsToInchesOfWater(msg.VacuumSensorAdcAverage);
            shutdownActive = (msg.ShutdownActive == 1);
        }

        /// <summary>
        /// Uses local messages that hide the shared fields, so a status read leaves commMsg and
        /// statMsg unchanged. All pumps are set to 255, no-op, so the request starts nothing. When
        /// the device can't be opened, it returns an empty status with every reading zero instead
        /// of throwing.
        /// </summary>
        protected InkStatusMsg GetControllerStatusBlock()
        {
            lock (inkVacSyncLock)
            {
                if (IsDeviceAlive(false))
                {
                    InkCommandMsg commMsg = new InkCommandMsg();
                    InkStatusMsg statMsg = new InkStatusMsg();

                    for (Int32 i = 0; i < commMsg.PumpOpCode.Length; i++)
                    {
                        commMsg.PumpOpCode[i] = (Byte)255;
                    }

                    commMsg.MsgID = (Int32)InkCommandMsgType.INK_STATUS_REQUEST;
                    commMsg.VacuumAdcRange = vacuumAdcRange;
                    commMsg.VacuumAdcTarget = vacuumAdcTarget;
                    commMsg.VacuumFilterSetting = vacuumFilterSetting;

                    statMsg = new InkStatusMsg();

                    UsbXpressMsgHelper.SendReceiveMarshal(device, commMsg, statMsg);

                    if (statMsg == null)
                    {
                        throw new USBExpressDeviceException(String.Format("Failed to get a valid response from device {0}!", device.GetDeviceID() ));                       
                    }
                    else
                    {
                        return statMsg;
                    }
                }
            }
            return new InkStatusMsg();
        }

        /// <summary>
        /// Evaluates the calibration line: with the defaults, 190 counts gives 17.875 inches and
        /// 730 counts gives 5 inches.
        /// </summary>
        protected Double CountsToInchesOfWater(Int32 counts)
        {
            Double inches = interpolateM * counts + interpolateB;
            return inches;
        }
        /// <summary>
        /// Inverse of CountsToInchesOfWater, rounded to the nearest count by Convert.ToInt16, which
        /// throws OverflowException outside the Int16 range.
        /// </summary>
        protected Int16 InchesOfWaterToCounts(Double inches)
        {
            Int16 counts = Convert.ToInt16((inches - this.interpolateB) / this.interpolateM);
            return counts;
        }


        #region Properties

        /// <summary>
        /// Sends a status request through GetControllerStatus and converts the averaged sensor
        /// reading. Returns -1 when the device can't be reached.
        /// </summary>
        public Double VacuumInInchesOfWater
        {
            get
            {
                lock (inkVacSyncLock)
                {
                    try
                    {
                        this.GetControllerStatus();
                    }
                    catch (USBExpressDeviceException)
                    {
                        return -1D;
                    }
                    return CountsToInchesOfWater(statMsg.VacuumSensorAdcAverage);
                }
            }
        }

        /// <summary>
        /// Converted back from the stored count target, so a target set in inches reads back
        /// rounded to a whole count: 2.5 inches is stored as 835 and reads as about 2.497.
        /// </summary>
        public Double VacuumAdcTargetInches
        {
            get
            {
                return CountsToInchesOfWater(this.vacuumAdcTarget);
            }
        }

        public Int16 VacuumAdcTargetCounts
        {
            get
            {
                return this.vacuumAdcTarget;
            }
        }

        public Double VacuumErrorRange
        {
            get
            {
                return this.vacuumAdcRange / this.interpolateM;
            }
        }

        public Int16 VacuumFilterSetting
        {
            get
            {
                return this.vacuumFilterSetting;
            }
        }

        /// <summary>
        /// Reports true both when the device can't be reached and when the status byte is nonzero.
        /// </summary>
        public Boolean ShutdownIsActive
        {
            get
            {
                lock (inkVacSyncLock)
                {
                    try
                    {
                        this.GetControllerStatus();
                    }
                    catch (USBExpressDeviceException)
                    {
                        return true;
                    }
                    return (statMsg.ShutdownActive == 0) ? false : true;
                }
            }
        }

        /// <summary>
        /// Gives one entry per switch byte, true for any nonzero value. An empty list means the
        /// device could not be reached.
        /// </summary>
        public List<Boolean> Switches
        {
            get
            {
                lock (inkVacSyncLock)
                {
                    List<bool> retVal = new List<bool>();
                    try
                    {
                        GetControllerStatus();
                        foreach (byte stat in statMsg.SwitchStatus)
                        {
                            if (stat == 0)
                                retVal.Add(false);
                            else
                                retVal.Add(true);
                        }
                    }
                    catch (USBExpressDeviceException)
                    {
                        retVal = new List<bool>();
                    }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Truncates the stored value to whole counts.
        /// </summary>
        public UInt16 HighPressureCounts
        {
            get
            {
                return (UInt16)highCounts;
            }
        }

        public UInt16 LowPressureCounts
        {
            get
            {
                return (UInt16)lowCounts;
            }
        }

        public Double HighPressureInches
        {
            get
            {
                return highInches;
            }
        }

        public Double LowPressureInches
        {
            get
            {
                return lowInches;
            }
        }

        public Boolean IsValid
        {
            get
            {
                return device.IsValid;
            }
        }
        #endregion Properties
    }
}
