/*
 * Wraps a native SI_ device handle for a device named by an ID string, and forwards flush, raw
 * I/O-control and close calls to NativeMethods. Per-device calls serialise on objSyncLock.
 * SetTimeout takes the static xpressWideSyncLock instead, because SI_SetTimeouts takes no handle
 * and so is not tied to one device. The handle starts at -1, and Dispose(true) closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace VeltaDex.USB
{
    public class ManagedCUSBExpressDevice : IDisposable
    {
        /// <summary>
        /// Static lock shared by every instance and used for the timeout call, which takes no
        /// handle.
        /// </summary>
        static private readonly object xpressWideSyncLock = new object();

        protected readonly object objSyncLock;
        private uint numDevices;
        private int status;
        unsafe private void* device;
        private int deviceNum;
        private string deviceName;
        private string deviceDesc;

        unsafe public ManagedCUSBExpressDevice(string deviceIDString)
        {
            // The handle stays -1 until a device is opened.
            device = (void*)new IntPtr(-1);
            deviceName = deviceIDString;
            // -1 means no device index has been chosen yet.
            deviceNum = -1;
            objSyncLock = new object();
        }

        unsafe void Close()
        {
            // Called without a lock, unlike the other per-device calls.
            NativeMethods.SI_Close(device);
        }

        unsafe public int FlushBuffers()
        {
            Monitor.Enter(objSyncLock);
            // Passes 1 for both of SI_FlushBuffers' flag arguments and returns the native status
            // code unchanged.
            int result = NativeMethods.SI_FlushBuffers(device, 1, 1);
            Monitor.Exit(objSyncLock);
            return result;
        }

        public string GetDeviceDescription()
        {
            return deviceDesc;
        }

        public string GetDeviceName()
        {
            return deviceName;
        }

        unsafe public int DeviceIOControl(uint IOControlCode, void* InBuffer, uint BytesToRead, void* OutBuffer, uint BytesToWrite, uint* BytesSucceeded)
        {
            Monitor.Enter(objSyncLock);
            // Pointers and byte counts go straight to the native call, and its status code is
            // returned.
            int result = NativeMethods.SI_DeviceIOControl(device, IOControlCode, InBuffer, BytesToRead, OutBuffer, BytesToWrite, BytesSucceeded);
            Monitor.Exit(objSyncLock);
            return result;
        }

        public int SetTimeout(uint ReadTimeout, uint WriteTimeout)
        {
            Monitor.Enter(xpressWideSyncLock);
            // SI_SetTimeouts has no device argument, so the static lock is used here instead of
            // objSyncLock.
            int result = NativeMethods.SI_SetTimeouts(ReadTimeout, WriteTimeout);
            Monitor.Exit(xpressWideSyncLock);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool EnableDevice(string sn, [MarshalAs(UnmanagedType.U1)] bool enable)
        {
            // Delegates to MUSBExpressDevice's static EnableDevice, passing the serial string.
            return MUSBExpressDevice.EnableDevice(sn, enable);
        }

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
            Monitor.Enter(xpressWideSyncLock);
        }

        private void UnlockAll()
        {
            Monitor.Exit(xpressWideSyncLock);
        }

        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            // Only the disposing path (b true) closes the handle; when b is false nothing happens.
            if (b)
                NativeMethods.SI_Close(device);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
