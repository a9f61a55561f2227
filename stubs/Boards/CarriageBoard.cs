// Stand-in for the carriage controller (Cypress FX2 firmware plus the FPGA behind it, VID 0x0FAB
// PID 0x321D) as the CyAPI stand-in reaches it:
//  EP0 vendor requests: 0xA2 EEPROM read/write (value = address); 0xB0 begin FPGA configuration
//   (the bitstream then comes on EP 0x02), 0xB1 end it (1 status byte: 1 = configured);
//   0xC1 head ADC (64 bytes: 16 big-endian voltage counts, then 16 big-endian temperature counts;
//   the heads sit on the water loops the heater board heats: channels 0-7 (colour) on loop 0,
//   8-11 (white) on loop 1, so their thermistors read that loop's water temperature);
//   0xC2 head voltage DAC (16 big-endian counts; each channel's supply follows its count, the
//   higher the count the lower the voltage, and the ADC reads the supply back through the
//   100k/4.7k divider at 2.5 V full scale);
//   224-235 valves, fans, LEDs, beeper (value kept, 1 status byte back).
//  EP 0x06 FPGA command stream: 1 addr value = write, 2 addr = queue a read, 3 = end of read list
//   (replies then on EP 0x88 in request order), 0 = padding. Registers 4..7 stage a 32-bit value
//   (LSB first) that a write to 128..255 latches; 128 sets the carriage position counter (an offset
//   to Machine.CarriageLinearEncoderCounts); a write to 8 with bit 1 set snapshots the counter
//   into 8..11.
//  EP 0x02 image data once the FPGA is configured.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace VeltaDex.Hosts
{
    public class CarriageBoard
    {
        public const byte EepromRequest = 0xA2;
        public const byte FpgaConfigBegin = 0xB0;
        public const byte FpgaConfigEnd = 0xB1;
        public const byte GetHeadVoltage = 0xC1;
        public const byte SetHeadVoltageCounts = 0xC2;

        public ushort VendorID = 0x0FAB;
        public ushort ProductID = 0x321D;
        public string SerialNumber = "CC0001";
        public volatile bool Plugged = true;

        public readonly byte[] Eeprom = new byte[0x2000];
        public readonly byte[] Registers = new byte[256];
        /// <summary>32-bit values latched into registers 128..255.</summary>
        public readonly Dictionary<byte, int> Latches = new Dictionary<byte, int>();
        public int CarriagePositionOffset;

        public bool FpgaConfigured;
        private bool configuring;
        public long BitstreamBytes;
        public long ImageBytesReceived;

        /// <summary>Vendor-request outputs 224..235 (valves, fans, LEDs, beeper), last value written.</summary>
        public readonly Dictionary<byte, ushort> Outputs = new Dictionary<byte, ushort>();

        /// <summary>Head voltage DAC counts per channel; the ADC reads back the supply they set.</summary>
        public readonly int[] VoltageCounts = new int[16];

        /// <summary>Head supplies: 35 V at DAC count 0, falling 6.5 mV a count (9 V at 4000).</summary>
        public const double HeadSupplyMaxVolts = 35.0, HeadSupplyVoltsPerCount = 0.0065;
        /// <summary>The 39 V supply (channel 15): 40 V at count 0, falling 1 mV a count.</summary>
        public const double V39SupplyMaxVolts = 40.0, V39SupplyVoltsPerCount = 0.001;

        /// <summary>The voltage a channel's supply gives at its DAC count.</summary>
        public double SupplyVolts(int channel)
        {
            int count = VoltageCounts[channel] & 0xFFF;
            return channel == 15 ? V39SupplyMaxVolts - count * V39SupplyVoltsPerCount
                                 : HeadSupplyMaxVolts - count * HeadSupplyVoltsPerCount;
        }

        /// <summary>The head ADC count of a voltage (100k over 4.7k divider, 2.5 V full scale, 12 bits).</summary>
        public static int VoltsToAdcCounts(double volts)
        {
            return Math.Min(4095, (int)(volts * 4700.0 / 104700.0 * 4096.0 / 2.5));
        }
        /// <summary>Head thermistor temperatures per channel (10 kOhm B 3435 under 4700 Ohm, 12-bit).</summary>
        public readonly double[] HeadTemperatures = new double[16];
        /// <summary>First head channel on water loop 1 (white heads); the heads before it are on loop 0.</summary>
        public const int WhiteLoopFirstChannel = 8;
        public const int HeadChannels = 12;

        private readonly Queue<byte> readReplies = new Queue<byte>();
        private readonly List<byte> pendingReads = new List<byte>();

        public CarriageBoard()
        {
            Encoding.ASCII.GetBytes("IrisCarriage0001", 0, 16, Eeprom, 0x20);
            Eeprom[0x30] = 1;
            Eeprom[0x31] = 0;
            Eeprom[0x32] = 0;
            Eeprom[0x33] = 7;
            for (int i = 0; i < HeadTemperatures.Length; i++)
                HeadTemperatures[i] = 40.0;
        }

        /// <summary>The position counter as the FPGA counts it.</summary>
        public int CarriagePositionCounts
        {
            get { return CarriagePositionOffset + Machine.CarriageLinearEncoderCounts; }
        }

        public static int TemperatureToCounts(double degrees)
        {
            double r = 10000.0 * Math.Exp(3435.0 * (1.0 / (degrees + 273.0) - 1.0 / 298.0));
            return (int)Math.Round(4096.0 * r / (r + 4700.0));
        }

        public byte[] VendorRead(byte request, ushort value, ushort index, int length)
        {
            lock (this)
            {
                byte[] data = new byte[Math.Max(length, 0)];
                switch (request)
                {
                    case EepromRequest:
                        if (value + length > Eeprom.Length)
                            return null;
                        Array.Copy(Eeprom, value, data, 0, length);
                        return data;
                    case FpgaConfigEnd:
                        configuring = false;
                        FpgaConfigured = BitstreamBytes > 0;
                        if (length > 0)
                            data[0] = (byte)(FpgaConfigured ? 1 : 0);
                        return data;
                    case GetHeadVoltage:
                        {
                            byte[] adc = new byte[64];
                            HeaterBoard heater;
                            lock (Machine.XpressBoards)
                                heater = Machine.XpressBoards.OfType<HeaterBoard>().FirstOrDefault();
                            for (int i = 0; heater != null && i < HeadChannels; i++)
                                HeadTemperatures[i] = heater.WaterLoopDegrees(i < WhiteLoopFirstChannel ? 0 : 1);
                            for (int i = 0; i < 16; i++)
                            {
                                int v = VoltsToAdcCounts(SupplyVolts(i));
                                int t = TemperatureToCounts(HeadTemperatures[i]) & 0xFFF;
                                adc[2 * i] = (byte)(v >> 8);
                                adc[2 * i + 1] = (byte)v;
                                adc[32 + 2 * i] = (byte)(t >> 8);
                                adc[32 + 2 * i + 1] = (byte)t;
                            }
                            Array.Copy(adc, data, Math.Min(length, 64));
                            return length > 64 ? adc : data;
                        }
                }
                if (request >= 224 && request <= 235)
                {
                    Outputs[request] = value;
                    if (length > 0)
                        data[0] = (byte)value;
                    return data;
                }
                return null;
            }
        }

        public bool VendorWrite(byte request, ushort value, ushort index, byte[] data)
        {
            lock (this)
            {
                switch (request)
                {
                    case EepromRequest:
                        if (value + data.Length > Eeprom.Length)
                            return false;
                        Array.Copy(data, 0, Eeprom, value, data.Length);
                        return true;
                    case FpgaConfigBegin:
                        configuring = true;
                        FpgaConfigured = false;
                        BitstreamBytes = 0;
                        Array.Clear(Registers, 0, Registers.Length);
                        Latches.Clear();
                        readReplies.Clear();
                        pendingReads.Clear();
                        return true;
                    case SetHeadVoltageCounts:
                        for (int i = 0; i < 16 && 2 * i + 1 < data.Length; i++)
                            VoltageCounts[i] = (data[2 * i] << 8) | data[2 * i + 1];
                        return true;
                }
                if (request >= 224 && request <= 235)
                {
                    Outputs[request] = value;
                    return true;
                }
                return false;
            }
        }

        public bool BulkOut(byte endpoint, byte[] data)
        {
            lock (this)
            {
                if (endpoint == 0x02)
                {
                    if (configuring)
                        BitstreamBytes += data.Length;
                    else if (FpgaConfigured)
                        ImageBytesReceived += data.Length;
                    else
                        return false;
                    return true;
                }
                if (endpoint != 0x06 || !FpgaConfigured)
                    return false;
                int i = 0;
                while (i < data.Length)
                {
                    switch (data[i])
                    {
                        case 1:
                            if (i + 2 >= data.Length)
                                return true;
                            WriteRegister(data[i + 1], data[i + 2]);
                            i += 3;
                            break;
                        case 2:
                            if (i + 1 >= data.Length)
                                return true;
                            pendingReads.Add(data[i + 1]);
                            i += 2;
                            break;
                        case 3:
                            foreach (byte address in pendingReads)
                                readReplies.Enqueue(Registers[address]);
                            pendingReads.Clear();
                            i++;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                return true;
            }
        }

        public byte[] BulkIn(byte endpoint, int length)
        {
            lock (this)
            {
                if (endpoint != 0x88)
                    return new byte[0];
                int n = Math.Min(length, readReplies.Count);
                byte[] data = new byte[n];
                for (int i = 0; i < n; i++)
                    data[i] = readReplies.Dequeue();
                return data;
            }
        }

        private void WriteRegister(byte address, byte value)
        {
            if (address == 8)
            {
                if ((value & 2) != 0)
                    BitConverter.GetBytes(CarriagePositionCounts).CopyTo(Registers, 8);
                return;
            }
            if (address >= 128)
            {
                int staged = BitConverter.ToInt32(Registers, 4);
                Latches[address] = staged;
                if (address == 128)
                    CarriagePositionOffset = staged - Machine.CarriageLinearEncoderCounts;
                return;
            }
            Registers[address] = value;
        }
    }
}
