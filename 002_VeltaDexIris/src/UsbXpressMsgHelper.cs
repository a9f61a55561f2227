using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// One request and reply of MessageHeader messages on a USBXpress device.
    /// </summary>
    public static class UsbXpressMsgHelper
    {
        /// <summary>
        /// Every message goes out and comes back as one frame of this size.
        /// </summary>
        private const int frameSize = 64;

        /// <summary>
        /// Writes send as one frame, reads one frame and lays it over receive, which the caller
        /// has already made. A missing device, a failed write or a failed read throws
        /// USBExpressDeviceException.
        /// </summary>
        public static void SendReceiveMarshal(MUSBExpressDevice device, MessageHeader send, MessageHeader receive)
        {
            if (device == null)
            {
                throw new USBExpressDeviceException("No USBXpress device to send to.");
            }

            byte[] sendBuffer = new byte[frameSize];
            byte[] receiveBuffer = new byte[frameSize];
            GCHandle sendHandle = GCHandle.Alloc(sendBuffer, GCHandleType.Pinned);
            GCHandle receiveHandle = GCHandle.Alloc(receiveBuffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(send, sendHandle.AddrOfPinnedObject(), false);

                uint written = 0;
                if (device.Write(sendHandle.AddrOfPinnedObject(), (uint)frameSize, ref written) != 0)
                {
                    throw new USBExpressDeviceException(String.Format("Error writing to USB device {0}.", device.GetDeviceID()));
                }

                uint read = 0;
                if (device.Read(receiveHandle.AddrOfPinnedObject(), (uint)frameSize, ref read) != 0 || read == 0)
                {
                    throw new USBExpressDeviceException(String.Format("Error reading from USB device {0}.", device.GetDeviceID()));
                }

                Marshal.PtrToStructure(receiveHandle.AddrOfPinnedObject(), receive);
            }
            finally
            {
                sendHandle.Free();
                receiveHandle.Free();
            }
        }
    }
}
