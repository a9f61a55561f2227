using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The motion-IO board's reply to every request: one byte per input and output, 1 for on and
    /// 0 for off, in this wire order after the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IrisMotionIOStatusBlockBL : XpressMessage
    {
        /// <summary>
        /// The opcode of the status request, which every reply carries.
        /// </summary>
        internal const byte StatusOpCode = 0x02;
        private const byte USB_MSG_SIZE = 64;

        public byte MainBreakerPowerOn;
        public byte MainPowerOn;
        public byte EStopEnabled;
        public byte TableVacuum0;
        public byte TableVacuum1;
        public byte VacuumFootswitchEnabled;
        public byte LeftHeaterPower;
        public byte RightHeaterPower;

        public IrisMotionIOStatusBlockBL()
            : base(StatusOpCode, USB_MSG_SIZE)
        { }
    }
}
