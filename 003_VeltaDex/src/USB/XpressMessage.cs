using System;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// Reports progress of a firmware download, in percent (0 to 100).
    /// </summary>
    public delegate void DownloadProgressDelegate(int percent);

    /// <summary>
    /// Thrown when a USBXpress device cannot be reached or does not answer.
    /// </summary>
    public class USBExpressDeviceException : Exception
    {
        public USBExpressDeviceException(string message)
            : base(message)
        {
        }

        public USBExpressDeviceException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Base of every message sent to and from a USBXpress board. The frame is the marshalled
    /// class: byte 0 the opcode (MsgID), byte 1 the frame size, and the derived class's Pack = 1
    /// fields from byte 2 on. Each message travels as one frame of Size bytes (64 on every board),
    /// zero padded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class XpressMessage
    {
        /// <summary>
        /// Size of one frame on the wire; Receive reads this many bytes.
        /// </summary>
        public const int FrameSize = 64;

        private byte msgID;
        private byte msgSize;

        public XpressMessage(byte opCode, byte size)
        {
            msgID = opCode;
            msgSize = size;
        }

        /// <summary>
        /// The opcode in byte 0 of the frame.
        /// </summary>
        public byte MsgID
        {
            get { return msgID; }
            set { msgID = value; }
        }

        /// <summary>
        /// Frame size in bytes; a message shorter than its frame is padded with zeros.
        /// </summary>
        public byte Size
        {
            get { return msgSize; }
        }

        /// <summary>
        /// Marshals the message into a frame of msg.Size bytes (at least the marshalled size).
        /// </summary>
        public static byte[] ToByteArray(XpressMessage msg)
        {
            int structSize = Marshal.SizeOf(msg.GetType());
            byte[] buffer = new byte[Math.Max(structSize, (int)msg.msgSize)];
            IntPtr ptr = Marshal.AllocHGlobal(structSize);
            try
            {
                Marshal.StructureToPtr(msg, ptr, false);
                Marshal.Copy(ptr, buffer, 0, structSize);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return buffer;
        }

        /// <summary>
        /// Fills msg from a received frame. The reply's opcode is taken as it came; it is not
        /// checked against the request's, since some replies carry another message's opcode.
        /// A frame shorter than the message leaves the missing tail zero.
        /// </summary>
        public static void FromByteArray(byte[] buffer, ref XpressMessage msg)
        {
            int structSize = Marshal.SizeOf(msg.GetType());
            IntPtr ptr = Marshal.AllocHGlobal(structSize);
            try
            {
                byte[] frame = new byte[structSize];
                Array.Copy(buffer, frame, Math.Min(buffer.Length, structSize));
                Marshal.Copy(frame, 0, ptr, structSize);
                Marshal.PtrToStructure(ptr, msg);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
