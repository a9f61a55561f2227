// Stand-in for the firmware of one board behind the Silicon Labs USBXpress driver: it takes each
// 64-byte frame written with SI_Write and gives the frame that SI_Read then returns. A frame is
// byte 0 opcode, byte 1 size, payload from byte 2 (the layout of VeltaDex.USB.XpressMessage).
// The base class answers the device protocol that every board shares (opcodes 0xF0-0xF6 of
// RENVAREL.VeltaDex.MessageProtocol.XpressDeviceOpCode: device information, bootloader jump,
// reset, random id, serial string, firmware pages); each board answers its own opcodes in Answer.
using System;
using System.Text;

namespace VeltaDex.Hosts
{
    public abstract class XpressBoard
    {
        public const int FrameSize = 64;
        public const int PageSize = 512;
        public const int PageCount = 256;

        protected XpressBoard(string serialNumber, string description)
        {
            SerialNumber = serialNumber;
            Description = description;
            // The serial is "<prefix><4-character random id>"; the bootloader adds '~'.
            RandomId = serialNumber.Length > 4 ? serialNumber.Substring(serialNumber.Length - 4) : serialNumber;
            for (int i = 0; i < Flash.Length; i++)
                Flash[i] = 0xFF;
        }

        /// <summary>The device's serial string (SI_GetProductString option 0); the code finds a board by its prefix.</summary>
        public string SerialNumber { get; set; }

        /// <summary>The device's description string (SI_GetProductString option 1).</summary>
        public string Description { get; set; }

        /// <summary>False: the board is gone from the bus (it neither enumerates nor answers).</summary>
        public volatile bool Plugged = true;

        /// <summary>True: the board takes frames but never answers.</summary>
        public volatile bool Mute;

        /// <summary>True while the application runs; false in the bootloader.</summary>
        public bool AppRunning = true;

        /// <summary>The 4-character id at the end of the serial.</summary>
        public string RandomId;

        public byte BootloaderVersionHigh = 1, BootloaderVersionLow = 2;
        public byte LibraryVersionHigh = 3, LibraryVersionLow = 1;
        public byte AppVersionHigh = 2, AppVersionLow = 5;
        public uint Signature = 0x5A17C0DE;
        public byte DeviceCode = 0x32;

        /// <summary>Program memory as the bootloader writes it (256 pages of 512 bytes).</summary>
        public readonly byte[] Flash = new byte[PageSize * PageCount];

        /// <summary>Answers one frame from the board's state; null when it gives no reply.</summary>
        public abstract byte[] Answer(byte[] frame);

        /// <summary>
        /// One frame in, the reply frame out (null: no reply). Called by the SI_* stand-in.
        /// </summary>
        public byte[] Exchange(byte[] frame)
        {
            lock (this)
            {
                byte[] reply = frame[0] >= 0xF0 ? AnswerDevice(frame) : (AppRunning ? Answer(frame) : null);
                return Mute ? null : reply;
            }
        }

        /// <summary>A zeroed reply frame carrying the given opcode.</summary>
        protected static byte[] Reply(byte opcode)
        {
            byte[] reply = new byte[FrameSize];
            reply[0] = opcode;
            reply[1] = FrameSize;
            return reply;
        }

        protected static short GetInt16(byte[] frame, int offset)
        {
            return (short)(frame[offset] | (frame[offset + 1] << 8));
        }

        protected static void PutInt16(byte[] frame, int offset, int value)
        {
            frame[offset] = (byte)value;
            frame[offset + 1] = (byte)(value >> 8);
        }

        private string Prefix
        {
            get
            {
                string serial = SerialNumber.TrimEnd('~');
                return serial.Length > 4 ? serial.Substring(0, serial.Length - 4) : "";
            }
        }

        private void Rename()
        {
            SerialNumber = Prefix + RandomId + (AppRunning ? "" : "~");
        }

        private byte[] AnswerDevice(byte[] frame)
        {
            byte[] reply = Reply(frame[0]);
            switch (frame[0])
            {
                case 0xF0:
                    reply[2] = BootloaderVersionHigh;
                    reply[3] = BootloaderVersionLow;
                    reply[4] = LibraryVersionHigh;
                    reply[5] = LibraryVersionLow;
                    reply[6] = AppVersionHigh;
                    reply[7] = AppVersionLow;
                    Encoding.ASCII.GetBytes(RandomId.PadRight(4).Substring(0, 4), 0, 4, reply, 8);
                    BitConverter.GetBytes(Signature).CopyTo(reply, 12);
                    reply[16] = DeviceCode;
                    reply[17] = (byte)(AppRunning ? 1 : 0);
                    return reply;
                case 0xF1:
                    AppRunning = false;
                    Rename();
                    return null;
                case 0xF2:
                    AppRunning = true;
                    Rename();
                    return null;
                case 0xF3:
                    RandomId = Encoding.ASCII.GetString(frame, 2, 4);
                    Rename();
                    Encoding.ASCII.GetBytes(RandomId, 0, 4, reply, 2);
                    return reply;
                case 0xF4:
                    {
                        int end = Array.IndexOf(frame, (byte)0, 2);
                        if (end < 0)
                            end = frame.Length;
                        SerialNumber = Encoding.ASCII.GetString(frame, 2, end - 2);
                        Array.Copy(frame, 2, reply, 2, end - 2);
                        return reply;
                    }
                case 0xF5:
                    {
                        if (AppRunning)
                            return null;
                        int page = frame[2];
                        int offset = frame[3] | (frame[4] << 8);
                        int count = frame[5];
                        if (offset + count > PageSize || count > FrameSize - 6)
                            return null;
                        Array.Copy(frame, 6, Flash, page * PageSize + offset, count);
                        Array.Copy(frame, 2, reply, 2, 4);
                        return reply;
                    }
                case 0xF6:
                    {
                        if (AppRunning)
                            return null;
                        int page = frame[2];
                        uint sum = 0;
                        for (int i = 0; i < PageSize; i++)
                        {
                            sum ^= Flash[page * PageSize + i];
                            for (int bit = 0; bit < 8; bit++)
                                sum = (sum & 1) != 0 ? (sum ^ 0x10810) >> 1 : sum >> 1;
                        }
                        reply[2] = (byte)page;
                        BitConverter.GetBytes(sum).CopyTo(reply, 3);
                        return reply;
                    }
            }
            return null;
        }
    }
}
