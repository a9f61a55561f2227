using System;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// The project's native device object. It derives from CyAPI's CCyUSBDevice and adds no
    /// fields the managed side reads, so a CUSBCore* and a CCyUSBDevice* are cast to each other.
    /// A C# struct cannot derive, so it repeats the leading fields of CCyUSBDevice, in the same
    /// order; the rest of the object (up to the 2460 bytes MUSBCore allocates) is CyAPI's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CUSBCore
    {
        public int DeviceHandle;
        public ushort VendorID;
        public ushort ProductID;
        public byte HighSpeed;
        public byte MaxPacketSize;
        public fixed char SerialNumber[64];
        public fixed char DevPath[256];
    }
}
