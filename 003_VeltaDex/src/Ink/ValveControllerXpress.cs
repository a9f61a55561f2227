using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Ink valve board on USBXpress. One message sets one valve, and the board echoes it back.
    /// </summary>
    public class ValveControllerXpress : XpressTransportDevice
    {
        protected const byte USB_MSG_SIZE = 64;
        protected readonly object valveSyncLock = new object();

        protected enum OpCode : int
        {
            NoMessage = 0,
            UsbCommTest = 0x01,
            SetValve = 0x02,
        }

        /// <summary>
        /// Payload: the valve number, then 1 for open or 0 for closed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetValveMessage : XpressMessage
        {
            public byte Valve;
            public byte Open;

            public SetValveMessage()
                : base((byte)OpCode.SetValve, USB_MSG_SIZE)
            { }
        }

        public ValveControllerXpress()
        {
        }

        /// <summary>
        /// A missing reply throws USBExpressDeviceException.
        /// </summary>
        public void SetValve(int valve, bool open)
        {
            SetValveMessage msg = new SetValveMessage();
            msg.Valve = (byte)valve;
            msg.Open = (byte)(open ? 1 : 0);
            lock (valveSyncLock)
            {
                msg = (SetValveMessage)SendReceiveMessage(msg, typeof(SetValveMessage));
            }
            if (msg == null)
            {
                throw new USBExpressDeviceException(String.Format("Error when setting valve {0} on device {1}.", valve, deviceID));
            }
        }
    }
}
