using System;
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
        public static int SI_GetNumDevices(uint* numDevices)
        {
            return SiUSBXp.SI_GetNumDevices(numDevices);
        }

        public static int SI_GetProductString(uint deviceNum, void* buffer, uint options)
        {
            return SiUSBXp.SI_GetProductString(deviceNum, buffer, options);
        }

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

        public static int SI_CheckRXQueue(void* device, uint* bytesInQueue, uint* queueStatus)
        {
            return SiUSBXp.SI_CheckRXQueue(device, bytesInQueue, queueStatus);
        }

        public static int SI_FlushBuffers(void* device, byte rx, byte tx)
        {
            return SiUSBXp.SI_FlushBuffers(device, rx, tx);
        }

        public static int SI_SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return SiUSBXp.SI_SetTimeouts(readTimeout, writeTimeout);
        }

        public static int SI_GetTimeouts(uint* readTimeout, uint* writeTimeout)
        {
            return SiUSBXp.SI_GetTimeouts(readTimeout, writeTimeout);
        }

        public static int SI_DeviceIOControl(void* device, uint code, void* inBuf, uint bytesToRead, void* outBuf, uint bytesToWrite, uint* bytesSucceeded)
        {
            return SiUSBXp.SI_DeviceIOControl(device, code, inBuf, bytesToRead, outBuf, bytesToWrite, bytesSucceeded);
        }
        #endregion

        #region SetupAPI
        public static void* SetupDiGetClassDevsW(Guid* classGuid, char* enumerator, void* hwndParent, uint flags)
        {
            return SetupApi.SetupDiGetClassDevsW(classGuid, enumerator, hwndParent, flags);
        }

        public static int SetupDiEnumDeviceInfo(void* deviceInfoSet, uint memberIndex, SP_DEVINFO_DATA* deviceInfoData)
        {
            return SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, deviceInfoData);
        }

        public static int SetupDiSetClassInstallParamsW(void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, SP_CLASSINSTALL_HEADER* classInstallParams, uint classInstallParamsSize)
        {
            return SetupApi.SetupDiSetClassInstallParamsW(deviceInfoSet, deviceInfoData, classInstallParams, classInstallParamsSize);
        }

        public static int SetupDiCallClassInstaller(uint installFunction, void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData)
        {
            return SetupApi.SetupDiCallClassInstaller(installFunction, deviceInfoSet, deviceInfoData);
        }

        public static int SetupDiDestroyDeviceInfoList(void* deviceInfoSet)
        {
            return SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
        }
        #endregion
    }
}
