// Stand-in for Windows SetupAPI (setupapi.dll): the five SetupDi* functions the USB wrapper uses to
// enable or disable a device. The device information set lists the simulated USBXpress boards
// whose instance id ("USB\VID_10C4&PID_EA61\<serial>") starts with the enumerator string; a
// DIF_PROPERTYCHANGE with DICS_DISABLE takes the board off the bus (Plugged = false), DICS_ENABLE
// puts it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VeltaDex.Hosts
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public uint cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_CLASSINSTALL_HEADER
    {
        public uint cbSize;
        public uint InstallFunction;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_PROPCHANGE_PARAMS
    {
        public SP_CLASSINSTALL_HEADER ClassInstallHeader;
        public uint StateChange;
        public uint Scope;
        public uint HwProfile;
    }

    public static unsafe class SetupApi
    {
        private const uint DIF_PROPERTYCHANGE = 0x12;
        private const uint DICS_ENABLE = 1;
        private const uint DICS_DISABLE = 2;

        private class DeviceInfoSet
        {
            public List<XpressBoard> Boards;
            public Dictionary<uint, uint> StateChange = new Dictionary<uint, uint>();
        }

        private static readonly Dictionary<IntPtr, DeviceInfoSet> sets = new Dictionary<IntPtr, DeviceInfoSet>();
        private static int nextSet = 0x1000;

        /// <summary>
        /// Unlike the real SetupDiGetClassDevsW, this stub ignores the class GUID, parent window
        /// and flags, picks boards only by the enumerator as a prefix of the instance id, and never
        /// returns INVALID_HANDLE_VALUE.
        /// </summary>
        public static void* SetupDiGetClassDevsW(Guid* classGuid, char* enumerator, void* hwndParent, uint flags)
        {
            string prefix = enumerator == null ? "" : new string(enumerator);
            DeviceInfoSet set = new DeviceInfoSet();
            lock (Machine.XpressBoards)
            {
                set.Boards = Machine.XpressBoards
                    .Where(b => (@"USB\VID_10C4&PID_EA61\" + b.SerialNumber).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
            lock (sets)
            {
                IntPtr h = new IntPtr(nextSet++);
                sets[h] = set;
                return (void*)h;
            }
        }

        private static DeviceInfoSet Find(void* deviceInfoSet)
        {
            lock (sets)
            {
                DeviceInfoSet set;
                sets.TryGetValue((IntPtr)deviceInfoSet, out set);
                return set;
            }
        }

        /// <summary>
        /// DevInst receives the member index rather than a devnode, ClassGuid is left as it was and
        /// cbSize is not checked; the real function fails on a wrong cbSize and sets a last error
        /// such as ERROR_NO_MORE_ITEMS, which this stub never does.
        /// </summary>
        public static int SetupDiEnumDeviceInfo(void* deviceInfoSet, uint memberIndex, SP_DEVINFO_DATA* deviceInfoData)
        {
            DeviceInfoSet set = Find(deviceInfoSet);
            if (set == null || memberIndex >= set.Boards.Count || deviceInfoData == null)
                return 0;
            deviceInfoData->DevInst = memberIndex;
            return 1;
        }

        public static int SetupDiSetClassInstallParamsW(void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData,
            SP_CLASSINSTALL_HEADER* classInstallParams, uint classInstallParamsSize)
        {
            DeviceInfoSet set = Find(deviceInfoSet);
            if (set == null || deviceInfoData == null || classInstallParams == null
                || classInstallParams->InstallFunction != DIF_PROPERTYCHANGE
                || classInstallParamsSize < (uint)sizeof(SP_PROPCHANGE_PARAMS))
                return 0;
            set.StateChange[deviceInfoData->DevInst] = ((SP_PROPCHANGE_PARAMS*)classInstallParams)->StateChange;
            return 1;
        }

        public static int SetupDiCallClassInstaller(uint installFunction, void* deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData)
        {
            DeviceInfoSet set = Find(deviceInfoSet);
            uint change;
            if (set == null || deviceInfoData == null || installFunction != DIF_PROPERTYCHANGE
                || !set.StateChange.TryGetValue(deviceInfoData->DevInst, out change))
                return 0;
            if (change == DICS_ENABLE)
                set.Boards[(int)deviceInfoData->DevInst].Plugged = true;
            else if (change == DICS_DISABLE)
                set.Boards[(int)deviceInfoData->DevInst].Plugged = false;
            else
                return 0;
            return 1;
        }

        public static int SetupDiDestroyDeviceInfoList(void* deviceInfoSet)
        {
            lock (sets)
            {
                return sets.Remove((IntPtr)deviceInfoSet) ? 1 : 0;
            }
        }
    }
}
