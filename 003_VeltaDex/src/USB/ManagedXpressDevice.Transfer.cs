/*
 * Raw USBXpress transfers for the managed device: Write and Read pass the stored handle to the
 * driver and return its status. CheckState turns that status into the alive flag, and Dispose
 * closes the handle once under selfLock.
 */
using System;

namespace VeltaDex.USB
{
    public unsafe partial class ManagedXpressDevice
    {
        private int Write(IntPtr buffer, uint length, out uint written)
        {
            uint count = 0;
            // The byte count is copied out even when the driver reports failure, so callers test
            // the returned status first.
            int result = NativeMethods.SI_Write((void*)this.deviceHandle, (void*)buffer, length, &count, null);
            written = count;
            return result;
        }

        private int Read(IntPtr buffer, uint length, out uint read)
        {
            uint count = 0;
            // This call takes no device handle, so the timeout is set again before every read.
            NativeMethods.SI_SetTimeouts((uint)this.writeReadTimeout, (uint)this.writeReadTimeout);
            int result = NativeMethods.SI_Read((void*)this.deviceHandle, (void*)buffer, length, &count, null);
            read = count;
            return result;
        }

        /// <summary>
        /// The unit stays alive while transfers succeed; any failure marks it not alive, which
        /// stops further transfers in WriteRead.
        /// </summary>
        private void CheckState(int result)
        {
            this.alive = (result == 0);
        }

        protected virtual void Dispose(bool disposing)
        {
            using (new ObjectLock(this.selfLock))
            {
                // A handle of -1 marks a closed device, which makes repeated Dispose calls do
                // nothing.
                if (this.deviceHandle != new IntPtr(-1))
                {
                    NativeMethods.SI_Close((void*)this.deviceHandle);
                    this.deviceHandle = new IntPtr(-1);
                    this.alive = false;
                }
            }
        }
    }
}
