/*
 * Holds one device's handle, serial ID, mode flag, timeout and cached version and identity fields,
 * and exposes them through simple getters. The constructor is private, so instances are created
 * only inside the class, and a static dictionary keyed by string is available to track them. The
 * handle starts at -1, which IsValid reads as no device, and only that check runs under the
 * instance lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace VeltaDex.USB
{
    public unsafe partial class MUSBExpressDevice : IDisposable
    {
        /// <summary>
        /// Shared by all instances and keyed by string.
        /// </summary>
        static private Dictionary<string, MUSBExpressDevice> deviceLookup = new Dictionary<string,MUSBExpressDevice>();

        /// <summary>
        /// Guards the read of deviceHandle in IsValid.
        /// </summary>
        private object selfLock;
        private string deviceID;
        private void* deviceHandle;
        private bool appMode;
        private int timeout;

        /// <summary>
        /// Each version pair is formatted as "high.low", so a high byte of 2 and a low byte of 5
        /// give "2.5".
        /// </summary>
        private byte di_BL_FW_ver_high, di_BL_FW_ver_low;
        private byte di_USBX_FWLib_ver_high;
        private byte di_USBX_FWLib_ver_low;
        private byte di_App_FW_ver_high, di_App_FW_ver_low;
        private string di_randomID;
        private UInt32 di_signature;
        private byte di_devCode;

        /// <summary>
        /// Gets device serial number
        /// </summary>
        public string GetDeviceID()
        {
            return deviceID;
        }

        /// <summary>
        /// Gets bootloader firmware version number.
        /// </summary>
        public string GetBootloaderFWVersion()
        {
            return string.Format("{0}.{1}", di_BL_FW_ver_high, di_BL_FW_ver_low);
        }

        /// <summary>
        /// Gets application firmware version number.
        /// </summary>
        public string GetAppFWVersion()
        {
            return string.Format("{0}.{1}", di_App_FW_ver_high, di_App_FW_ver_low);
        }

        /// <summary>
        /// Gets firmware library version number.
        /// </summary>
        public string GetLibFWVersion()
        {
            return string.Format("{0}.{1}", di_USBX_FWLib_ver_high, di_USBX_FWLib_ver_low);
        }

        /// <summary>
        /// Gets Random ID
        /// </summary>
        public string GetRandomID()
        {
            return di_randomID;
        }

        /// <summary>
        /// Gets whether firmware version is application or bootloader.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsAppRunning()
        {
            // The constructor starts this as false.
            return appMode;
        }

        /// <summary>
        /// Gets and sets transmission timeout in ms.
        /// </summary>
        public int Timeout
        {
            get
            {
                // Not locked; the value is only stored here, and the constructor sets it to 1000.
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Gets device availability.
        /// </summary>
        public bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // ObjectLock takes selfLock when it is constructed and releases it in the finally
                // block, so the handle comparison runs while the lock is held.
                ObjectLock smartLock = null;
                try
                {
                    smartLock = new ObjectLock(selfLock);
                    // -1 is the marker the constructor sets for no open device.
                    return (IntPtr)deviceHandle != new IntPtr(-1);
                }
                finally
                {
                    smartLock.Dispose();
                }
            }
        }

        private MUSBExpressDevice()
        {
            // The -1 handle marks the device as not yet opened until a real handle is stored.
            deviceHandle = (void*)new IntPtr(-1);
            deviceID = null;
            selfLock = new object();
            appMode = false;
            timeout = 1000;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
