using System;
using System.Runtime.InteropServices;
using System.Threading;
using VeltaDex.USB;

namespace VeltaDex.Ink
{
    /// <summary>
    /// The ink/vacuum controller with firmware 2.0: one vacuum channel and ten pumps. Every
    /// command is one InkCommandMsg carrying all ten pump opcodes and the vacuum settings, and the
    /// board answers each with an InkStatusMsg.
    /// </summary>
    public class InkVacXpress20 : InkVacXpress
    {
        public const int NumInkChannels = 10;
        protected const byte USB_MSG_SIZE = 64;

        /// <summary>
        /// Pump run by Purge.
        /// </summary>
        private const int purgePump = 9;

        protected enum MessageType : int
        {
            UsbCommTest = 1,
            InkControl = 2,
            InkStatus = 3,
            InkStatusRequest = 4,
        }

        /// <summary>
        /// Pump opcodes: 0 off, 1 to 253 a pulse in tenths of a second, 254 on, 255 no change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class InkCommandMsg : XpressMessage
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NumInkChannels)]
            public byte[] PumpOpCode;
            public short VacuumAdcTarget;
            public short VacuumAdcRange;
            public short VacuumFilterSetting;

            public InkCommandMsg()
                : base((byte)MessageType.InkControl, USB_MSG_SIZE)
            {
                PumpOpCode = new byte[NumInkChannels];
                for (int i = 0; i < PumpOpCode.Length; i++)
                {
                    PumpOpCode[i] = 255;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class InkStatusMsg : XpressMessage
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NumInkChannels)]
            public byte[] PumpStatus;
            public short VacuumSensorAdcReading;
            public short VacuumSensorAdcAverage;
            public byte ShutdownActive;

            public InkStatusMsg()
                : base((byte)MessageType.InkStatus, USB_MSG_SIZE)
            {
                PumpStatus = new byte[NumInkChannels];
            }
        }

        /// <summary>
        /// Vacuum settings in counts, resent with every command.
        /// </summary>
        protected short vacuumAdcTarget;
        protected short vacuumAdcRange;
        protected short vacuumFilterSetting;

        /// <summary>
        /// The line through the two calibration points: 190 counts at 17.875 inches of water and
        /// 730 counts at 5 inches. More counts means less vacuum.
        /// </summary>
        protected double interpolateM;
        protected double interpolateB;

        /// <summary>
        /// The command the next send carries. Pump slots go back to no change after each send.
        /// </summary>
        protected InkCommandMsg commandMsg = new InkCommandMsg();

        public event EventHandler PurgeDoneEvent;

        public InkVacXpress20()
        {
            interpolateM = (5.0 - 17.875) / (730.0 - 190.0);
            interpolateB = 5.0 - interpolateM * 730.0;
            vacuumAdcRange = 8;
            vacuumFilterSetting = 40;
            vacuumAdcTarget = InchesOfWaterToCounts(2.5);
        }

        protected void FirePurgeDoneEvent()
        {
            if (PurgeDoneEvent != null)
            {
                PurgeDoneEvent(this, EventArgs.Empty);
            }
        }

        protected void ClearPumps()
        {
            lock (inkVacSyncLock)
            {
                for (int i = 0; i < commandMsg.PumpOpCode.Length; i++)
                {
                    commandMsg.PumpOpCode[i] = 255;
                }
            }
        }

        /// <summary>
        /// Sends the command with the current vacuum settings. A missing reply throws
        /// USBExpressDeviceException.
        /// </summary>
        private InkStatusMsg Send(MessageType type)
        {
            lock (inkVacSyncLock)
            {
                commandMsg.MsgID = (byte)type;
                commandMsg.VacuumAdcTarget = vacuumAdcTarget;
                commandMsg.VacuumAdcRange = vacuumAdcRange;
                commandMsg.VacuumFilterSetting = vacuumFilterSetting;
                InkStatusMsg status = (InkStatusMsg)SendReceiveMessage(commandMsg, typeof(InkStatusMsg));
                ClearPumps();
                if (status == null)
                {
                    throw new USBExpressDeviceException(String.Format("Failed to get a valid response from device {0}!", deviceID));
                }
                return status;
            }
        }

        /// <summary>
        /// The time goes out in tenths of a second, capped at 25.3 seconds.
        /// </summary>
        public override void RunPump(int pump, int milliseconds)
        {
            lock (inkVacSyncLock)
            {
                ClearPumps();
                commandMsg.PumpOpCode[pump] = (byte)Math.Max(0, Math.Min(milliseconds / 100, 253));
                Send(MessageType.InkControl);
            }
        }

        /// <summary>
        /// Runs the purge pump on a pool thread with the vacuum target at zero, then restores the
        /// target and raises PurgeDoneEvent.
        /// </summary>
        public override void Purge(double seconds)
        {
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                int milliseconds = (int)(seconds * 1000.0);
                lock (inkVacSyncLock)
                {
                    short target = vacuumAdcTarget;
                    try
                    {
                        UpdateVacuumSettings(0, vacuumAdcRange, vacuumFilterSetting);
                        RunPump(purgePump, milliseconds);
                        Thread.Sleep(milliseconds);
                    }
                    finally
                    {
                        UpdateVacuumSettings(target, vacuumAdcRange, vacuumFilterSetting);
                    }
                    FirePurgeDoneEvent();
                }
            });
        }

        protected void UpdateVacuumSettings(short target, short range, short filter)
        {
            lock (inkVacSyncLock)
            {
                vacuumAdcTarget = target;
                vacuumAdcRange = range;
                vacuumFilterSetting = filter;
                Send(MessageType.InkControl);
            }
        }

        public override void UpdateVacuumSettings(double inchesOfWater, short vacuumRange, short vacuumFilter)
        {
            UpdateVacuumSettings(InchesOfWaterToCounts(inchesOfWater), vacuumRange, vacuumFilter);
        }

        public override void UpdateVacuumSettings(double inchesOfWater)
        {
            UpdateVacuumSettings(InchesOfWaterToCounts(inchesOfWater), vacuumAdcRange, vacuumFilterSetting);
        }

        /// <summary>
        /// -1 when the board does not answer.
        /// </summary>
        public override double VacuumInInchesOfWater
        {
            get
            {
                try
                {
                    return CountsToInchesOfWater(Send(MessageType.InkStatusRequest).VacuumSensorAdcAverage);
                }
                catch (USBExpressDeviceException)
                {
                    return -1.0;
                }
            }
        }

        protected double CountsToInchesOfWater(short counts)
        {
            return interpolateM * counts + interpolateB;
        }

        protected short InchesOfWaterToCounts(double inches)
        {
            return Convert.ToInt16((inches - interpolateB) / interpolateM);
        }
    }
}
