// Stand-in for the Silicon Labs USBXpress driver (SiUSBXp.dll, the SI_* C API) over the simulated
// boards in Machine.XpressBoards. Same signatures and return codes as the C functions. A write
// hands the frame to the board at once; its answer waits in the handle's receive queue for SI_Read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace VeltaDex.Hosts
{
    public static unsafe class SiUSBXp
    {
        public const int SI_SUCCESS = 0x00;
        public const int SI_INVALID_HANDLE = 0x01;
        public const int SI_READ_ERROR = 0x02;
        public const int SI_WRITE_ERROR = 0x04;
        public const int SI_INVALID_PARAMETER = 0x06;
        public const int SI_INVALID_REQUEST_LENGTH = 0x07;
        public const int SI_DEVICE_IO_FAILED = 0x08;
        public const int SI_READ_TIMED_OUT = 0x0D;
        public const int SI_DEVICE_NOT_FOUND = 0xFF;

        public const uint SI_RETURN_SERIAL_NUMBER = 0;
        public const uint SI_RETURN_DESCRIPTION = 1;
        public const uint SI_RETURN_LINK_NAME = 2;
        public const uint SI_RETURN_VID = 3;
        public const uint SI_RETURN_PID = 4;

        private const int MaxStringLength = 256;
        private const int MaxWriteLength = 4096;

        /// <summary>The longest a mute board keeps SI_Read waiting, whatever the timeout set.</summary>
        private const int MuteWaitLimitMs = 5;

        private class OpenDevice
        {
            public XpressBoard Board;
            public string Serial;
            public readonly Queue<byte> Rx = new Queue<byte>();
        }

        private static readonly Dictionary<IntPtr, OpenDevice> handles = new Dictionary<IntPtr, OpenDevice>();
        private static int nextHandle = 0x100;
        private static uint readTimeout = 1000;

        /// <summary>The boards that enumerate: plugged in, in list order.</summary>
        private static List<XpressBoard> Present()
        {
            lock (Machine.XpressBoards)
            {
                return Machine.XpressBoards.Where(b => b.Plugged).ToList();
            }
        }

        /// <summary>
        /// The board behind a handle. After Machine.Reset the board with the same serial stands in
        /// for the old one, as a re-plugged device would.
        /// </summary>
        private static XpressBoard Resolve(OpenDevice dev)
        {
            lock (Machine.XpressBoards)
            {
                if (!Machine.XpressBoards.Contains(dev.Board))
                {
                    XpressBoard again = Machine.XpressBoards.FirstOrDefault(b => b.SerialNumber == dev.Serial);
                    if (again != null)
                        dev.Board = again;
                }
            }
            return dev.Board.Plugged ? dev.Board : null;
        }

        private static OpenDevice Find(void* handle)
        {
            lock (handles)
            {
                OpenDevice dev;
                handles.TryGetValue((IntPtr)handle, out dev);
                return dev;
            }
        }

        public static int SI_GetNumDevices(uint* numDevices)
        {
            if (numDevices == null)
                return SI_INVALID_PARAMETER;
            *numDevices = (uint)Present().Count;
            return SI_SUCCESS;
        }

        public static int SI_GetProductString(uint deviceNum, void* buffer, uint options)
        {
            List<XpressBoard> boards = Present();
            if (deviceNum >= boards.Count)
                return SI_DEVICE_NOT_FOUND;
            if (buffer == null)
                return SI_INVALID_PARAMETER;
            XpressBoard board = boards[(int)deviceNum];
            string text;
            switch (options)
            {
                case SI_RETURN_SERIAL_NUMBER: text = board.SerialNumber; break;
                case SI_RETURN_DESCRIPTION: text = board.Description; break;
                case SI_RETURN_LINK_NAME: text = @"\\?\usb#vid_10c4&pid_ea61#" + board.SerialNumber; break;
                case SI_RETURN_VID: text = "10C4"; break;
                case SI_RETURN_PID: text = "EA61"; break;
                default: return SI_INVALID_PARAMETER;
            }
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            int n = Math.Min(bytes.Length, MaxStringLength - 1);
            byte* dst = (byte*)buffer;
            for (int i = 0; i < n; i++)
                dst[i] = bytes[i];
            dst[n] = 0;
            return SI_SUCCESS;
        }

        public static int SI_Open(uint deviceNum, void** handle)
        {
            List<XpressBoard> boards = Present();
            if (handle == null)
                return SI_INVALID_PARAMETER;
            if (deviceNum >= boards.Count)
                return SI_DEVICE_NOT_FOUND;
            lock (handles)
            {
                IntPtr h = new IntPtr(nextHandle++);
                handles[h] = new OpenDevice { Board = boards[(int)deviceNum], Serial = boards[(int)deviceNum].SerialNumber };
                *handle = (void*)h;
            }
            return SI_SUCCESS;
        }

        public static int SI_Close(void* handle)
        {
            lock (handles)
            {
                return handles.Remove((IntPtr)handle) ? SI_SUCCESS : SI_INVALID_HANDLE;
            }
        }

        /// <summary>
        /// The overlapped argument is ignored: the frame reaches the board and its answer is queued
        /// before the call returns, whereas the real driver can complete an overlapped write later.
        /// </summary>
        public static int SI_Write(void* handle, void* buffer, uint bytesToWrite, uint* bytesWritten, void* overlapped)
        {
            OpenDevice dev = Find(handle);
            if (dev == null)
                return SI_INVALID_HANDLE;
            if (bytesToWrite == 0 || bytesToWrite > MaxWriteLength)
                return SI_INVALID_REQUEST_LENGTH;
            if (bytesWritten != null)
                *bytesWritten = 0;
            XpressBoard board = Resolve(dev);
            if (board == null)
                return SI_WRITE_ERROR;
            byte[] frame = new byte[bytesToWrite];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = ((byte*)buffer)[i];
            byte[] reply = board.Exchange(frame);
            dev.Serial = board.SerialNumber;
            if (reply != null)
            {
                lock (dev.Rx)
                {
                    foreach (byte b in reply)
                        dev.Rx.Enqueue(b);
                }
            }
            if (bytesWritten != null)
                *bytesWritten = bytesToWrite;
            return SI_SUCCESS;
        }

        /// <summary>
        /// Overlapped is ignored here too, so a read never completes asynchronously as it can with
        /// the real driver.
        /// </summary>
        public static int SI_Read(void* handle, void* buffer, uint bytesToRead, uint* bytesReturned, void* overlapped)
        {
            OpenDevice dev = Find(handle);
            if (dev == null)
                return SI_INVALID_HANDLE;
            if (bytesReturned != null)
                *bytesReturned = 0;
            if (Resolve(dev) == null)
                return SI_READ_ERROR;
            uint n = 0;
            lock (dev.Rx)
            {
                while (n < bytesToRead && dev.Rx.Count > 0)
                    ((byte*)buffer)[n++] = dev.Rx.Dequeue();
            }
            if (bytesReturned != null)
                *bytesReturned = n;
            if (n == 0)
            {
                // Answers are queued at once by SI_Write, so an empty queue stays empty: wait a
                // token time instead of the whole timeout, to keep tests with a mute board short.
                Thread.Sleep((int)Math.Min(readTimeout, MuteWaitLimitMs));
                return SI_READ_TIMED_OUT;
            }
            return SI_SUCCESS;
        }

        /// <summary>
        /// Only the receive queue is cleared; flushTransmit is ignored, since this stub never holds
        /// bytes waiting to be sent, unlike the real driver, which flushes its transmit buffer.
        /// </summary>
        public static int SI_FlushBuffers(void* handle, byte flushTransmit, byte flushReceive)
        {
            OpenDevice dev = Find(handle);
            if (dev == null)
                return SI_INVALID_HANDLE;
            if (flushReceive != 0)
            {
                lock (dev.Rx)
                {
                    dev.Rx.Clear();
                }
            }
            return SI_SUCCESS;
        }

        /// <summary>
        /// Only the read timeout is kept, in one static shared by every handle, and SI_Read uses it
        /// only to cap its short wait on an empty queue; the write timeout is ignored, whereas the
        /// real driver applies both.
        /// </summary>
        public static int SI_SetTimeouts(uint readTimeoutMs, uint writeTimeoutMs)
        {
            readTimeout = readTimeoutMs;
            return SI_SUCCESS;
        }

        /// <summary>The simulated boards take no vendor IO controls.</summary>
        public static int SI_DeviceIOControl(void* handle, uint ioControlCode, void* inBuffer, uint bytesToRead,
            void* outBuffer, uint bytesToWrite, uint* bytesSucceeded)
        {
            if (Find(handle) == null)
                return SI_INVALID_HANDLE;
            if (bytesSucceeded != null)
                *bytesSucceeded = 0;
            return SI_DEVICE_IO_FAILED;
        }
    }
}
