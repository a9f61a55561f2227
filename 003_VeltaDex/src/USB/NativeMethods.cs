/*
 * Forwards the USB wrappers' calls to three native APIs: each SI_*, SetupDi* and CCyUSB* method
 * passes its arguments straight to SiUSBXp, SetupApi or CyAPI and returns the result unchanged, so
 * every status keeps its native meaning. @new and delete pair up on the unmanaged heap, giving
 * CyAPI objects memory outside the garbage collector. CUSBCore_Init is the only method with its
 * own logic, walking the CyUSB device list by index until vendor and product id match.
 */
using System;
using System.Runtime.InteropServices;
using VeltaDex.Hosts;

namespace VeltaDex.USB
{
    /// <summary>
    /// The native entry points the USB wrappers call: the Silicon Labs USBXpress API (SI_*),
    /// CyAPI (CCyUSBDevice / endpoints) and SetupAPI. Each forwards one-for-one to the driver
    /// functions of the same signature; on this build they are the VeltaDex.Hosts stand-ins.
    /// CUSBCore_Init is the project's own device search (was native CUSBCore::Init).
    /// </summary>
    internal static unsafe partial class NativeMethods
    {
        #region SiUSBXp
        /// <summary>
        /// The count is written through numDevices; callers then try indices 0 to count-1 with
        /// SI_GetProductString or SI_Open.
        /// </summary>
        public static int SI_GetNumDevices(uint* numDevices)
        {
            return SiUSBXp.SI_GetNumDevices(numDevices);
        }

        /// <summary>
        /// buffer must hold the whole string; MUSBExpressDevice.GetProductString passes 256 stack
        /// bytes and reads them as a zero-terminated string.
        /// </summary>
        public static int SI_GetProductString(uint deviceNum, void* buffer, uint options)
        {
            return SiUSBXp.SI_GetProductString(deviceNum, buffer, options);
        }

        /// <summary>
        /// On status 0 the new handle is written through handle, and SI_Read, SI_Write and SI_Close
        /// take it afterwards.
        /// </summary>
        public static int SI_Open(uint deviceNum, void** handle)
        {
            return SiUSBXp.SI_Open(deviceNum, handle);
        }

        public static int SI_Close(void* device)
        {
            return SiUSBXp.SI_Close(device);
        }

        public static int SI_Read(void* device, void* buffer, uint bytesToRead, uint* bytesReturned, void* overlapped)
        {
            return SiUSBXp.SI_Read(device, buffer, bytesToRead, bytesReturned, overlapped);
        }

        public static int SI_Write(void* device, void* buffer, uint bytesToWrite, uint* bytesWritten, void* overlapped)
        {
            return SiUSBXp.SI_Write(device, buffer, bytesToWrite, bytesWritten, overlapped);
        }

        public static int SI_FlushBuffers(void* device, byte rx, byte tx)
        {
            return SiUSBXp.SI_FlushBuffers(device, rx, tx);
        }

        /// <summary>
        /// The two timeouts take no handle; the read paths set both to the same value right before
        /// each SI_Read.
        /// </summary>
        public static int SI_SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return SiUSBXp.SI_SetTimeouts(readTimeout, writeTimeout);
        }

        public static int SI_DeviceIOControl(void* device, uint code, void* inBuf, uint bytesToRead, void* outBuf, uint bytesToWrite, uint* bytesSucceeded)
        {
            return SiUSBXp.SI_DeviceIOControl(device, code, inBuf, bytesToRead, outBuf, bytesToWrite, bytesSucceeded);
        }
        #endregion

        #region SetupAPI
        /// <summary>
        /// enumerator is a zero-terminated UTF-16 instance id; the returned set may be null or
        /// INVALID_HANDLE_VALUE (-1), and EnableDevice tests for both.
        /// </summary>
        public static void* SetupDiGetClassDevsW(Guid* classGuid, char* enumerator, void* hwndParent, uint flags)
        {
            return SetupApi.SetupDiGetClassDevsW(classGuid, enumerator, hwndParent, flags);
        }

        /// <summary>
        /// deviceInfoData-&gt;cbSize must already hold the struct size; memberIndex 0 is the first
        /// device in the set, and zero is returned on failure.
        /// </summary>
        public static int SetupDiEnumDeviceInfo(void* deviceInfoSet, uint memberIndex, SP_DEVINFO_DATA* deviceInfoData)
        {
            return SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, deviceInfoData);
        }

        /// <summary>
        /// classInstallParams points at the header that begins a larger struct, and the size
        /// argument gives that whole struct's size, not the header's.
        /// </summary>
        public static int SetupDiSetClassInstallParamsW(void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, SP_CLASSINSTALL_HEADER* classInstallParams, uint classInstallParamsSize)
        {
            return SetupApi.SetupDiSetClassInstallParamsW(deviceInfoSet, deviceInfoData, classInstallParams, classInstallParamsSize);
        }

        public static int SetupDiCallClassInstaller(uint installFunction, void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData)
        {
            return SetupApi.SetupDiCallClassInstaller(installFunction, deviceInfoSet, deviceInfoData);
        }

        /// <summary>
        /// Each set from SetupDiGetClassDevsW needs this once; EnableDevice calls it in a finally
        /// block, so every return path frees the set.
        /// </summary>
        public static int SetupDiDestroyDeviceInfoList(void* deviceInfoSet)
        {
            return SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
        }
        #endregion

        #region CyAPI
        /// <summary>The CyUSB driver's interface GUID, the one the device object opens by.</summary>
        public static readonly Guid DefaultGuid = CyAPI.CYUSBDRV_GUID;

        /// <summary>
        /// C++ operator new: a zeroed block of unmanaged memory; null when it cannot be had.
        /// </summary>
        public static void* @new(uint size)
        {
            IntPtr block;
            try
            {
                // AllocHGlobal reports failure by throwing OutOfMemoryException, which becomes a
                // null return so callers test the pointer instead of catching.
                block = Marshal.AllocHGlobal((int)size);
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
            byte* p = (byte*)block;
            // AllocHGlobal leaves the block uncleared, so it is zeroed byte by byte and any object
            // built in it starts from all-zero fields.
            for (uint i = 0; i < size; i++)
            {
                p[i] = 0;
            }
            return p;
        }

        /// <summary>C++ operator delete for a block from @new.</summary>
        public static void delete(void* p)
        {
            // Null is accepted and ignored, as with C++ delete.
            if (p != null)
            {
                Marshal.FreeHGlobal((IntPtr)p);
            }
        }

        public static CCyUSBDevice* CCyUSBDevice_Construct(CCyUSBDevice* dev, int hnd, Guid guid, int open)
        {
            return CyAPI.CCyUSBDevice_Construct(dev, hnd, guid, open);
        }

        public static void CCyUSBDevice_Destruct(CCyUSBDevice* dev)
        {
            CyAPI.CCyUSBDevice_Destruct(dev);
        }

        public static bool CCyUSBDevice_Open(CCyUSBDevice* dev, byte index)
        {
            return CyAPI.CCyUSBDevice_Open(dev, index);
        }

        public static void CCyUSBDevice_Close(CCyUSBDevice* dev)
        {
            CyAPI.CCyUSBDevice_Close(dev);
        }

        public static byte CCyUSBDevice_DeviceCount(CCyUSBDevice* dev)
        {
            return CyAPI.CCyUSBDevice_DeviceCount(dev);
        }

        public static bool CCyUSBDevice_Reset(CCyUSBDevice* dev)
        {
            return CyAPI.CCyUSBDevice_Reset(dev);
        }

        public static byte CCyUSBDevice_PowerState(CCyUSBDevice* dev)
        {
            return CyAPI.CCyUSBDevice_PowerState(dev);
        }

        public static CCyUSBEndPoint* CCyUSBDevice_EndPointOf(CCyUSBDevice* dev, byte address)
        {
            return CyAPI.CCyUSBDevice_EndPointOf(dev, address);
        }

        public static bool CCyUSBEndPoint_Reset(CCyUSBEndPoint* ep)
        {
            return CyAPI.CCyUSBEndPoint_Reset(ep);
        }

        public static bool CCyUSBEndPoint_Abort(CCyUSBEndPoint* ep)
        {
            return CyAPI.CCyUSBEndPoint_Abort(ep);
        }

        public static uint CCyUSBEndPoint_GetXferSize(CCyUSBEndPoint* ep)
        {
            return CyAPI.CCyUSBEndPoint_GetXferSize(ep);
        }

        public static void CCyUSBEndPoint_SetXferSize(CCyUSBEndPoint* ep, uint size)
        {
            CyAPI.CCyUSBEndPoint_SetXferSize(ep, size);
        }

        /// <summary>
        /// length gives the bytes to move and, as CyAPI uses it, holds the count transferred on
        /// return; pktInfos serves isochronous endpoints.
        /// </summary>
        public static bool CCyUSBEndPoint_XferData(CCyUSBEndPoint* ep, byte* buffer, int* length, CCyIsoPktInfo* pktInfos)
        {
            return CyAPI.CCyUSBEndPoint_XferData(ep, buffer, length, pktInfos);
        }

        public static bool CCyControlEndPoint_Read(CCyControlEndPoint* ep, byte* buffer, int* length)
        {
            return CyAPI.CCyControlEndPoint_Read(ep, buffer, length);
        }

        public static bool CCyControlEndPoint_Write(CCyControlEndPoint* ep, byte* buffer, int* length)
        {
            return CyAPI.CCyControlEndPoint_Write(ep, buffer, length);
        }

        /// <summary>
        /// CUSBCore::Init: opens, from the device after lastDeviceID on (from 0 when it is
        /// negative), the first device with the given vendor and product id. False when none
        /// matches; the last device tried is then left open.
        /// </summary>
        public static bool CUSBCore_Init(CUSBCore* core, uint vendorID, uint productID, int lastDeviceID)
        {
            // core is used as a CCyUSBDevice here and when opening, and its VendorID and ProductID
            // fields are read after each open, so the ids checked are those of the device just
            // opened.
            int count = CCyUSBDevice_DeviceCount((CCyUSBDevice*)core);
            if (count == 0)
            {
                return false;
            }
            // Example: with five devices, lastDeviceID -1 starts at 0, while lastDeviceID 2 tries
            // 3 and then 4 and returns false if neither matches.
            int index = (lastDeviceID < 0) ? 0 : (lastDeviceID + 1);
            if (index >= count)
            {
                return false;
            }
            // Ids are compared only after a successful open; a failed open or a mismatch moves to
            // the next index, and the byte cast stays within range because the count itself is a
            // byte.
            while (!CCyUSBDevice_Open((CCyUSBDevice*)core, (byte)index) || core->VendorID != vendorID || core->ProductID != productID)
            {
                index++;
                if (index >= count)
                {
                    return false;
                }
            }
            // The matching device stays open, but its index is not returned to the caller.
            return true;
        }
        #endregion
    }
}
