using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// Control (EP0 vendor request) and bulk transfers, EEPROM access and release of the native
    /// device object.
    /// </summary>
    public unsafe partial class MUSBCore
    {
        // CyAPI control-transfer settings (CTL_XFER_TGT_TYPE, CTL_XFER_REQ_TYPE, CTL_XFER_DIR_TYPE).
        private const byte TGT_DEVICE = 0;
        private const byte REQ_VENDOR = 2;
        private const byte DIR_TO_DEVICE = 0;
        private const byte DIR_FROM_DEVICE = 1;

        /// <summary>
        /// Vendor request of the FX2 firmware that reads (device to host) or writes (host to
        /// device) the EEPROM; the value carries the EEPROM address.
        /// </summary>
        private const byte EepromRequest = 0xA2;

        /// <summary>
        /// One vendor request on EP0 with length bytes of buffer in the given direction.
        /// bytesSucceeded gets the count moved.
        /// </summary>
        private bool ControlTransfer(byte direction, byte reqCode, ushort value, ushort index, byte[] buffer, int length, ref int bytesSucceeded)
        {
            Monitor.Enter(objSyncLock);
            try
            {
                if (unman == null)
                {
                    return false;
                }
                CCyControlEndPoint* ep = ((CCyUSBDevice*)unman)->ControlEndPt;
                if (ep == null)
                {
                    return false;
                }
                ep->Target = TGT_DEVICE;
                ep->ReqType = REQ_VENDOR;
                ep->Direction = direction;
                ep->ReqCode = reqCode;
                ep->Value = value;
                ep->Index = index;
                int len = length;
                bool result;
                fixed (byte* p = buffer)
                {
                    if (direction == DIR_FROM_DEVICE)
                    {
                        result = NativeMethods.CCyControlEndPoint_Read(ep, p, &len);
                    }
                    else
                    {
                        result = NativeMethods.CCyControlEndPoint_Write(ep, p, &len);
                    }
                }
                bytesSucceeded = len;
                return result;
            }
            finally
            {
                Monitor.Exit(objSyncLock);
            }
        }

        /// <summary>
        /// Bulk transfer on the endpoint with the given address (IN when bit 7 is set). length is
        /// the count to move and becomes the count moved.
        /// </summary>
        protected bool XferData(byte endpoint, byte[] buffer, ref int length)
        {
            Monitor.Enter(objSyncLock);
            try
            {
                if (unman == null)
                {
                    return false;
                }
                CCyUSBEndPoint* ep = NativeMethods.CCyUSBDevice_EndPointOf((CCyUSBDevice*)unman, endpoint);
                if (ep == null)
                {
                    length = 0;
                    return false;
                }
                int len = Math.Min(length, buffer.Length);
                bool result;
                fixed (byte* p = buffer)
                {
                    result = NativeMethods.CCyUSBEndPoint_XferData(ep, p, &len, null);
                }
                length = len;
                return result;
            }
            finally
            {
                Monitor.Exit(objSyncLock);
            }
        }

        /// <summary>
        /// Vendor request that reads one status byte from the device.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeEx(ref byte status, byte reqCode, ushort value, ushort index, ref int bytesSucceeded)
        {
            byte[] buffer = new byte[1];
            bool result = ControlTransfer(DIR_FROM_DEVICE, reqCode, value, index, buffer, 1, ref bytesSucceeded);
            status = buffer[0];
            return result;
        }

        /// <summary>
        /// Vendor request that reads buffer.Length bytes from the device.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeEx(byte[] buffer, byte reqCode, ushort value, ushort index, ref int bytesSucceeded)
        {
            return ControlTransfer(DIR_FROM_DEVICE, reqCode, value, index, buffer, buffer.Length, ref bytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeEx(ref byte status, byte reqCode, byte value, ref int bytesSucceeded)
        {
            return SendControlCodeEx(ref status, reqCode, (ushort)value, 0, ref bytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeEx(byte[] buffer, byte reqCode, byte value, ref int bytesSucceeded)
        {
            return SendControlCodeEx(buffer, reqCode, (ushort)value, 0, ref bytesSucceeded);
        }

        /// <summary>
        /// Vendor request that writes buffer to the device.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeWriteEx(byte[] buffer, byte reqCode, ushort value, ushort index, ref int bytesSucceeded)
        {
            return ControlTransfer(DIR_TO_DEVICE, reqCode, value, index, buffer, buffer.Length, ref bytesSucceeded);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SendControlCodeWriteEx(byte[] buffer, byte reqCode, byte value, ref int bytesSucceeded)
        {
            return SendControlCodeWriteEx(buffer, reqCode, (ushort)value, 0, ref bytesSucceeded);
        }

        /// <summary>
        /// Reads length bytes of EEPROM from address into the start of buffer. True only when all
        /// came back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReadEeprom(byte[] buffer, ushort length, ushort address)
        {
            byte[] data = new byte[length];
            int bytesSucceeded = 0;
            if (!ControlTransfer(DIR_FROM_DEVICE, EepromRequest, address, 0, data, length, ref bytesSucceeded) || bytesSucceeded != length)
            {
                return false;
            }
            Array.Copy(data, buffer, length);
            return true;
        }

        /// <summary>
        /// Writes the first length bytes of buffer to the EEPROM at address.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteEeprom(byte[] buffer, ushort length, ushort address)
        {
            byte[] data = new byte[length];
            Array.Copy(buffer, data, length);
            int bytesSucceeded = 0;
            return ControlTransfer(DIR_TO_DEVICE, EepromRequest, address, 0, data, length, ref bytesSucceeded) && bytesSucceeded == length;
        }

        /// <summary>
        /// Closes the device and frees the native object (C++ delete: destructor, then memory).
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            Monitor.Enter(coreWideSyncLock);
            try
            {
                if (unman != null)
                {
                    NativeMethods.CCyUSBDevice_Destruct((CCyUSBDevice*)unman);
                    NativeMethods.delete((void*)unman);
                    unman = null;
                }
            }
            finally
            {
                Monitor.Exit(coreWideSyncLock);
            }
        }
    }
}
