/*
 * Wraps a native USB device object reached through the unman pointer, and exposes opening,
 * selection by vendor and product ID, control transfers, endpoint settings and identity strings
 * stored in EEPROM. Calls that open, select or close a device (Open, Init and Close) take the
 * static coreWideSyncLock, which is shared by every instance. Endpoint, reset and device-count
 * calls take this instance's objSyncLock instead. GetVendorID and GetProductID report 0 until the
 * native handle is no longer -1. The Init overload that takes a name walks the device indexes,
 * initialising each one and reading its EEPROM ID until one matches.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    public unsafe partial class MUSBCore : IDisposable
    {
        /// <summary>
        /// Per-instance lock for endpoint, reset and count calls; the static coreWideSyncLock
        /// covers the calls that open, select or close a device.
        /// </summary>
        protected readonly object objSyncLock;
        /// <summary>
        /// Native device object built by the constructor; it stays null if the native allocation
        /// returns null.
        /// </summary>
        private CUSBCore* unman;

        /// <summary>
        /// _It is same as unmanaged code: "new CCyUSBDevice()".
        /// </summary>
        public MUSBCore()
        {
            // Allocates raw native storage for the object, which is then constructed in place
            // below.
            CUSBCore* dev = (CUSBCore*)NativeMethods.@new(2460u);
            bool created = false;
            CUSBCore* result;

            // created is set to true in both branches, so the finally block frees the allocation
            // only when CCyUSBDevice_Construct throws. A null allocation simply leaves unman null.
            try
            {
                if (dev == null)
                {
                    result = null;
                    created = true;
                }
                else
                {
                    NativeMethods.CCyUSBDevice_Construct((CCyUSBDevice*)dev, 0, NativeMethods.DefaultGuid, 1);
                    result = dev;
                    created = true;
                }
            }
            finally
            {
                if (!created)
                {
                    NativeMethods.delete((void*)dev);
                }
            }
            unman = result;
            objSyncLock = new object();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Open(int index)
        {
            // Open, Init and Close serialise on the static lock, so no two instances open,
            // initialise or close a device at the same time.
            Monitor.Enter(coreWideSyncLock);
            // index is cast to byte, so values above 255 wrap around; for example, 256 opens index
            // 0.
            bool result = NativeMethods.CCyUSBDevice_Open((CCyUSBDevice*)unman, (byte)index);
            Monitor.Exit(coreWideSyncLock);
            return result;
        }

        public uint GetVendorID()
        {
            CUSBCore* und = unman;
            int cond;

            // A handle of -1 means no device is open, so 0 is reported instead of whatever the
            // native struct holds.
            if (und->DeviceHandle == -1)
            {
                cond = 0;
            }
            else
            {
                cond = 1;
            }
            if ((byte)cond != 0)
            {
                return und->VendorID;
            }
            return 0;
        }

        public uint GetProductID()
        {
            CUSBCore* und = unman;
            int cond;

            // Same open-handle check as GetVendorID.
            if (und->DeviceHandle == -1)
            {
                cond = 0;
            }
            else
            {
                cond = 1;
            }
            if ((byte)cond != 0)
            {
                return und->ProductID;
            }
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Init(uint vendorID, uint productID, int lastDeviceID)
        {
            Monitor.Enter(coreWideSyncLock);
            bool result;

            // After a successful native Init, endpoint lookups are made for addresses 2, 6 and 136
            // and their results are discarded. A failed Init returns false without touching any
            // endpoint.
            if (NativeMethods.CUSBCore_Init(unman, vendorID, productID, lastDeviceID))
            {
                NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, 2);
                NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, 6);
                NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, 136);
                result = true;
            }
            else
            {
                result = false;
            }
            Monitor.Exit(coreWideSyncLock);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Init(uint vendorID, uint productID, string deviceName)
        {
            int deviceIndex;
            string eepromID;
            bool result = false;
            // The count is read first, under objSyncLock, and it bounds the scan below.
            int deviceCount = GetDeviceCount();
            Monitor.Enter(coreWideSyncLock);

            // The scan starts at -1, the index the two-argument Init uses, and then tries 0 to
            // deviceCount-1; with 3 devices it tries -1, 0, 1 and 2. The nested Init calls
            // re-enter coreWideSyncLock, which Monitor allows on the same thread.
            for (deviceIndex = -1; deviceIndex < deviceCount; deviceIndex++)
            {
                if (Init(vendorID, productID, deviceIndex))
                {
                    // All 16 bytes of the EEPROM ID are decoded and compared with deviceName using
                    // the culture-aware, case-sensitive string.Compare. If no index matches, false
                    // is returned.
                    eepromID = GetEepromID();
                    if (eepromID != null && string.Compare(eepromID, deviceName) == 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            Monitor.Exit(coreWideSyncLock);
            return result;
        }
 
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Init(uint vendorID, uint productID)
        {
            // -1 is passed to the native Init as the device index.
            return Init(vendorID, productID, -1);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCode(ref byte status, byte reqCode, ushort value, ushort index)
        {
            // These convenience overloads discard the transferred byte count that the Ex variants
            // report.
            int BytesSucceeded = 0;
            return SendControlCodeEx(ref status, reqCode, value, index, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCode(byte[] buffer, byte reqCode, ushort value, ushort index)
        {
            int BytesSucceeded = 0;
            return SendControlCodeEx(buffer, reqCode, value, index, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCode(ref byte status, byte reqCode, byte value)
        {
            int BytesSucceeded = 0;
            return SendControlCodeEx(ref status, reqCode, value, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCode(byte[] buffer, byte reqCode, byte value)
        {
            int BytesSucceeded = 0;
            return SendControlCodeEx(buffer, reqCode, value, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeWrite(byte[] buffer, byte reqCode, ushort value, ushort index)
        {
            int BytesSucceeded = 0;
            return SendControlCodeWriteEx(buffer, reqCode, value, index, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeWrite(byte[] buffer, byte reqCode, byte value)
        {
            int BytesSucceeded = 0;
            return SendControlCodeWriteEx(buffer, reqCode, value, ref BytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Reset(int endpoint)
        {
            Monitor.Enter(objSyncLock);
            // endpoint is cast to byte for the address lookup, and the endpoint that is found is
            // then reset.
            bool result = NativeMethods.CCyUSBEndPoint_Reset(NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endpoint));
            Monitor.Exit(objSyncLock);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Abort(int endpoint)
        {
            Monitor.Enter(objSyncLock);
            bool result = NativeMethods.CCyUSBEndPoint_Abort(NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endpoint));
            Monitor.Exit(objSyncLock);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Suspend()
        {
            Monitor.Enter(objSyncLock);
            bool result = NativeMethods.CCyUSBDevice_Reset((CCyUSBDevice*)unman);
            Monitor.Exit(objSyncLock);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Resume()
        {
            Monitor.Enter(objSyncLock);
            bool result = NativeMethods.CCyUSBDevice_Reset((CCyUSBDevice*)unman);
            Monitor.Exit(objSyncLock);
            return result;
        }

        public virtual int GetDeviceCount()
        {
            Monitor.Enter(objSyncLock);
            // The native count is a byte, so the result lies in the range 0 to 255.
            byte result = NativeMethods.CCyUSBDevice_DeviceCount((CCyUSBDevice*)unman);
            Monitor.Exit(objSyncLock);
            return result;
        }

        public virtual string GetSerialNumber()
        {
            // Copies the native serial-number characters, up to the first null, into a managed
            // string.
            return new string(unman->SerialNumber);
        }

        public void Close()
        {
            Monitor.Enter(coreWideSyncLock);
            NativeMethods.CCyUSBDevice_Close((CCyUSBDevice*)unman);
            Monitor.Exit(coreWideSyncLock);
        }

        public uint GetEndpointXferSize(int endPoint)
        {
            Monitor.Enter(objSyncLock);
            uint result = NativeMethods.CCyUSBEndPoint_GetXferSize(NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endPoint));
            Monitor.Exit(objSyncLock);
            return result;
        }

        public void SetEndpointXferSize(int endPoint, uint xferSize)
        {
            Monitor.Enter(objSyncLock);
            NativeMethods.CCyUSBEndPoint_SetXferSize(NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endPoint), xferSize);
            Monitor.Exit(objSyncLock);
        }

        public uint GetEndpointTimeOut(int endPoint)
        {
            Monitor.Enter(objSyncLock);
            // The timeout is stored as an int, and the cast to uint is unchecked, so -1 reads back
            // as 4294967295.
            int timeOut = NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endPoint)->TimeOut;
            Monitor.Exit(objSyncLock);
            return (uint)timeOut;
        }

        public void SetEndpointTimeOut(int endPoint, uint timeout)
        {
            Monitor.Enter(objSyncLock);
            // In the same way, values above int.MaxValue become negative when they are stored.
            NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, (byte)endPoint)->TimeOut = (global::System.Int32)timeout;
            Monitor.Exit(objSyncLock);
        }

        public string GetRevision() 
        {
            // Reads four bytes from EEPROM offset 48. The first two are printed as separate
            // numbers and the last two as one big-endian 16-bit value, so the bytes 1, 2, 1, 5
            // give "1.2.261".
            byte[] buffer = new byte[4];
            if (ReadEeprom(buffer,(ushort)4,48))
                return string.Format("{0}.{1}.{2}",buffer[0],buffer[1],buffer[2]*256 + buffer[3]);
            // "N/A" is returned instead of null when the read fails.
            return "N/A";
        }

        public string GetEepromID()
        {
            // The ID takes up 16 bytes at EEPROM offset 32, the same place SetEepromID writes. All
            // 16 bytes are decoded, so trailing zero bytes appear as '\0' characters in the
            // string.
            byte[] buffer = new byte[16];
            if (ReadEeprom(buffer,(ushort)16,32))
                return Encoding.ASCII.GetString(buffer,0,16);
            return "N/A";
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetEepromID(string id)
        {
            // IDs longer than 16 characters are cut to 16, and a null id throws when Length is
            // read. ASCII encoding turns any non-ASCII character into '?'.
            int size = id.Length;
            if (size > 16)
                size = 16;
            byte[] buffer = new byte[size];
            Encoding.ASCII.GetBytes(id,0,size,buffer,0);
            // Only size bytes are passed to WriteEeprom, so a short ID covers only part of the
            // 16-byte field.
            return WriteEeprom(buffer, (ushort)size, 32);
        }

        /// <summary>
        /// This property and the two after it read the native struct directly, without taking
        /// either lock.
        /// </summary>
        public byte MaxPacketSize
        {
            get
            {
                return unman->MaxPacketSize;
            }
        }
 
        public string DevPath
        {
            get
            {
                return new string(unman->DevPath);
            }
        }

        public bool HighSpeed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return unman->HighSpeed != 0;
            }
        }

        public byte PowerState
        {
            get
            {
                // The power state comes from a native query, not from a struct field.
                return NativeMethods.CCyUSBDevice_PowerState((CCyUSBDevice*)unman);
            }
        }

        /// <summary>
        /// Private helpers that pair Enter and Exit on the instance lock and on the static lock.
        /// </summary>
        private void Lock()
        {
            Monitor.Enter(objSyncLock);
        }

        private void Unlock()
        {
            Monitor.Exit(objSyncLock);
        }

        private void LockAll()
        {
            Monitor.Enter(coreWideSyncLock);
        }

        private void UnlockAll()
        {
            Monitor.Exit(coreWideSyncLock);
        }

        /// <summary>
        /// Delegates to Dispose(bool) and then suppresses finalisation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Static lock shared by every MUSBCore instance.
        /// </summary>
        private static readonly object coreWideSyncLock = new object();
    }
}
