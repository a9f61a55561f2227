using System;
using System.Runtime.InteropServices;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Header of the T1000 ink/vacuum bootloader-firmware messages: the message type and a length
    /// stamped by each message. Subclass fields follow it in declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MessageHeader
    {
        public Int32 MsgID;
        public Int32 MsgLength;
    }
}
