// Stand-in for Cypress CyAPI (CyAPI.lib over the CyUSB.sys driver): the CCyUSBDevice, endpoint and
// control-endpoint calls the USB wrapper makes, with the native structs it dereferences. The
// devices on the bus are Machine.CypressBoards. Struct types sit in namespace VeltaDex.USB, where
// the wrapper names them; the public fields are the ones CyAPI.h exposes and the wrapper reads,
// the fields marked "stand-in" are this stand-in's own bookkeeping.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using VeltaDex.Hosts;
using VeltaDex.USB;

namespace VeltaDex.USB
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CCyUSBEndPoint
    {
        public byte Address;
        public int TimeOut;
        public uint XferSize;
        /// <summary>Stand-in: the device this endpoint belongs to.</summary>
        public CCyUSBDevice* Owner;
    }

    /// <summary>Endpoint 0; begins with the CCyUSBEndPoint part, as the C++ class derives from it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CCyControlEndPoint
    {
        public byte Address;
        public int TimeOut;
        public uint XferSize;
        public CCyUSBDevice* Owner;
        public byte Target;
        public byte ReqType;
        public byte Direction;
        public byte ReqCode;
        public ushort Value;
        public ushort Index;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CCyIsoPktInfo
    {
        public int Status;
        public int Length;
    }

    /// <summary>
    /// The device object. Its first fields (DeviceHandle to DevPath) are those a derived class
    /// (the project's CUSBCore) reads through its own pointer, so they must stay first and in this
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CCyUSBDevice
    {
        public int DeviceHandle;
        public ushort VendorID;
        public ushort ProductID;
        public byte HighSpeed;
        public byte MaxPacketSize;
        public fixed char SerialNumber[64];
        public fixed char DevPath[256];
        public CCyControlEndPoint* ControlEndPt;
        /// <summary>Stand-in: index of the open device, -1 when closed.</summary>
        public int OpenIndex;
        public CCyControlEndPoint Control;
        public CCyUSBEndPoint Ep2;
        public CCyUSBEndPoint Ep6;
        public CCyUSBEndPoint Ep88;
    }
}

namespace VeltaDex.Hosts
{
    public static unsafe class CyAPI
    {
        /// <summary>The CyUSB driver's interface GUID.</summary>
        public static readonly Guid CYUSBDRV_GUID = new Guid(0xae18aa60, 0x7f6a, 0x11d4, 0x97, 0xdd, 0x00, 0x01, 0x02, 0x29, 0xb9, 0x59);

        public const byte TGT_DEVICE = 0;
        public const byte REQ_VENDOR = 2;
        public const byte DIR_TO_DEVICE = 0;
        public const byte DIR_FROM_DEVICE = 1;

        private static CarriageBoard[] Present()
        {
            lock (Machine.CypressBoards)
            {
                return Machine.CypressBoards.Where(b => b.Plugged).ToArray();
            }
        }

        private static CarriageBoard BoardOf(CCyUSBDevice* dev)
        {
            if (dev == null || dev->OpenIndex < 0)
                return null;
            CarriageBoard[] boards = Present();
            return dev->OpenIndex < boards.Length ? boards[dev->OpenIndex] : null;
        }

        private static void InitEndPoint(CCyUSBEndPoint* ep, CCyUSBDevice* dev, byte address)
        {
            ep->Address = address;
            ep->TimeOut = 10000;
            ep->XferSize = 512;
            ep->Owner = dev;
        }

        public static CCyUSBDevice* CCyUSBDevice_Construct(CCyUSBDevice* dev, int hnd, Guid guid, int open)
        {
            dev->DeviceHandle = -1;
            dev->OpenIndex = -1;
            dev->Control.Address = 0;
            dev->Control.TimeOut = 10000;
            dev->Control.XferSize = 64;
            dev->Control.Owner = dev;
            dev->ControlEndPt = &dev->Control;
            InitEndPoint(&dev->Ep2, dev, 0x02);
            InitEndPoint(&dev->Ep6, dev, 0x06);
            InitEndPoint(&dev->Ep88, dev, 0x88);
            if (open != 0)
                CCyUSBDevice_Open(dev, 0);
            return dev;
        }

        public static void CCyUSBDevice_Destruct(CCyUSBDevice* dev)
        {
            CCyUSBDevice_Close(dev);
        }

        public static byte CCyUSBDevice_DeviceCount(CCyUSBDevice* dev)
        {
            return (byte)Present().Length;
        }

        public static bool CCyUSBDevice_Open(CCyUSBDevice* dev, byte index)
        {
            CCyUSBDevice_Close(dev);
            CarriageBoard[] boards = Present();
            if (index >= boards.Length)
                return false;
            CarriageBoard board = boards[index];
            dev->OpenIndex = index;
            dev->DeviceHandle = 0x200 + index;
            dev->VendorID = board.VendorID;
            dev->ProductID = board.ProductID;
            dev->HighSpeed = 1;
            dev->MaxPacketSize = 64;
            Copy(board.SerialNumber, dev->SerialNumber, 64);
            Copy(@"\\?\usb#vid_" + board.VendorID.ToString("x4") + "&pid_" + board.ProductID.ToString("x4") + "#" + index, dev->DevPath, 256);
            return true;
        }

        private static void Copy(string text, char* dst, int size)
        {
            int n = Math.Min(text.Length, size - 1);
            for (int i = 0; i < n; i++)
                dst[i] = text[i];
            dst[n] = '\0';
        }

        public static void CCyUSBDevice_Close(CCyUSBDevice* dev)
        {
            dev->OpenIndex = -1;
            dev->DeviceHandle = -1;
        }

        public static bool CCyUSBDevice_Reset(CCyUSBDevice* dev)
        {
            return BoardOf(dev) != null;
        }

        /// <summary>0 (D0, fully on) while open and present, 3 (D3) otherwise.</summary>
        public static byte CCyUSBDevice_PowerState(CCyUSBDevice* dev)
        {
            return (byte)(BoardOf(dev) != null ? 0 : 3);
        }

        public static CCyUSBEndPoint* CCyUSBDevice_EndPointOf(CCyUSBDevice* dev, byte address)
        {
            switch (address)
            {
                case 0x02: return &dev->Ep2;
                case 0x06: return &dev->Ep6;
                case 0x88: return &dev->Ep88;
            }
            return null;
        }

        public static bool CCyUSBEndPoint_Reset(CCyUSBEndPoint* ep)
        {
            return ep != null && BoardOf(ep->Owner) != null;
        }

        public static bool CCyUSBEndPoint_Abort(CCyUSBEndPoint* ep)
        {
            return ep != null && BoardOf(ep->Owner) != null;
        }

        public static uint CCyUSBEndPoint_GetXferSize(CCyUSBEndPoint* ep)
        {
            return ep->XferSize;
        }

        public static void CCyUSBEndPoint_SetXferSize(CCyUSBEndPoint* ep, uint size)
        {
            ep->XferSize = size;
        }

        /// <summary>
        /// Bulk transfer of *len bytes; *len becomes the count moved. OUT endpoints hand the data
        /// to the board; IN endpoints take what the board has queued (false with 0 when nothing).
        /// </summary>
        public static bool CCyUSBEndPoint_XferData(CCyUSBEndPoint* ep, byte* buf, int* len, CCyIsoPktInfo* pktInfos)
        {
            CarriageBoard board = ep == null ? null : BoardOf(ep->Owner);
            if (board == null || *len < 0)
            {
                *len = 0;
                return false;
            }
            if ((ep->Address & 0x80) != 0)
            {
                byte[] data = board.BulkIn(ep->Address, *len);
                for (int i = 0; i < data.Length; i++)
                    buf[i] = data[i];
                *len = data.Length;
                return data.Length > 0;
            }
            byte[] outData = new byte[*len];
            for (int i = 0; i < outData.Length; i++)
                outData[i] = buf[i];
            if (!board.BulkOut(ep->Address, outData))
            {
                *len = 0;
                return false;
            }
            return true;
        }

        /// <summary>Control transfer from the device, set up by the endpoint's request fields.</summary>
        public static bool CCyControlEndPoint_Read(CCyControlEndPoint* ep, byte* buf, int* len)
        {
            CarriageBoard board = BoardOf(ep->Owner);
            if (board == null || ep->Direction != DIR_FROM_DEVICE || ep->ReqType != REQ_VENDOR)
            {
                *len = 0;
                return false;
            }
            byte[] data = board.VendorRead(ep->ReqCode, ep->Value, ep->Index, *len);
            if (data == null)
            {
                *len = 0;
                return false;
            }
            for (int i = 0; i < data.Length; i++)
                buf[i] = data[i];
            *len = data.Length;
            return true;
        }

        /// <summary>Control transfer to the device, set up by the endpoint's request fields.</summary>
        public static bool CCyControlEndPoint_Write(CCyControlEndPoint* ep, byte* buf, int* len)
        {
            CarriageBoard board = BoardOf(ep->Owner);
            if (board == null || ep->Direction != DIR_TO_DEVICE || ep->ReqType != REQ_VENDOR)
            {
                *len = 0;
                return false;
            }
            byte[] data = new byte[*len];
            for (int i = 0; i < data.Length; i++)
                data[i] = buf[i];
            if (!board.VendorWrite(ep->ReqCode, ep->Value, ep->Index, data))
            {
                *len = 0;
                return false;
            }
            return true;
        }
    }
}
