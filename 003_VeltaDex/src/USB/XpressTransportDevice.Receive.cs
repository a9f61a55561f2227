/*
 * Reads one reply frame of XpressMessage.FrameSize bytes into a pinned buffer through the native
 * device read, holding the shared class-wide lock for the whole read.
 */
using System;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    public abstract partial class XpressTransportDevice
    {
        /// <summary>
        /// Reads one reply frame. Returns null when the read fails or nothing came within the
        /// device's timeout.
        /// </summary>
        protected byte[] Receive()
        {
            lock (XpressTransportDevice.expressSyncLock)
            {
                byte[] receiveBuf = new byte[XpressMessage.FrameSize];
                UInt32 readChars = 0;
                Int32 mmResult;
                // Pinning stops the buffer from moving while the driver writes to its address, and
                // the finally block frees the handle even if Read throws.
                GCHandle pinnedReceiveHandle = GCHandle.Alloc(receiveBuf, GCHandleType.Pinned);
                try
                {
                    mmResult = expressDevice.Read(pinnedReceiveHandle.AddrOfPinnedObject(), (uint)receiveBuf.Length, ref readChars);
                }
                finally
                {
                    pinnedReceiveHandle.Free();
                }
                // A nonzero status or zero bytes read both give null. A short frame is returned
                // with its unread tail left zero.
                if ((0 != mmResult) || (0 == readChars))
                {
                    return (null);
                }
                return (receiveBuf);
            }
        }
    }
}
