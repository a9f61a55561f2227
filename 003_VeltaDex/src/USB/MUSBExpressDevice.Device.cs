using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using RENVAREL.VeltaDex.MessageProtocol;
using VeltaDex.Hosts;

namespace VeltaDex.USB
{
    /// <summary>
    /// Device access through the USBXpress API: opening by serial prefix, frame transfer, the
    /// device protocol every board shares (XpressDeviceOpCode) and the firmware download.
    /// </summary>
    public unsafe partial class MUSBExpressDevice
    {
        private const int FrameSize = XpressMessage.FrameSize;
        private const int PageSize = 512;
        private const int PageCount = 256;
        /// <summary>Data bytes per WritePage frame.</summary>
        private const int PageChunk = 32;

        /// <summary>USBXpress vendor and product id, as the driver's device instance ids carry them.</summary>
        private const string InstanceIdPrefix = @"USB\VID_10C4&PID_EA61\";

        /// <summary>
        /// Gets the device whose serial starts with deviceID (a prefix such as "irismotion_").
        /// One instance is kept per id while it stays open. Returns null when no such device is
        /// on the bus or it cannot be opened.
        /// </summary>
        public static MUSBExpressDevice GetDevice(string deviceID)
        {
            lock (deviceLookup)
            {
                MUSBExpressDevice device;
                if (deviceLookup.TryGetValue(deviceID, out device) && device.IsValid)
                {
                    return device;
                }
                deviceLookup.Remove(deviceID);

                uint count = 0;
                if (NativeMethods.SI_GetNumDevices(&count) != 0)
                {
                    return null;
                }
                for (uint i = 0; i < count; i++)
                {
                    string serial = GetProductString(i, 0);
                    if (serial == null || !serial.StartsWith(deviceID, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    void* handle = null;
                    if (NativeMethods.SI_Open(i, &handle) != 0)
                    {
                        continue;
                    }
                    device = new MUSBExpressDevice();
                    device.deviceHandle = handle;
                    device.deviceID = serial;
                    device.appMode = !serial.EndsWith("~");
                    device.QueryDeviceInfo();
                    deviceLookup[deviceID] = device;
                    return device;
                }
                return null;
            }
        }

        /// <summary>
        /// The serial of every USBXpress device on the bus, in the driver's order.
        /// </summary>
        public static List<string> GetDeviceSerials()
        {
            List<string> serials = new List<string>();
            uint count = 0;
            if (NativeMethods.SI_GetNumDevices(&count) == 0)
            {
                for (uint i = 0; i < count; i++)
                {
                    string serial = GetProductString(i, 0);
                    if (serial != null)
                    {
                        serials.Add(serial);
                    }
                }
            }
            return serials;
        }

        /// <summary>
        /// One of the driver's strings for device number index (0 serial, 1 description); null on
        /// failure.
        /// </summary>
        internal static string GetProductString(uint index, uint options)
        {
            byte* buffer = stackalloc byte[256];
            if (NativeMethods.SI_GetProductString(index, buffer, options) != 0)
            {
                return null;
            }
            return new string((sbyte*)buffer);
        }

        /// <summary>
        /// Writes length bytes. Returns the driver's status: 0 on success.
        /// </summary>
        public int Write(IntPtr buffer, uint length, ref uint written)
        {
            using (new ObjectLock(selfLock))
            {
                uint count = 0;
                int result = NativeMethods.SI_Write(deviceHandle, (void*)buffer, length, &count, null);
                written = count;
                return result;
            }
        }

        /// <summary>
        /// Reads up to length bytes, waiting at most Timeout ms. Returns the driver's status:
        /// 0 on success (read then holds the byte count).
        /// </summary>
        public int Read(IntPtr buffer, uint length, ref uint read)
        {
            using (new ObjectLock(selfLock))
            {
                uint count = 0;
                NativeMethods.SI_SetTimeouts((uint)timeout, (uint)timeout);
                int result = NativeMethods.SI_Read(deviceHandle, (void*)buffer, length, &count, null);
                read = count;
                return result;
            }
        }

        /// <summary>
        /// Sends one device-protocol frame and, when expectReply, returns the reply frame (null if
        /// none came).
        /// </summary>
        private byte[] Exchange(byte[] frame, bool expectReply)
        {
            using (new ObjectLock(selfLock))
            {
                uint count = 0;
                fixed (byte* p = frame)
                {
                    if (Write((IntPtr)p, (uint)frame.Length, ref count) != 0)
                    {
                        return null;
                    }
                }
                if (!expectReply)
                {
                    return null;
                }
                byte[] reply = new byte[FrameSize];
                fixed (byte* p = reply)
                {
                    if (Read((IntPtr)p, (uint)reply.Length, ref count) != 0 || count == 0)
                    {
                        return null;
                    }
                }
                return reply[0] == frame[0] ? reply : null;
            }
        }

        private static byte[] Frame(XpressDeviceOpCode opCode)
        {
            byte[] frame = new byte[FrameSize];
            frame[0] = (byte)opCode;
            frame[1] = FrameSize;
            return frame;
        }

        /// <summary>
        /// Fills the di_* fields from the device. Returns false when the device does not answer;
        /// the fields then keep their values.
        /// </summary>
        private bool QueryDeviceInfo()
        {
            byte[] reply = Exchange(Frame(XpressDeviceOpCode.GetDeviceInfo), true);
            if (reply == null)
            {
                return false;
            }
            di_BL_FW_ver_high = reply[2];
            di_BL_FW_ver_low = reply[3];
            di_USBX_FWLib_ver_high = reply[4];
            di_USBX_FWLib_ver_low = reply[5];
            di_App_FW_ver_high = reply[6];
            di_App_FW_ver_low = reply[7];
            di_randomID = Encoding.ASCII.GetString(reply, 8, 4);
            di_signature = BitConverter.ToUInt32(reply, 12);
            di_devCode = reply[16];
            appMode = reply[17] != 0;
            return true;
        }

        /// <summary>
        /// Reads the device information again and gives the application firmware version.
        /// </summary>
        public string GetRevision()
        {
            QueryDeviceInfo();
            return GetAppFWVersion();
        }

        /// <summary>
        /// Restarts the device in its bootloader. The device leaves the bus and comes back under
        /// its serial with '~' appended, so this instance is closed.
        /// </summary>
        public void JumpToBootloader()
        {
            Exchange(Frame(XpressDeviceOpCode.JumpToBootloader), false);
            Dispose();
        }

        /// <summary>
        /// Restarts the device in its application. This instance is closed, as the device
        /// re-enumerates.
        /// </summary>
        public void Reset()
        {
            Exchange(Frame(XpressDeviceOpCode.Reset), false);
            Dispose();
        }

        /// <summary>
        /// Stores a new random id (the last 4 characters of the serial). Shorter ids are padded
        /// with '0', longer ones cut to 4 characters.
        /// </summary>
        public bool SetRandomID(string id)
        {
            if (id == null || id.Length == 0)
            {
                return false;
            }
            string randomID = id.Length > 4 ? id.Substring(0, 4) : id.PadLeft(4, '0');
            byte[] frame = Frame(XpressDeviceOpCode.SetRandomID);
            Encoding.ASCII.GetBytes(randomID, 0, 4, frame, 2);
            byte[] reply = Exchange(frame, true);
            if (reply == null || Encoding.ASCII.GetString(reply, 2, 4) != randomID)
            {
                return false;
            }
            di_randomID = randomID;
            return true;
        }

        /// <summary>
        /// Writes an Intel hex image into a device that runs its bootloader, page by page, and
        /// checks each page's checksum. targetRandomId, when given, is stored as the device's
        /// random id afterwards. progress gets the percentage of pages done.
        /// </summary>
        public bool UpdateFirmware(string hexFile, DownloadProgressDelegate progress, string targetRandomId)
        {
            if (appMode)
            {
                return false;
            }
            byte[] image = new byte[PageSize * PageCount];
            bool[] used = new bool[PageCount];
            if (!LoadHexFile(hexFile, image, used))
            {
                return false;
            }
            int total = 0;
            foreach (bool u in used)
            {
                if (u)
                {
                    total++;
                }
            }
            int done = 0;
            for (int page = 0; page < PageCount; page++)
            {
                if (!used[page])
                {
                    continue;
                }
                for (int offset = 0; offset < PageSize; offset += PageChunk)
                {
                    byte[] frame = Frame(XpressDeviceOpCode.WritePage);
                    frame[2] = (byte)page;
                    frame[3] = (byte)offset;
                    frame[4] = (byte)(offset >> 8);
                    frame[5] = PageChunk;
                    Array.Copy(image, page * PageSize + offset, frame, 6, PageChunk);
                    byte[] reply = Exchange(frame, true);
                    if (reply == null || reply[2] != frame[2] || reply[3] != frame[3] || reply[4] != frame[4])
                    {
                        return false;
                    }
                }
                byte[] check = Frame(XpressDeviceOpCode.PageChecksum);
                check[2] = (byte)page;
                byte[] sum = Exchange(check, true);
                if (sum == null || sum[2] != page || BitConverter.ToUInt32(sum, 3) != PageChecksum(image, (byte)page))
                {
                    return false;
                }
                done++;
                if (progress != null)
                {
                    progress(done * 100 / total);
                }
            }
            if (targetRandomId != null && targetRandomId.Length > 0)
            {
                return SetRandomID(targetRandomId);
            }
            return true;
        }

        /// <summary>
        /// Reads an Intel hex file (data, end-of-file and extended address records) into image,
        /// marking the pages it touches. False when the file is missing, a record's checksum is
        /// wrong or data falls outside the 128 KB image.
        /// </summary>
        private static bool LoadHexFile(string hexFile, byte[] image, bool[] used)
        {
            if (hexFile == null || !File.Exists(hexFile))
            {
                return false;
            }
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = 0xFF;
            }
            int baseAddress = 0;
            foreach (string text in File.ReadAllLines(hexFile))
            {
                string line = text.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] != ':' || (line.Length - 1) % 2 != 0 || line.Length < 11)
                {
                    return false;
                }
                byte[] record = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int i = 0; i < record.Length; i++)
                {
                    record[i] = HexPairToByte((ushort)(line[1 + 2 * i] | (line[2 + 2 * i] << 8)));
                    sum += record[i];
                }
                int count = record[0];
                if (sum != 0 || record.Length != count + 5)
                {
                    return false;
                }
                int address = (record[1] << 8) | record[2];
                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < count; i++)
                        {
                            int at = baseAddress + address + i;
                            if (at < 0 || at >= image.Length)
                            {
                                return false;
                            }
                            image[at] = record[4 + i];
                            used[at / PageSize] = true;
                        }
                        break;
                    case 0x01:
                        return true;
                    case 0x02:
                        baseAddress = ((record[4] << 8) | record[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = ((record[4] << 8) | record[5]) << 16;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes two ASCII hex digits packed into one 16-bit word: the low byte is the first
        /// character (high nibble), the high byte the second (low nibble), the order two characters
        /// take when read little-endian from a buffer; "3A" reads as 0x4133 and gives 0x3A. Only
        /// '0'-'9' and upper-case 'A'-'F' count; any other character adds 0 to its nibble.
        /// </summary>
        internal static byte HexPairToByte(ushort w)
        {
            return (byte)((HexDigit((byte)(w & 0xFF)) << 4) | HexDigit((byte)(w >> 8)));
        }

        private static int HexDigit(byte c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return 0;
        }

        /// <summary>
        /// Bitwise checksum over one 512-byte page of the image: each byte is XORed in, then per
        /// bit the value shifts right, XORed with 0x10810 first when its low bit was set. Starts at
        /// 0 for every page.
        /// </summary>
        internal static uint PageChecksum(byte[] image, byte page)
        {
            uint sum = 0;
            for (int i = 0; i < PageSize; i++)
            {
                sum ^= image[page * PageSize + i];
                for (int bit = 0; bit < 8; bit++)
                {
                    sum = ((sum & 1) != 0) ? ((sum ^ 0x10810) >> 1) : (sum >> 1);
                }
            }
            return sum;
        }

        /// <summary>
        /// Enables or disables the device with serial sn in the operating system (a property
        /// change through SetupAPI). False when no such device is found or the change fails.
        /// </summary>
        public static bool EnableDevice(string sn, bool enable)
        {
            const uint DIGCF_PRESENT = 0x2;
            const uint DIGCF_ALLCLASSES = 0x4;
            const uint DIF_PROPERTYCHANGE = 0x12;
            const uint DICS_ENABLE = 1;
            const uint DICS_DISABLE = 2;
            const uint DICS_FLAG_GLOBAL = 1;

            void* set;
            fixed (char* enumerator = InstanceIdPrefix + sn)
            {
                set = NativeMethods.SetupDiGetClassDevsW(null, enumerator, null, DIGCF_PRESENT | DIGCF_ALLCLASSES);
            }
            if (set == null || (IntPtr)set == new IntPtr(-1))
            {
                return false;
            }
            bool result = false;
            try
            {
                SP_DEVINFO_DATA data = new SP_DEVINFO_DATA();
                data.cbSize = (uint)sizeof(SP_DEVINFO_DATA);
                if (NativeMethods.SetupDiEnumDeviceInfo(set, 0, &data) == 0)
                {
                    return false;
                }
                SP_PROPCHANGE_PARAMS change = new SP_PROPCHANGE_PARAMS();
                change.ClassInstallHeader.cbSize = (uint)sizeof(SP_CLASSINSTALL_HEADER);
                change.ClassInstallHeader.InstallFunction = DIF_PROPERTYCHANGE;
                change.StateChange = enable ? DICS_ENABLE : DICS_DISABLE;
                change.Scope = DICS_FLAG_GLOBAL;
                change.HwProfile = 0;
                if (NativeMethods.SetupDiSetClassInstallParamsW(set, &data, &change.ClassInstallHeader, (uint)sizeof(SP_PROPCHANGE_PARAMS)) != 0)
                {
                    result = NativeMethods.SetupDiCallClassInstaller(DIF_PROPERTYCHANGE, set, &data) != 0;
                }
            }
            finally
            {
                NativeMethods.SetupDiDestroyDeviceInfoList(set);
            }
            return result;
        }

        /// <summary>
        /// Closes the device handle and drops this instance from the lookup, so the next
        /// GetDevice opens the device again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (deviceLookup)
            {
                using (new ObjectLock(selfLock))
                {
                    if ((IntPtr)deviceHandle != new IntPtr(-1))
                    {
                        NativeMethods.SI_Close(deviceHandle);
                        deviceHandle = (void*)new IntPtr(-1);
                    }
                }
                List<string> keys = new List<string>();
                foreach (KeyValuePair<string, MUSBExpressDevice> pair in deviceLookup)
                {
                    if (pair.Value == this)
                    {
                        keys.Add(pair.Key);
                    }
                }
                foreach (string key in keys)
                {
                    deviceLookup.Remove(key);
                }
            }
        }
    }
}
