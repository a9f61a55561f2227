using System;
using System.IO;

namespace VeltaDex.USB
{
    /// <summary>
    /// A Cypress FX2 device with an FPGA behind it. The FPGA takes a command stream on endpoint
    /// 0x06 (1 addr value: write a byte; 2 addr: queue a read; 3: end of the read list) and gives
    /// the queued reads back on endpoint 0x88 in request order. 16- and 32-bit registers are
    /// consecutive byte addresses, least significant byte first. Image data goes out on endpoint
    /// 0x02, which also carries the bitstream while the FPGA is being configured.
    /// </summary>
    public class UsbFpgaCore : MUSBCore
    {
        private const byte ImageEndpoint = 0x02;
        private const byte RegisterEndpoint = 0x06;
        private const byte ReplyEndpoint = 0x88;
        /// <summary>Register command buffers are padded to this size.</summary>
        private const int CommandBlockSize = 512;

        /// <summary>Vendor request that starts FPGA configuration; the bitstream follows on 0x02.</summary>
        private const byte FpgaConfigBeginRequest = 0xB0;
        /// <summary>Vendor request that ends configuration; one status byte back, 1 = FPGA done.</summary>
        private const byte FpgaConfigEndRequest = 0xB1;

        /// <summary>
        /// Serialises multi-step register sequences (staging plus latch, snapshot plus read).
        /// </summary>
        public object usbCoreLock = new object();
        protected byte statCode;
        protected uint endpointTransferSize = 64 * 1024;

        public UsbFpgaCore()
            : base()
        {
        }

        /// <summary>
        /// One bulk transfer out on endpoint; length becomes the count sent.
        /// </summary>
        public bool Send(byte endpoint, byte[] buffer, ref int length)
        {
            return XferData(endpoint, buffer, ref length);
        }

        /// <summary>
        /// One bulk transfer in on endpoint; length becomes the count received.
        /// </summary>
        public bool Receive(byte endpoint, byte[] buffer, ref int length)
        {
            return XferData(endpoint, buffer, ref length);
        }

        /// <summary>
        /// Sends length bytes of buffer on endpoint in transfers of at most the endpoint's
        /// transfer size. length becomes the total sent.
        /// </summary>
        public bool SendEndpointData(byte endpoint, byte[] buffer, ref int length)
        {
            int chunkSize = (int)Math.Max(GetEndpointXferSize(endpoint), 512u);
            int total = Math.Min(length, buffer.Length);
            int sent = 0;
            byte[] chunk = null;
            while (sent < total)
            {
                int count = Math.Min(chunkSize, total - sent);
                if (chunk == null || chunk.Length != count)
                {
                    chunk = new byte[count];
                }
                Array.Copy(buffer, sent, chunk, 0, count);
                int moved = count;
                if (!XferData(endpoint, chunk, ref moved) || moved != count)
                {
                    length = sent + moved;
                    return false;
                }
                sent += count;
            }
            length = sent;
            return true;
        }

        private bool SendCommands(byte[] commands, int count)
        {
            int length = ((count + CommandBlockSize - 1) / CommandBlockSize) * CommandBlockSize;
            byte[] buffer = new byte[length];
            Array.Copy(commands, buffer, count);
            return SendEndpointData(RegisterEndpoint, buffer, ref length) && (length > 0);
        }

        /// <summary>
        /// Writes count consecutive byte registers from address, value's least significant byte
        /// first.
        /// </summary>
        private bool WriteRegisters(byte address, int value, int count)
        {
            byte[] commands = new byte[3 * count];
            for (int i = 0; i < count; i++)
            {
                commands[3 * i] = 1;
                commands[3 * i + 1] = (byte)(address + i);
                commands[3 * i + 2] = (byte)(value >> (8 * i));
            }
            lock (usbCoreLock)
            {
                return SendCommands(commands, commands.Length);
            }
        }

        /// <summary>
        /// Reads count consecutive byte registers from address into one value, least significant
        /// byte first. 0 when the read fails.
        /// </summary>
        private int ReadRegisters(byte address, int count)
        {
            byte[] commands = new byte[2 * count + 1];
            for (int i = 0; i < count; i++)
            {
                commands[2 * i] = 2;
                commands[2 * i + 1] = (byte)(address + i);
            }
            commands[2 * count] = 3;
            lock (usbCoreLock)
            {
                if (!SendCommands(commands, commands.Length))
                {
                    return 0;
                }
                byte[] reply = new byte[CommandBlockSize];
                int length = reply.Length;
                if (!Receive(ReplyEndpoint, reply, ref length) || length < count)
                {
                    return 0;
                }
                int value = 0;
                for (int i = 0; i < count; i++)
                {
                    value |= reply[i] << (8 * i);
                }
                return value;
            }
        }

        public bool LoadFpgaRegister(byte address, byte value)
        {
            return WriteRegisters(address, value, 1);
        }

        public void LoadFpgaRegister16(byte address, int value)
        {
            WriteRegisters(address, value, 2);
        }

        public void LoadFpgaRegister32(byte address, int value)
        {
            WriteRegisters(address, value, 4);
        }

        public byte ReadFpgaRegister(byte address)
        {
            return (byte)ReadRegisters(address, 1);
        }

        public int ReadFpgaRegister16(byte address)
        {
            return ReadRegisters(address, 2);
        }

        public int ReadFpgaRegister32(byte address)
        {
            return ReadRegisters(address, 4);
        }

        /// <summary>
        /// Configures the FPGA with the bitstream file at path. False when the file cannot be read
        /// or the FPGA does not report done.
        /// </summary>
        public bool LoadFPGA(string path)
        {
            byte[] image;
            try
            {
                image = File.ReadAllBytes(path);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            if (image.Length == 0)
            {
                return false;
            }
            lock (usbCoreLock)
            {
                int n = 0;
                if (!SendControlCodeWriteEx(new byte[0], FpgaConfigBeginRequest, 0, 0, ref n))
                {
                    return false;
                }
                int length = image.Length;
                if (!SendEndpointData(ImageEndpoint, image, ref length))
                {
                    return false;
                }
                byte done = 0;
                return SendControlCodeEx(ref done, FpgaConfigEndRequest, 0, 0, ref n) && done == 1;
            }
        }

        /// <summary>
        /// Configures the FPGA from path; throws ApplicationException when that fails.
        /// </summary>
        public void LoadFPGAImage(string path)
        {
            if (!LoadFPGA(path))
            {
                throw new ApplicationException(string.Format("Failed to load the FPGA image {0}.", path));
            }
        }

        /// <summary>
        /// Sends length bytes of image data on endpoint 0x02, the last block padded with zeros
        /// to a whole blockSize.
        /// </summary>
        public void SendImageData(byte[] data, long length, int blockSize)
        {
            long count = Math.Min(length, data.LongLength);
            if (blockSize > 0 && count % blockSize != 0)
            {
                byte[] padded = new byte[(count / blockSize + 1) * blockSize];
                Array.Copy(data, padded, count);
                data = padded;
                count = padded.LongLength;
            }
            int sendLength = (int)count;
            lock (usbCoreLock)
            {
                SendEndpointData(ImageEndpoint, data, ref sendLength);
            }
        }
    }
}
