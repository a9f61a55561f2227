using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace RENVAREL.VeltaDex.MessageProtocol
{
    /// <summary>
    /// Opcodes that every USBXpress board answers, whatever its own message set. Board messages
    /// use opcodes below 0xF0; these sit at the top of the byte range so they never clash.
    /// </summary>
    public enum XpressDeviceOpCode : byte
    {
        /// <summary>
        /// Reply payload: bootloader version high, low; firmware library version high, low;
        /// application version high, low; 4 ASCII bytes random id; UInt32 signature (LSB first);
        /// device code; 1 when the application runs, 0 in the bootloader.
        /// </summary>
        GetDeviceInfo = 0xF0,
        /// <summary>No reply: the board restarts in the bootloader (its serial then ends in '~').</summary>
        JumpToBootloader = 0xF1,
        /// <summary>No reply: the board restarts in the application.</summary>
        Reset = 0xF2,
        /// <summary>Payload 4 ASCII bytes; the reply echoes the id the board now holds.</summary>
        SetRandomID = 0xF3,
        /// <summary>Payload: the serial string, zero terminated; the reply echoes it.</summary>
        SetSerialNumber = 0xF4,
        /// <summary>
        /// Bootloader only. Payload: page (byte), offset in the page (UInt16, LSB first), count
        /// (byte, at most 32), then the data bytes. The reply echoes page, offset and count.
        /// </summary>
        WritePage = 0xF5,
        /// <summary>
        /// Bootloader only. Payload: page (byte). Reply: page, then the UInt32 page checksum
        /// (LSB first) over the 512 bytes the board holds.
        /// </summary>
        PageChecksum = 0xF6,
    }

    /// <summary>
    /// Writes the serial string (the name the driver lists the board under) into the board's
    /// non-volatile memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class XpressDeviceSetupMessage : XpressMessage
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = XpressMessage.FrameSize - 2)]
        public string SerialNumberString;

        public XpressDeviceSetupMessage()
            : base((byte)XpressDeviceOpCode.SetSerialNumber, (byte)XpressMessage.FrameSize)
        {
        }
    }
}
