/*
 * Wraps one USB device and keeps its handle, liveness flag, identity strings and firmware version
 * strings behind a single lock object, selfLock. The private constructor starts each instance with
 * handle -1, which HandleIsValid treats as no handle, and with every version string set to "0.0".
 * WriteRead is the transfer path shown here: it writes, then reads, inside the lock and passes the
 * resulting code to CheckState. The public Get methods and properties return the stored fields,
 * each inside an ObjectLock scope on selfLock.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace VeltaDex.USB
{
    public partial class ManagedXpressDevice: IDisposable
    {
        private ManagedXpressDevice()
        {
            // -1 is the value HandleIsValid compares against, so a new instance reports no valid
            // handle until another handle value is stored.
            this.deviceHandle = new IntPtr(-1);
            this.deviceID = null;
            this.selfLock = new object();
            this.alive = false;
            this.writeReadTimeout = 0;
            // One shared placeholder, so the three version getters return "0.0" rather than null.
            const string initVersionString = "0.0";
            this.bootloaderVersionString = initVersionString;
            this.appVersionString = initVersionString;
            this.libVersionString = initVersionString;
        }

        /// <summary>
        /// A return of 0 counts as success here. It returns 1 when the handle is still -1. When the
        /// device is not alive, no transfer happens and it returns 0 with both counts left at 0.
        /// </summary>
        private int WriteRead(IntPtr writeBuf, IntPtr readBuf, uint numBytesToWrite, uint numBytesToRead, out uint numBytesWritten, out uint numBytesRead)
        {
            // The out counts are zeroed first, so every early return reports 0 bytes written and
            // read.
            numBytesWritten = 0;
            numBytesRead = 0;
            // Both transfers run inside one ObjectLock scope on selfLock, the same object the
            // getters and properties use.
            using (new ObjectLock(this.selfLock))
            {
                if (!this.HandleIsValid)
                    return 1;
                int success = 0;
                if (this.IsAlive)
                {
                    success = this.Write(writeBuf, numBytesToWrite, out numBytesWritten);
                    // The read runs only after a write that returned 0. A failed write leaves
                    // numBytesRead at 0, and the write's code becomes the return value.
                    if (success == 0)
                        success = this.Read(readBuf, numBytesToRead, out numBytesRead);
                    // CheckState gets the final code, which comes from the read or from a failed
                    // write. It is skipped on the not-alive path.
                    this.CheckState(success);
                }
                return success;
            }
        }


        #region interface
        public string GetDeviceID()
        {
            using (new ObjectLock(this.selfLock))
            {
                using (new ObjectLock(this.selfLock))
                    return this.deviceID;
            }
        }

        public string GetBootloaderFWVersion()
        {
            using (new ObjectLock(this.selfLock))
            {
                using (new ObjectLock(this.selfLock))
                    return this.bootloaderVersionString;
            }
        }

        public string GetAppFWVersion()
        {
            using (new ObjectLock(this.selfLock))
            {
                using (new ObjectLock(this.selfLock))
                    return this.appVersionString;
            }
        }

        public string GetLibFWVersion()
        {
            using (new ObjectLock(this.selfLock))
            {
                using (new ObjectLock(this.selfLock))
                    return this.libVersionString;
            }
        }

        public string GetRandomID()
        {
            using (new ObjectLock(this.selfLock))
            {
                using (new ObjectLock(this.selfLock))
                    return this.di_randomID;
            }
        }


        public bool IsAlive
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.alive;
                }
            }
        }

        public bool HandleIsValid
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    // The test is only against the -1 value the constructor sets. Any other value,
                    // including zero, counts as valid.
                    return this.deviceHandle != new IntPtr(-1);
                }
            }
        }

        public string DeviceID
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.deviceID;
                }
            }
        }

        public string RandomID
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.di_randomID;
                }
            }
        }

        public string BootloaderFWVersion
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.bootloaderVersionString;
                }
            }
        }

        public string AppFWVersion
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.appVersionString;
                }
            }
        }

        public string LibFWVersion
        {
            get
            {
                using (new ObjectLock(this.selfLock))
                {
                    return this.libVersionString;
                }
            }
        }

        #endregion


        #region Dispose Methods

        /// <summary>
        /// Runs the Dispose(bool) overload with true, then asks the runtime to skip finalizing this
        /// object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        private object selfLock;

        private string deviceID;
        private IntPtr deviceHandle;
        private bool alive;

        private int writeReadTimeout;

        //hardware info
        private byte di_BL_FW_ver_high;
        private byte di_BL_FW_ver_low;

        private byte di_USBX_FWLib_ver_high;
        private byte di_USBX_FWLib_ver_low;

        private byte di_App_FW_ver_high;
        private byte di_App_FW_ver_low;

        private string di_randomID;
        private UInt32 di_signature;
        private byte di_devCode;


        #region DeviceState
        private string bootloaderVersionString;
        private string appVersionString;
        private string libVersionString;

        #endregion

        /// <summary>
        /// Static, so one dictionary is shared by all instances and keyed by string. selfLock
        /// belongs to each instance and so does not cover it.
        /// </summary>
        private static Dictionary<string, ManagedXpressDevice> deviceLookup = new Dictionary<string, ManagedXpressDevice>();
    }
}
