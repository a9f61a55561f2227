using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The T1000 motion-IO board (bootloader firmware): main breaker, green power switch, e-stop,
    /// table vacuum, the vacuum footswitch and head-heater power. Every request is answered with
    /// the board's status block. The properties throw USBExpressDeviceException when the board does
    /// not answer; the commands return null instead.
    /// </summary>
    public class T1000BootloaderMotionIOXpress : XpressTransportDevice
    {
        protected const byte USB_MSG_SIZE = 64;
        protected readonly object motionIOSyncLock = new object();

        /// <summary>
        /// In the on/off bytes of a command, this value leaves that output as it is.
        /// </summary>
        protected const byte NoChange = 255;

        protected enum OpCode : int
        {
            NoMessage = 0,
            UsbCommTest = 0x01,
            GetStatus = IrisMotionIOStatusBlockBL.StatusOpCode,
            SetHeaterPower = 0x03,
            SetTableVacuum = 0x04,
            SetVacuumFootswitch = 0x05,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class StatusRequestMessage : XpressMessage
        {
            public StatusRequestMessage()
                : base((byte)OpCode.GetStatus, USB_MSG_SIZE)
            { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class HeaterPowerMessage : XpressMessage
        {
            public byte LeftHeaterPower;
            public byte RightHeaterPower;

            public HeaterPowerMessage()
                : base((byte)OpCode.SetHeaterPower, USB_MSG_SIZE)
            { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class TableVacuumMessage : XpressMessage
        {
            public byte TableVacuum0;
            public byte TableVacuum1;

            public TableVacuumMessage()
                : base((byte)OpCode.SetTableVacuum, USB_MSG_SIZE)
            { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class VacuumFootswitchMessage : XpressMessage
        {
            public byte FootswitchEnable;

            public VacuumFootswitchMessage()
                : base((byte)OpCode.SetVacuumFootswitch, USB_MSG_SIZE)
            { }
        }

        public T1000BootloaderMotionIOXpress()
        {
        }

        public bool MainBreakerPowerOn
        {
            get { return GetStatus().MainBreakerPowerOn != 0; }
        }

        public bool MainPowerOn
        {
            get { return GetStatus().MainPowerOn != 0; }
        }

        public bool EStopEnabled
        {
            get { return GetStatus().EStopEnabled != 0; }
        }

        /// <summary>
        /// True while either table vacuum is on.
        /// </summary>
        public bool VacuumIsEnabled
        {
            get
            {
                IrisMotionIOStatusBlockBL status = GetStatus();
                return (status.TableVacuum0 != 0) || (status.TableVacuum1 != 0);
            }
        }

        /// <summary>
        /// Switches the left head heater power; the right one is left as it is.
        /// </summary>
        public IrisMotionIOStatusBlockBL LeftHeaterPowerEnable(bool enable)
        {
            HeaterPowerMessage msg = new HeaterPowerMessage();
            msg.LeftHeaterPower = OnOff(enable);
            msg.RightHeaterPower = NoChange;
            return Exchange(msg);
        }

        public IrisMotionIOStatusBlockBL HeaterPowerEnable(bool left, bool right)
        {
            HeaterPowerMessage msg = new HeaterPowerMessage();
            msg.LeftHeaterPower = OnOff(left);
            msg.RightHeaterPower = OnOff(right);
            return Exchange(msg);
        }

        public IrisMotionIOStatusBlockBL TableVacuumEnable(bool vacuum0, bool vacuum1)
        {
            TableVacuumMessage msg = new TableVacuumMessage();
            msg.TableVacuum0 = OnOff(vacuum0);
            msg.TableVacuum1 = OnOff(vacuum1);
            return Exchange(msg);
        }

        /// <summary>
        /// While enabled, the footswitch switches the table vacuum.
        /// </summary>
        public IrisMotionIOStatusBlockBL VacuumFootswitchEnable(bool enable)
        {
            VacuumFootswitchMessage msg = new VacuumFootswitchMessage();
            msg.FootswitchEnable = OnOff(enable);
            return Exchange(msg);
        }

        private static byte OnOff(bool on)
        {
            return (byte)(on ? 1 : 0);
        }

        /// <summary>
        /// Null when no reply came.
        /// </summary>
        private IrisMotionIOStatusBlockBL Exchange(XpressMessage msg)
        {
            lock (motionIOSyncLock)
            {
                return (IrisMotionIOStatusBlockBL)SendReceiveMessage(msg, typeof(IrisMotionIOStatusBlockBL));
            }
        }

        private IrisMotionIOStatusBlockBL GetStatus()
        {
            IrisMotionIOStatusBlockBL status = Exchange(new StatusRequestMessage());
            if (status == null)
            {
                throw new USBExpressDeviceException(String.Format("Failed to get a response from device {0}!", deviceID));
            }
            return status;
        }
    }
}
