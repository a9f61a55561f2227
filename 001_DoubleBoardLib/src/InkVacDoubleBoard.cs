/*
 * Drives a two-channel vacuum and ink-handling board over USB by exchanging fixed-size messages
 * through the inherited SendReceiveMessage. Every vacuum channel keeps a two-point calibration,
 * pairing ADC counts with inches of water, and a straight line derived from it that converts
 * inches to counts and back. Init reads the board's stored calibration and adopts each channel's
 * pair only if it passes the validity and range checks. SetVacuums goes through the same checks
 * before it converts targets with the line. Pump, valve and purge commands each send one message
 * whose slots default to NoOp, with only the requested slots set to On, Off or a duration. Each
 * exchange with the board runs under a single lock object.
 */
using System;
using VeltaDex.USB;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace DoubleBoardLib
{
    /// <summary>
    /// Board driver built on the XpressTransportDevice transport; call Init before any other
    /// command, because the calibration lines hold constructor defaults until then.
    /// </summary>
    public class InkVacDoubleBoard : XpressTransportDevice
    {
        /// <summary>
        /// Length of the pump slot arrays in the pump and status messages, and the exclusive upper
        /// bound for pump indices, so valid pumps are 0 through 11.
        /// </summary>
        public const byte NUM_INK_CHANNELS = 12;
        public const byte NUM_PURGE_GROUPS = 4;
        public const byte NUM_INK_VALVES = 4;
        /// <summary>
        /// Length of the switch status array in StatusMessage; no command in this class addresses
        /// switches.
        /// </summary>
        public const byte NUM_SWITCHES = 5;
        /// <summary>
        /// Message size passed to every XpressMessage constructor here.
        /// </summary>
        protected const byte USB_MSG_SIZE = 64;

        /// <summary>
        /// Slope and intercept of the line inches = M * counts + B, with index 0 for Vac0 and index
        /// 1 for Vac1. They are recomputed whenever that channel's calibration pair changes, and
        /// every inch/count conversion reads them.
        /// </summary>
        protected double interpolateM0;
        protected double interpolateB0;
        protected double interpolateM1;
        protected double interpolateB1;

        /// <summary>
        /// ADC counts at the high and low calibration points for each channel, stored in the
        /// board's units.
        /// </summary>
        protected ushort highCounts0;
        protected ushort lowCounts0;
        protected ushort highCounts1;
        protected ushort lowCounts1;

        /// <summary>
        /// Inches of water at the same calibration points, held here as inches while the board
        /// messages carry thousandths of an inch.
        /// </summary>
        protected double highInches0;
        protected double lowInches0;
        protected double highInches1;
        protected double lowInches1;

        /// <summary>
        /// Each SendReceiveMessage call in this class runs while this object is held, so exchanges
        /// from different threads do not interleave, and the calibration fields are written only
        /// under it after construction.
        /// </summary>
        protected readonly object inkVacSyncLock = new object();

        /// <summary>
        /// Count ceiling used by CalibrationIsValid; 16383 is 2^14 - 1, and a pair with either
        /// count above it is rejected.
        /// </summary>
        protected readonly ushort highPressureCountLimit = 16383;
        protected readonly ushort lowPressureCountLimit = 16383;
        protected readonly ushort highPressureInchLimit = 20500;
        protected readonly ushort lowPressureInchLimit = 10500;

        /// <summary>
        /// Largest distance, in inches, that a new calibration point may lie from the current one
        /// and still be accepted. With a current high point of 18.0, a candidate between 17.0 and
        /// 19.0 passes.
        /// </summary>
        protected double highInchRangeThreshold = 1.0;
        protected double lowInchRangeThreshold = 1.0;

        /// <summary>
        /// Starts both channels with the same default pair, 453 counts (0x1C5) at 18 inches and 142
        /// counts (0x8E) at 5 inches. That gives slope (5 - 18) / (142 - 453) = 13/311 ≈ 0.0418
        /// inches per count and intercept ≈ -0.936.
        /// </summary>
        public InkVacDoubleBoard()
            : base()
        {
            //allow for two calibrated sets
            highCounts0 = 0x1C5;
            lowCounts0 = 0x8E;
            highInches0 = 18.0;
            lowInches0 = 5.0;
            highCounts1 = 0x1C5;
            lowCounts1 = 0x8E;
            highInches1 = 18.0;
            lowInches1 = 5.0;
            //calculate a m and b for interpolation
            interpolateM0 = (lowInches0 - highInches0) / ((double)lowCounts0 - (double)highCounts0);
            // The intercept comes from the low point, so the line passes through both points.
            // Check: 0.0418006 * 453 - 0.936 ≈ 18.0.
            interpolateB0 = lowInches0 - interpolateM0 * (double)lowCounts0;
            interpolateM1 = (lowInches1 - highInches1) / ((double)lowCounts1 - (double)highCounts1);
            interpolateB1 = lowInches1 - interpolateM1 * (double)lowCounts1;
        }

        /// <summary>
        /// base.Init must run first, because CheckCalibration talks to the board. Holding the lock
        /// here while CheckCalibration locks again is fine, since C# lock is reentrant for the same
        /// thread. A failed status read throws out of Init.
        /// </summary>
        public override void Init(string deviceIdString)
        {
            base.Init(deviceIdString);
            lock (inkVacSyncLock)
            {
                CheckCalibration();
            }
        }

        /// <summary>
        /// Reads both channels' stored calibration from the board. A channel adopts the board's
        /// pair only when it passes CalibrationIsValid and lies within the thresholds of the
        /// current pair; otherwise it keeps its current pair, which is the constructor default on
        /// the first call. Both lines are then recomputed from whatever pairs are in force.
        /// </summary>
        protected void CheckCalibration()
        {
            VacuumStatusMessage status;
            lock (inkVacSyncLock)
            {
                status = GetVacuumStatusInternal();
                if (null != status)
                {
                    //try to apply calibrations on board
                    if (CalibrationIsValid(status.Vac0))
                    {
                        // Compared against this class's current values, so a board pair far from
                        // them is ignored. Example: a stored high of 25000 thousandths is 25.0
                        // inches, more than 1.0 from 18.0, so it is rejected.
                        if (CalibrationIsInRange(status.Vac0, highInches0, lowInches0))
                        {
                            highCounts0 = status.Vac0.HighWaterCounts;
                            // The board stores thousandths of an inch, so 18000 becomes 18.0.
                            highInches0 = (double)status.Vac0.HighWaterInches / 1000.0;
                            lowCounts0 = status.Vac0.LowWaterCounts;
                            lowInches0 = (double)status.Vac0.LowWaterInches / 1000.0;
                        }
                    }
                    if (CalibrationIsValid(status.Vac1))
                    {
                        if (CalibrationIsInRange(status.Vac1, highInches1, lowInches1))
                        {
                            highCounts1 = status.Vac1.HighWaterCounts;
                            highInches1 = (double)status.Vac1.HighWaterInches / 1000.0;
                            lowCounts1 = status.Vac1.LowWaterCounts;
                            lowInches1 = (double)status.Vac1.LowWaterInches / 1000.0;
                        }
                    }
                    //compute m and b to interpolate with
                    interpolateM0 = (lowInches0 - highInches0) / ((double)lowCounts0 - (double)highCounts0);
                    interpolateB0 = lowInches0 - interpolateM0 * (double)lowCounts0;
                    interpolateM1 = (lowInches1 - highInches1) / ((double)lowCounts1 - (double)highCounts1);
                    interpolateB1 = lowInches1 - interpolateM1 * (double)lowCounts1;
                }
            }
        }

        /// <summary>
        /// A count of zero is treated as "no calibration stored". Counts above 16383 fall outside
        /// the accepted range. Equal high and low counts are rejected.
        /// </summary>
        protected bool CalibrationIsValid(VacuumSetting vacSetting)
        {
            if ( vacSetting.HighWaterCounts == 0 || vacSetting.LowWaterCounts == 0 )
            {
                return false;
            }
            // Equal counts would make the denominator of the slope formula zero, which is why this
            // check must stay ahead of any interpolation.
            if (vacSetting.HighWaterCounts == vacSetting.LowWaterCounts)
            {
                return false;
            }
            // Only the counts are checked here; the inch values are judged separately by
            // CalibrationIsInRange.
            if (vacSetting.HighWaterCounts > highPressureCountLimit || vacSetting.LowWaterCounts > lowPressureCountLimit)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts the setting's thousandths to inches and requires each point to lie within its
        /// threshold of the given reference, bounds included. With a reference high of 18.0: 18500
        /// gives 18.5 and passes, 19000 gives 19.0 and passes, 19001 gives 19.001 and fails.
        /// </summary>
        protected bool CalibrationIsInRange(VacuumSetting vacSetting, double highInches, double lowInches)
        {
            double userHighInches = (double)vacSetting.HighWaterInches / 1000.0;
            double userLowInches = (double)vacSetting.LowWaterInches / 1000.0;
            if (userHighInches < highInches - highInchRangeThreshold || userHighInches > highInches + highInchRangeThreshold ||
                userLowInches < lowInches - lowInchRangeThreshold || userLowInches > lowInches + lowInchRangeThreshold)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one message that carries both channels' calibration and control settings. For
        /// each channel it either adopts the caller's calibration pair or falls back to the current
        /// one, and only then converts the target and range to counts. The reply is checked only
        /// for null.
        /// </summary>
        public void SetVacuums( SingleVacuumState firstVacuum, SingleVacuumState secondVacuum )
        {
            VacuumSetMessage msg = new VacuumSetMessage();
            StatusMessage status;
            lock (inkVacSyncLock)
            {
                //convert inches to millinches
                msg.Vac0.LowWaterCounts = firstVacuum.LowWaterCounts;
                // Multiplying by 1000 and casting truncates toward zero: 5.0005 inches becomes
                // 5000.5 and then 5000.
                msg.Vac0.LowWaterInches = (ushort)(firstVacuum.LowWaterInches * 1000.0);
                msg.Vac0.HighWaterCounts = firstVacuum.HighWaterCounts;
                msg.Vac0.HighWaterInches = (ushort)(firstVacuum.HighWaterInches * 1000.0);

                // When the caller's pair is rejected, the message carries the pair already in use,
                // so the board and this class stay on the same calibration. A SingleVacuumState
                // made by its constructor has zero counts and always takes this branch.
                if ( !CalibrationIsValid(msg.Vac0) || !CalibrationIsInRange(msg.Vac0, highInches0, lowInches0))
                {
                    msg.Vac0.LowWaterCounts = lowCounts0;
                    msg.Vac0.LowWaterInches = (ushort)(lowInches0 * 1000.0);
                    msg.Vac0.HighWaterCounts = highCounts0;
                    msg.Vac0.HighWaterInches = (ushort)(highInches0 * 1000.0);
                }
                else
                {
                    // An accepted pair becomes the current calibration before the message is sent,
                    // and it stays in place even if the exchange then fails and throws.
                    lowCounts0 = msg.Vac0.LowWaterCounts;
                    lowInches0 = (double)msg.Vac0.LowWaterInches / 1000.0;
                    highCounts0 = msg.Vac0.HighWaterCounts;
                    highInches0 = (double)msg.Vac0.HighWaterInches / 1000.0;
                    //compute m and b to interpolate with
                    interpolateM0 = (lowInches0 - highInches0) / ((double)lowCounts0 - (double)highCounts0);
                    interpolateB0 = lowInches0 - interpolateM0 * (double)lowCounts0;
                }

                //convert inches to millinches
                msg.Vac1.LowWaterCounts = secondVacuum.LowWaterCounts;
                msg.Vac1.LowWaterInches = (ushort)(secondVacuum.LowWaterInches * 1000.0);
                msg.Vac1.HighWaterCounts = secondVacuum.HighWaterCounts;
                msg.Vac1.HighWaterInches = (ushort)(secondVacuum.HighWaterInches * 1000.0);

                if (!CalibrationIsValid(msg.Vac1) || !CalibrationIsInRange(msg.Vac1, highInches1, lowInches1))
                {
                    msg.Vac1.LowWaterCounts = lowCounts1;
                    msg.Vac1.LowWaterInches = (ushort)(lowInches1 * 1000.0);
                    msg.Vac1.HighWaterCounts = highCounts1;
                    msg.Vac1.HighWaterInches = (ushort)(highInches1 * 1000.0);
                }
                else
                {
                    lowCounts1 = msg.Vac1.LowWaterCounts;
                    lowInches1 = (double)msg.Vac1.LowWaterInches / 1000.0;
                    highCounts1 = msg.Vac1.HighWaterCounts;
                    highInches1 = (double)msg.Vac1.HighWaterInches / 1000.0;
                    //compute m and b to interpolate with
                    interpolateM1 = (lowInches1 - highInches1) / ((double)lowCounts1 - (double)highCounts1);
                    interpolateB1 = lowInches1 - interpolateM1 * (double)lowCounts1;
                }
                
                // This must follow both calibration blocks, because it uses the line just settled.
                // With default calibration a 10-inch target gives (10 + 0.936) / 0.0418 ≈ 261.6,
                // which rounds to 262.
                msg.Vac0.VacuumAdcTarget = InchesOfWaterToCounts(firstVacuum.VacuumTargetInches, interpolateM0, interpolateB0);
                // The range is a width, so it is converted by the slope alone with no intercept.
                // Math.Abs keeps it positive whatever the slope's sign, and the cast truncates:
                // 0.5 / 0.0418 ≈ 11.96 becomes 11.
                msg.Vac0.VacuumAdcRange = (short)Math.Abs(firstVacuum.VacuumRangeInches / interpolateM0);
                msg.Vac0.VacuumFilterSetting = firstVacuum.VacuumFilterSetting;

                msg.Vac1.VacuumAdcTarget = InchesOfWaterToCounts(secondVacuum.VacuumTargetInches, interpolateM1, interpolateB1);
                msg.Vac1.VacuumAdcRange = (short)Math.Abs(secondVacuum.VacuumRangeInches / interpolateM1);
                msg.Vac1.VacuumFilterSetting = secondVacuum.VacuumFilterSetting;
                // The board answers a vacuum set with a StatusMessage; only its arrival is checked
                // here, and its contents are not used.
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when setting vacuum levels on vacuum board.");
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; its one caller here, CheckCalibration, already holds
        /// inkVacSyncLock.
        /// </summary>
        protected VacuumStatusMessage GetVacuumStatusInternal()
        {
            VacuumStatusMessage status;
            VacuumStatusRequestMessage msg = new VacuumStatusRequestMessage();
            status = (VacuumStatusMessage)SendReceiveMessage(msg, typeof(VacuumStatusMessage));
            if (null == status)
            {
                throw new USBExpressDeviceException("Error when getting vacuum status from vacuum board.");
            }
            return status;
        }

        /// <summary>
        /// Makes two exchanges: the vacuum settings read under the lock, then GetBoardStatus, which
        /// takes the lock again on its own. A call from another thread can run between the two.
        /// Values in inches use this class's lines, while the raw counts and the board's
        /// calibration are copied as received.
        /// </summary>
        public VacuumStatus GetVacuumStatus()
        {
            VacuumStatusRequestMessage msg = new VacuumStatusRequestMessage();
            StatusMessage boardStatus;
            VacuumStatusMessage status;
            VacuumStatus results = new VacuumStatus();
            lock (inkVacSyncLock)
            {
                status = (VacuumStatusMessage)SendReceiveMessage(msg, typeof(VacuumStatusMessage));
            }
            if (null == status)
            {
                throw new USBExpressDeviceException("Error when getting vacuum status from vacuum board.");
            }
            boardStatus = GetBoardStatus();
            if (null == boardStatus)
            {
                throw new USBExpressDeviceException("Error when getting vacuum status from vacuum board.");
            }
            
            // Uses this class's current line rather than the board's reported pair, which is
            // copied below. The two differ when CheckCalibration or SetVacuums rejected the
            // board's pair.
            results.Vac0.VacuumTargetInches = CountsToInchesOfWater( status.Vac0.VacuumAdcTarget,interpolateM0,interpolateB0);
            // Converts the range width back with the slope alone. The 11 counts from the
            // SetVacuums example give 11 * 0.0418 ≈ 0.46 inches, which shows the truncation loss.
            results.Vac0.VacuumRangeInches = (double)Math.Abs(status.Vac0.VacuumAdcRange * interpolateM0);
            results.Vac0.VacuumFilterSetting = status.Vac0.VacuumFilterSetting;
            // Live readings come from the board status message, not from the vacuum settings
            // reply.
            results.Vac0.VacuumReadingInches = CountsToInchesOfWater(boardStatus.Vacuum0AdcReading,interpolateM0,interpolateB0);
            results.Vac0.VacuumAdcReading = boardStatus.Vacuum0AdcReading;
            results.Vac0.VacuumAdcAverage = boardStatus.Vacuum0AdcAverage;
            results.Vac0.VacuumAdcTarget = status.Vac0.VacuumAdcTarget;
            results.Vac0.VacuumAdcRange = status.Vac0.VacuumAdcRange;
            results.Vac0.LowWaterCounts = status.Vac0.LowWaterCounts;
            results.Vac0.HighWaterCounts = status.Vac0.HighWaterCounts;
            results.Vac0.LowWaterInches = (double)status.Vac0.LowWaterInches / 1000.0;
            results.Vac0.HighWaterInches = (double)status.Vac0.HighWaterInches / 1000.0;

            results.Vac1.VacuumTargetInches = CountsToInchesOfWater(status.Vac1.VacuumAdcTarget,interpolateM1,interpolateB1);
            results.Vac1.VacuumRangeInches = (double)Math.Abs(status.Vac1.VacuumAdcRange * interpolateM1);
            results.Vac1.VacuumFilterSetting = status.Vac1.VacuumFilterSetting;
            results.Vac1.VacuumReadingInches = CountsToInchesOfWater(boardStatus.Vacuum1AdcReading, interpolateM1,interpolateB1);
            results.Vac1.VacuumAdcReading = boardStatus.Vacuum1AdcReading;
            results.Vac1.VacuumAdcAverage = boardStatus.Vacuum1AdcAverage;
            results.Vac1.VacuumAdcTarget = status.Vac1.VacuumAdcTarget;
            results.Vac1.VacuumAdcRange = status.Vac1.VacuumAdcRange;
            results.Vac1.LowWaterCounts = status.Vac1.LowWaterCounts;
            results.Vac1.HighWaterCounts = status.Vac1.HighWaterCounts;
            results.Vac1.LowWaterInches = (double)status.Vac1.LowWaterInches / 1000.0;
            results.Vac1.HighWaterInches = (double)status.Vac1.HighWaterInches / 1000.0;
            return results;
        }

        /// <summary>
        /// Public single-exchange status read; a null reply throws, and returning inside the lock
        /// releases it on exit.
        /// </summary>
        public StatusMessage GetBoardStatus()
        {
            StatusRequestMessage msg = new StatusRequestMessage();
            StatusMessage status;
            lock (inkVacSyncLock)
            {
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when getting board status from vacuum board.");
                }
                return status;
            }
        }

        /// <summary>
        /// Builds a fresh message in which every slot is NoOp, so only the chosen pump gets the On
        /// code. An index outside 0–11 throws before the lock is taken, and nothing is sent.
        /// </summary>
        public void PumpOn(int pumpNumber)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            if (pumpNumber >= 0 && pumpNumber < NUM_INK_CHANNELS)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.PumpOpCode[pumpNumber] = (byte)OpCode.On;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException(string.Format("Error when turning on pump {0} on vacuum board.",pumpNumber));
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, pumpNumber));
            }
        }

        /// <summary>
        /// Same as PumpOn but writes the Off code (0) into the chosen slot.
        /// </summary>
        public void PumpOff(int pumpNumber)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            if (pumpNumber >= 0 && pumpNumber < NUM_INK_CHANNELS)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.PumpOpCode[pumpNumber] = (byte)OpCode.Off;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException(string.Format("Error when turning off pump {0} on vacuum board.", pumpNumber));
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, pumpNumber));
            }
        }

        /// <summary>
        /// Turns on several pumps in one message. The sequence is enumerated inside the lock, and
        /// an out-of-range entry throws before the send, so no pump changes even if earlier entries
        /// were valid. Duplicates just set the same slot again, and an empty sequence still sends
        /// an all-NoOp message.
        /// </summary>
        public void PumpsOn(IEnumerable<int> pumpNumbers)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            //set selected pumps on
            if (null == pumpNumbers)
            {
                throw new ArgumentNullException("List of pump numbers cannot be null.");
            }

            StatusMessage status;
            lock (inkVacSyncLock)
            {
                foreach (int i in pumpNumbers)
                {
                    if (i >= 0 && i < NUM_INK_CHANNELS)
                    {
                        msg.PumpOpCode[i] = (byte)OpCode.On;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, i));
                    }
                }
                // A single exchange covers every listed pump.
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning on pumps on vacuum board.");
                }
            }
        }

        /// <summary>
        /// Counterpart of PumpsOn that writes Off into each listed slot, with the same validation,
        /// all-or-nothing behaviour and empty-sequence case.
        /// </summary>
        public void PumpsOff(IEnumerable<int> pumpNumbers)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            //set selected pumps off
            if (null == pumpNumbers)
            {
                throw new ArgumentNullException("List of pump numbers cannot be null.");
            }

            StatusMessage status;
            lock (inkVacSyncLock)
            {
                foreach (int i in pumpNumbers)
                {
                    if (i >= 0 && i < NUM_INK_CHANNELS)
                    {
                        msg.PumpOpCode[i] = (byte)OpCode.Off;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, i));
                    }
                }
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning off pumps on vacuum board.");
                }
            }


        }

        /// <summary>
        /// Uses TotalSeconds, so fractional time is kept: a 1.5-second TimeSpan becomes 15 tenths.
        /// </summary>
        public void RunPump(int pumpNumber, TimeSpan length)
        {
            RunPump(pumpNumber, length.TotalSeconds);
        }


        /// <summary>
        /// Runs one pump for a time encoded in the pump's slot as tenths of a second. The cap is
        /// 253 because 254 and 255 are the On and NoOp codes, so the longest timed run is 25.3
        /// seconds. Negative input becomes 0, which is the Off code.
        /// </summary>
        public void RunPump(int pumpNumber, double seconds)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            if (pumpNumber >= 0 && pumpNumber < NUM_INK_CHANNELS)
            {
                StatusMessage status;
                byte duration;
                lock (inkVacSyncLock)
                {
                    if (seconds < 0.0)
                    {
                        duration = (byte)0;
                    }
                    else if (seconds >= 25.4)
                    {
                        duration = (byte)253;
                    }
                    else
                    {
                        // Truncation: 2.37 seconds gives 23.7, which becomes 23. Anything below
                        // 0.1 seconds gives 0, which the board receives as Off.
                        duration = (byte)(seconds * 10.0);
                    }
                    //send command
                    msg.PumpOpCode[pumpNumber] = duration;
                    //read status back
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException(string.Format("Error when running pump {0} on vacuum board.", pumpNumber));
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, pumpNumber));
            }
        }

        public void RunPumps(IEnumerable<int> pumpNumbers, TimeSpan length)
        {
            RunPumps(pumpNumbers, length.TotalSeconds);
        }

        /// <summary>
        /// Applies one duration, worked out before the sequence is read, to every listed pump in a
        /// single message. Validation, null and empty handling match PumpsOn.
        /// </summary>
        public void RunPumps(IEnumerable<int> pumpNumbers, double seconds)
        {
            PumpSetMesssage msg = new PumpSetMesssage();

            if (null == pumpNumbers)
            {
                throw new ArgumentNullException("List of pump numbers cannot be null.");
            }

            StatusMessage status;
            byte duration;
            lock (inkVacSyncLock)
            {
                if (seconds < 0.0)
                {
                    duration = (byte)0;
                }
                else if (seconds >= 25.4)
                {
                    duration = (byte)253;
                }
                else
                {
                    duration = (byte)(seconds * 10.0);
                }

                //grab array of pump numbers and set them for execution
                foreach (int i in pumpNumbers)
                {
                    // An out-of-range entry aborts the whole call before anything is sent.
                    if (i >= 0 && i < NUM_INK_CHANNELS)
                    {
                        msg.PumpOpCode[i] = duration;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Pump number must be between 0 and {0}.  Received {1}.", NUM_INK_CHANNELS, i));
                    }
                }

                //send msg out
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when running pumps on vacuum board.");
                }
            }

        }

        /// <summary>
        /// Valve counterpart of PumpOn, with indices 0 through 3 (NUM_INK_VALVES is 4).
        /// </summary>
        public void ValveOn(int valveNumber)
        {
            ValveSetMesssage msg = new ValveSetMesssage();

            if (valveNumber >= 0 && valveNumber < NUM_INK_VALVES)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.ValveOpCode[valveNumber] = (byte)OpCode.On;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException("Error when turning on valve on vacuum board.");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Valve number must be between 0 and {0}.  Received {1}.", NUM_INK_VALVES, valveNumber));
            }
        }

        /// <summary>
        /// Writes Off into one valve slot; the other slots stay NoOp.
        /// </summary>
        public void ValveOff(int valveNumber)
        {
            ValveSetMesssage msg = new ValveSetMesssage();
            if (valveNumber >= 0 && valveNumber < NUM_INK_VALVES)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.ValveOpCode[valveNumber] = (byte)OpCode.Off;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException("Error when turning off valve on vacuum board.");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Valve number must be between 0 and {0}.  Received {1}.", NUM_INK_VALVES, valveNumber));
            }

        }

        /// <summary>
        /// Sets every listed valve to On in one message; an invalid entry throws before the send,
        /// and an empty sequence sends all NoOp.
        /// </summary>
        public void ValvesOn(IEnumerable<int> valveNumbers)
        {
            ValveSetMesssage msg = new ValveSetMesssage();

            if (null == valveNumbers)
            {
                throw new ArgumentNullException("List of valve numbers cannot be null.");
            }
            StatusMessage status;
            lock (inkVacSyncLock)
            {
                foreach (int i in valveNumbers)
                {
                    if (i >= 0 && i < NUM_INK_VALVES)
                    {
                        msg.ValveOpCode[i] = (byte)OpCode.On;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Valve number must be between 0 and {0}.  Received {1}.", NUM_INK_VALVES, i));
                    }
                }

                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning on valves on vacuum board.");
                }
            }
        }

        /// <summary>
        /// Counterpart of ValvesOn that writes Off into each listed slot.
        /// </summary>
        public void ValvesOff(IEnumerable<int> valveNumbers)
        {
            ValveSetMesssage msg = new ValveSetMesssage();
            if (null == valveNumbers)
            {
                throw new ArgumentNullException("List of valve numbers cannot be null.");
            }

            StatusMessage status;
            lock(inkVacSyncLock)
            {
                foreach (int i in valveNumbers)
                {
                    if (i >= 0 && i < NUM_INK_VALVES)
                    {
                        msg.ValveOpCode[i] = (byte)OpCode.Off;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Valve number must be between 0 and {0}.  Received {1}.", NUM_INK_VALVES, i));
                    }
                }

                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning off valves on vacuum board.");
                }
            }
        }
        /// <summary>
        /// Purge counterpart of PumpOn, with groups 0 through 3 (NUM_PURGE_GROUPS is 4).
        /// </summary>
        public void PurgeGroupOn(int purgeGroup)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();

            if (purgeGroup >= 0 && purgeGroup < NUM_PURGE_GROUPS)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.PurgeOpCode[purgeGroup] = (byte)OpCode.On;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException("Error when turning on purge valves on vacuum board.");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, purgeGroup));
            }
        }

        /// <summary>
        /// Writes Off into one purge group's slot and sends it at once.
        /// </summary>
        public void PurgeGroupOff(int purgeGroup)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();

            //set purges off _NOW_
            if (purgeGroup >= 0 && purgeGroup < NUM_PURGE_GROUPS)
            {
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    msg.PurgeOpCode[purgeGroup] = (byte)OpCode.Off;
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException("Error when turning off purge valves on vacuum board.");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, purgeGroup));
            }
        }

        /// <summary>
        /// Takes a List rather than IEnumerable, but validation, null and empty handling match the
        /// pump and valve batch methods.
        /// </summary>
        public void PurgeGroupsOn(List<int> purgeGroups)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();

            if (null == purgeGroups)
            {
                throw new ArgumentNullException("List of purge groups cannot be null.");
            }
            
            StatusMessage status;
            lock (inkVacSyncLock)
            {
                foreach (int i in purgeGroups)
                {
                    if (i >= 0 && i < NUM_PURGE_GROUPS)
                    {
                        msg.PurgeOpCode[i] = (byte)OpCode.On;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, i));
                    }
                }

                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning on purge valves on vacuum board.");
                }
            }
        }


        /// <summary>
        /// Counterpart of PurgeGroupsOn that writes Off into each listed slot.
        /// </summary>
        public void PurgeGroupsOff(List<int> purgeGroups)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();

            //set purges off _NOW_
            if (null == purgeGroups)
            {
                throw new ArgumentNullException("List of purge groups cannot be null.");
            }

            StatusMessage status;
            lock (inkVacSyncLock)
            {
                foreach (int i in purgeGroups)
                {
                    if (i >= 0 && i < NUM_PURGE_GROUPS)
                    {
                        msg.PurgeOpCode[i] = (byte)OpCode.Off;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, i));
                    }
                }
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when turning off purge valves on vacuum board.");
                }
            }

        }

        /// <summary>
        /// Converts with TotalSeconds before the shared duration encoding.
        /// </summary>
        public void RunPurgeGroup(int purgeGroup, TimeSpan duration)
        {
            RunPurgeGroup(purgeGroup, duration.TotalSeconds);
        }

        /// <summary>
        /// Same tenths-of-a-second encoding and 253 cap as RunPump, applied to one purge group's
        /// slot.
        /// </summary>
        public void RunPurgeGroup(int purgeGroup, double seconds)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();
            if (purgeGroup >= 0 && purgeGroup < NUM_PURGE_GROUPS)
            {
                byte duration;
                StatusMessage status;
                lock (inkVacSyncLock)
                {
                    if (seconds < 0.0)
                    {
                        duration = (byte)0;
                    }
                    else if (seconds >= 25.4)
                    {
                        duration = (byte)253;
                    }
                    else
                    {
                        duration = (byte)(seconds * 10.0);
                    }
                    //send command
                    msg.PurgeOpCode[purgeGroup] = duration;
                    //read status back
                    status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                    if (null == status)
                    {
                        throw new USBExpressDeviceException("Error when running purge pump on vacuum board.");
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, purgeGroup));
            }
        }

        public void RunPurgeGroups(IEnumerable<int> purgeGroups, TimeSpan duration)
        {
            RunPurgeGroups(purgeGroups, duration.TotalSeconds);
        }

        /// <summary>
        /// Unlike the other batch methods, this one does no explicit null check, so a null sequence
        /// throws NullReferenceException from the foreach inside the lock. Duration encoding and
        /// validation otherwise match RunPumps.
        /// </summary>
        public void RunPurgeGroups(IEnumerable<int> purgeGroups, double seconds)
        {
            PurgeSetMesssage msg = new PurgeSetMesssage();

            StatusMessage status;
            byte duration;
            lock (inkVacSyncLock)
            {
                if (seconds < 0.0)
                {
                    duration = (byte)0;
                }
                else if (seconds >= 25.4)
                {
                    duration = (byte)253;
                }
                else
                {
                    duration = (byte)(seconds * 10.0);
                }

                //grab array of purge numbers and set them for execution
                foreach (int i in purgeGroups)
                {
                    if (i >= 0 && i < NUM_PURGE_GROUPS)
                    {
                        msg.PurgeOpCode[i] = duration;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Purge group number must be between 0 and {0}.  Received {1}.", NUM_PURGE_GROUPS, i));
                    }
                }

                //send msg out
                status = (StatusMessage)SendReceiveMessage(msg, typeof(StatusMessage));
                if (null == status)
                {
                    throw new USBExpressDeviceException("Error when running purge pump on vacuum board.");
                }
            }
        }


        /// <summary>
        /// Evaluates the calibration line. With default channel values, 142 counts gives 0.0418006
        /// * 142 - 0.936 ≈ 5.0 inches.
        /// </summary>
        protected double CountsToInchesOfWater(short counts, double m, double b)
        {
            double inches = m * counts + b;
            return inches;
        }

        /// <summary>
        /// Inverts the line. Convert.ToInt16 rounds to the nearest integer with ties to even, and
        /// it throws OverflowException for results outside -32768..32767, including the infinity
        /// that a zero slope produces.
        /// </summary>
        protected short InchesOfWaterToCounts(double inches, double m, double b)
        {
            short counts = Convert.ToInt16((inches - b) / m);
            return counts;
        }

        /// <summary>
        /// Used both as SetVacuums input, where the target, range, filter and calibration fields
        /// are read, and as GetVacuumStatus output, where every field is filled.
        /// </summary>
        public struct SingleVacuumState
        {
            public double VacuumTargetInches;
            public double VacuumRangeInches;
            public short VacuumFilterSetting;
            public short VacuumAdcReading;
            public short VacuumAdcAverage;
            public short VacuumAdcTarget;
            public short VacuumAdcRange;
            public double VacuumReadingInches;
            public ushort LowWaterCounts;
            public ushort HighWaterCounts;
            public double LowWaterInches;
            public double HighWaterInches;

            /// <summary>
            /// Leaves the calibration counts at zero, so passing this value to SetVacuums makes
            /// CalibrationIsValid fail and the current calibration is sent instead.
            /// </summary>
            public SingleVacuumState(double vacuumTargetInches, double vacuumRangeInches, short vacuumFilter)
            {
                VacuumTargetInches = vacuumTargetInches;
                VacuumRangeInches = vacuumRangeInches;
                VacuumFilterSetting = vacuumFilter;
                VacuumReadingInches = 0.0;
                VacuumAdcReading = 0;
                VacuumAdcAverage = 0;
                VacuumAdcTarget = 0;
                VacuumAdcRange = 0;
                LowWaterCounts = 0;
                HighWaterCounts = 0;
                LowWaterInches = 0.0;
                HighWaterInches = 0.0;
            }

        }

        //status output struct
        public class VacuumStatus
        {
            /// <summary>
            /// Vac0 is converted with interpolateM0/B0 and Vac1 with interpolateM1/B1.
            /// </summary>
            public SingleVacuumState Vac0;
            public SingleVacuumState Vac1;
        }

        /// <summary>
        /// Wire layout of one channel's settings: seven 2-byte fields with no padding under Pack =
        /// 1, 14 bytes in all, in declaration order. The inch fields hold thousandths of an inch.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct VacuumSetting
        {
            public short VacuumAdcTarget;
            public short VacuumAdcRange;
            public short VacuumFilterSetting;
            public UInt16 HighWaterInches;
            public UInt16 HighWaterCounts;
            public UInt16 LowWaterInches;
            public UInt16 LowWaterCounts;
        }



        /// <summary>
        /// Request sent by SetVacuums; the two settings follow the base message fields in
        /// declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class VacuumSetMessage : XpressMessage
        {
            public VacuumSetMessage()
                : base(
                  (byte)MessageType.VacuumSet,
                  USB_MSG_SIZE)
            {
            }

            public VacuumSetting Vac0;
            public VacuumSetting Vac1;
        }

        // Acquire vacuum status (target counts, etc... ) from vacuum board.
        // Additional information can be found in the StatusMessage.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class VacuumStatusRequestMessage : XpressMessage
        {
            public VacuumStatusRequestMessage()
                : base(
                  (byte)MessageType.VacuumGet,
                  USB_MSG_SIZE)
            {
            }
        }

        /// <summary>
        /// Reply to the vacuum status request, with the same two-setting layout as the set message,
        /// so one VacuumSetting type serves both directions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class VacuumStatusMessage : XpressMessage
        {
            public VacuumStatusMessage()
                : base(
                  (byte)MessageType.VacuumSet,
                  USB_MSG_SIZE)
            {
            }

            public VacuumSetting Vac0;
            public VacuumSetting Vac1;

        }


        //pump

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class PumpSetMesssage : XpressMessage
        {
            public PumpSetMesssage()
                : base(
                  (byte)MessageType.PumpSet,
                  USB_MSG_SIZE)
            {
                //set the data to defaults
                PumpOpCode = new byte[NUM_INK_CHANNELS];
                for( int i=0; i<PumpOpCode.Length; i++)
                {
                    PumpOpCode[i] = (byte)OpCode.NoOp;
                }
            }
            /// <summary>
            /// ByValArray with SizeConst marshals the array inline as exactly 12 bytes; the
            /// constructor allocates that same length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_INK_CHANNELS)]
            public byte[] PumpOpCode;
        }

        /// <summary>
        /// Purge command message, with one opcode byte per purge group, pre-filled with NoOp.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class PurgeSetMesssage : XpressMessage
        {
            public PurgeSetMesssage()
                : base(
                  (byte)MessageType.PurgeSet,
                  USB_MSG_SIZE)
            {
                PurgeOpCode = new byte[NUM_PURGE_GROUPS];
                for (int i = 0; i < PurgeOpCode.Length; i++)
                {
                    PurgeOpCode[i] = (byte)OpCode.NoOp;
                }
            }
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_PURGE_GROUPS)]
            public byte[] PurgeOpCode;
        }

        /// <summary>
        /// Valve command message, with one opcode byte per valve, pre-filled with NoOp.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class ValveSetMesssage : XpressMessage
        {
            public ValveSetMesssage()
                : base(
                  (byte)MessageType.ValveSet,
                  USB_MSG_SIZE)
            {
                ValveOpCode = new byte[NUM_INK_VALVES];
                for (int i = 0; i < ValveOpCode.Length; i++)
                {
                    //default to no op
                    ValveOpCode[i] = (byte)OpCode.NoOp;
                }
            }
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_INK_VALVES)]
            public byte[] ValveOpCode;
        }


        /// <summary>
        /// Status request with no payload beyond the base message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class StatusRequestMessage : XpressMessage
        {
            public StatusRequestMessage()
                : base(
                  (byte)MessageType.StatusGet,
                  USB_MSG_SIZE)
            {
            }
        }


        /// <summary>
        /// Reply to every set command and to the status request. Its fields total 42 bytes with no
        /// padding: six Int16 readings, 12 + 4 + 4 status bytes, one shutdown byte, five switch
        /// bytes and two Int16 readings. The constructor sizes each array to its SizeConst.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class StatusMessage : XpressMessage
        {
            public StatusMessage()
                : base(
                  (byte)MessageType.StatusGet,
                  USB_MSG_SIZE)
            {
                PumpStatus = new byte[NUM_INK_CHANNELS];
                ValveStatus = new byte[NUM_INK_VALVES];
                PurgeStatus = new byte[NUM_PURGE_GROUPS];
                SwitchStatus = new byte[NUM_SWITCHES];
            }

            public Int16 Vacuum0AdcReading;
            public Int16 Vacuum0AdcAverage;
            public Int16 Vacuum0AdcTarget;
            public Int16 Vacuum1AdcReading;
            public Int16 Vacuum1AdcAverage;
            public Int16 Vacuum1AdcTarget;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_INK_CHANNELS)]
            public Byte[] PumpStatus;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_INK_VALVES)]
            public Byte[] ValveStatus;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_PURGE_GROUPS)]
            public Byte[] PurgeStatus;

            /// <summary>
            /// A single byte between the purge and switch arrays, so moving it would shift every
            /// later offset.
            /// </summary>
            public Byte ShutdownActive;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_SWITCHES)]
            public Byte[] SwitchStatus;

            /// <summary>
            /// Raw readings that this class passes through without conversion.
            /// </summary>
            public Int16 v24AdcReading;
            public Int16 v5AdcReading;
        }

        /// <summary>
        /// Codes written into the pump, valve and purge byte slots. The run methods also write
        /// values from 0 to 253 into pump and purge slots as tenths of a second, which is why On
        /// and NoOp take the top two byte values.
        /// </summary>
        protected enum OpCode : int
        {
            Off = 0,
            On = 254,		// Turn pump/valve/purge on (not pulsing).
            NoOp = 255    // Take no action (used to fill unused array slots).
        }

        /// <summary>
        /// Type codes, cast to byte and given to each message's base constructor.
        /// </summary>
        protected enum MessageType : int
        {
            UsbCommTest = 1,
            VacuumSet = 2,	    // Set/Get vacuum parameters (setpoint, range, filter).
            PumpSet = 3,
            ValveSet = 4,
            PurgeSet = 5,
            StatusGet = 6,	    // Used to acquire current vacuum and board status.
            VacuumGet = 7,
        }
    }
}
