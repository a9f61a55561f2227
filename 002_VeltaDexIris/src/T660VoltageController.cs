/*
 * Converts head-channel voltages to 12-bit counts and back, sends 16-channel big-endian count
 * buffers to the board through vendor requests on the parent UsbFpgaCore, and reads back voltage
 * and temperature ADC bytes. Temperatures go through a thermistor divider and a Beta curve in the
 * static lookup class. Per-channel calibration is used only by SetVoltage(double[]); without a
 * loaded table it falls back to the fixed divider formula. Power is sequenced by rewriting one
 * FPGA enable register from a cached bitmask, with V39 switched on first and off last. Shared
 * state: activePowerChannels, isPowerOn and targetVoltages.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VeltaDex.USB;
using VeltaDex.Global;
using System.Threading;

namespace VeltaDex.Iris
{
    /// <summary>
    /// This object takes the raw counts of the internal ADC's on the
    /// head ADC chips (LTC2325-12), and converts them to voltages based on
    /// the fixed zener voltages alongside the resistor load for each channel.
    /// These voltages are then converted to temperatures using the GE Kapton
    /// temperature resistor curve: 4 10000 110 0 5
    /// </summary>
    static class VoltageControllerTemperatureResistanceLookup
    {
        /// <summary>
        /// Models a divider with a 4700 ohm resistor to 3.3 V and the thermistor to ground. The
        /// counts are taken as a fraction of 4096 to give the thermistor voltage, the divider
        /// current is (3.3 - v) / 4700, and R = v / current. Example: 2048 counts gives 1.65 V, so
        /// R = 4700 ohms. At 4096 counts the current is zero and the resistance becomes positive
        /// infinity.
        /// </summary>
        private static double CountToResistance(int counts)
        {
            double inputVoltage = 3.3;
            double adcVoltage = inputVoltage * (double)counts / 4096;
            double conductionRate = (3.3 - adcVoltage) / 4700;
            double resistance = adcVoltage / conductionRate;
            return resistance;
        }

        /// <summary>
        /// Beta equation with B = 3435 and 10 kohm at 298 K, converted to Celsius by subtracting
        /// 273. Example: 10000 ohms gives 298 K, which is 25 °C. 4700 ohms gives ln(0.47)/3435 +
        /// 1/298 ≈ 0.0031359, so about 318.9 K, which is about 45.9 °C.
        /// </summary>
        private static double ResistanceToTemperature(double resistance)
        {
            double temperature = 1/(Math.Log(resistance / 10000)/3435 + 1/298.0) - 273;
            return temperature;
        }

        /// <summary>
        /// Converts a count to a temperature in degrees celsius.
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static double CountToTemperature(int count)
        {
            // Chains the two steps: counts to ohms, then ohms to °C.
            return ResistanceToTemperature(CountToResistance(count));
        }
    }

    /// <summary>
    /// A convenient object for storing voltage calibration data.
    /// </summary>
    [Serializable]
    public class VoltageCalibrationElement
    {
        /// <summary>
        /// Count applied during calibration. LoadCalibrationTable sorts entries by this value.
        /// </summary>
        public int CountValue;
        /// <summary>
        /// Measured voltage per channel at CountValue, indexed by channel number.
        /// GetCalibratedCounts reads entry [channelIndex], so each list must cover every channel it
        /// is asked about, up to index 15.
        /// </summary>
        public List<double> ChannelVoltages;
    }

    /// <summary>
    /// Arguments for the event raised by the board when it returns
    /// temperatures that are out of operating ranges. Contains the
    /// temperatures and associated counts that caused the error.
    /// </summary>
    public class TemperatureRangeErrorEventArgs : EventArgs
    {
        public double[] Temperatures = null;
        public byte[] AdcCounts = null;

        /// <summary>
        /// Stores the caller's array references as they are; the arrays are not copied.
        /// </summary>
        public TemperatureRangeErrorEventArgs(double[] temps, byte[] counts)
        {
            Temperatures = temps;
            AdcCounts = counts;
        }
    }

    /// <summary>
    /// Used to control the voltages and read back the temperature of the heads in the T600.
    /// There is only one instance of the measured board in the printer.
    /// </summary>
    public class T660VoltageController
    {
        /// <summary>
        /// Cast to byte and passed as the request code to the parent's control-transfer methods.
        /// </summary>
        private enum VendorRequestCodes
        {
            SetHeadVoltage = 0xC0,
            GetHeadVoltage = 0xC1,
            SetHeadVoltageCounts = 0xC2,
        }

        /// <summary>
        /// Sixteen channels at two bytes each give the 32-byte voltage and temperature halves used
        /// throughout. Channels 0-11 are heads and 15 is V39. The uniform setters leave channels
        /// 12-14 at zero counts.
        /// </summary>
        public const int ChannelCount = 16;
        public const int V39Channel = 15;
        public const int HeadChannelCount = 12;

        /// <summary>
        /// Bit values OR'd into activePowerChannels and written as a whole byte to
        /// powerEnableRegister.
        /// </summary>
        [FlagsAttribute]
        public enum PowerChannels
        {
            Head0 = 1 << 0,
            Head1 = 1 << 1,
            Head2 = 1 << 2,
            Head3 = 1 << 3,
            Head4 = 1 << 4,
            Head5 = 1 << 5,
            V39 = 1 << 6,
        }

        private const byte powerEnableRegister = 24;

        private UsbFpgaCore parent;
        private object voltageSyncLock = new object(); // mutex
        public object carriageSyncLock = new object(); // mutex for the parent carriage controller

        /// <summary>
        /// isPowerOn becomes true only after a PowerOn whose final enable succeeds, and is cleared
        /// by PowerOff. activePowerChannels is the software copy of the enable register, and every
        /// enable or disable writes all eight bits from it.
        /// </summary>
        private bool isPowerOn;
        private byte activePowerChannels;

        /// <summary>
        /// Stays null until LoadCalibrationTable is called, which makes GetCalibratedCounts use the
        /// uncalibrated formula. targetVoltages is replaced by each SetVoltage call and set to null
        /// by PowerOff.
        /// </summary>
        private List<VoltageCalibrationElement> channelCalibrations = null;
        private List<double> targetVoltages;

        /// <summary>
        /// Event for when a temperature returned from the board is out of range. 
        /// </summary>
        public GenericEventHandler<TemperatureRangeErrorEventArgs> TemperatureOutOfRangeErrorEvent;
        public event EventHandler NoAdcResponseEvent;
        public event EventHandler BadAdcResponseEvent;

        internal T660VoltageController(UsbFpgaCore parent)
        {
            this.parent = parent;
            isPowerOn = false;
            activePowerChannels = 0;
            targetVoltages = new List<double>();
        }

        /// <summary>
        /// Loads the calibration table, sorted by descending count value.
        /// </summary>
        /// <param name="calibrationList"></param>
        public void LoadCalibrationTable(List<VoltageCalibrationElement> calibrationList)
        {
            if (calibrationList == null)
                throw new ArgumentException("The calibration table is invalid or corrupt.");
            // Copies the list so the caller's order is left alone. The comparer e2 - e1 sorts by
            // descending count: for counts 100 and 3000 it returns a positive value, which puts
            // 3000 first.
            channelCalibrations = new List<VoltageCalibrationElement>(calibrationList);
            channelCalibrations.Sort((VoltageCalibrationElement e1, VoltageCalibrationElement e2) =>
            {
                return e2.CountValue - e1.CountValue;
            });
        }

        /// <summary>
        /// Pulled directly from the calibration spreadsheet.
        /// </summary>
        /// <param name="voltage"></param>
        /// <returns></returns>
        private int CountsFromVoltage(double voltage)
        {
            // Scales the voltage by the 4700/(4700+100000) divider, then to 12-bit counts against
            // a 2.5 V full scale, truncating. Example: 24 V gives 1.0774 V at the ADC, times 4096
            // / 2.5, which is 1765.2, so 1765.
            double adcFsv = 2.5;    // resistor divider setting for head heater wires (set in the low deposit hardware mod)
            double conductionRate = (voltage * 4700) / (4700 + 100000);
            int counts = (int)(((conductionRate * 4096) / adcFsv));
            return counts;
        }

        /// <summary>
        /// Pulled directly from the calibration spreadsheet.
        /// </summary>
        /// <param name="counts"></param>
        /// <returns></returns>
        private double VoltageFromCounts(int counts)
        {
            double adcFsv = 2.5;    // resistor divider setting for head heater wires (set in the low deposit hardware mod)
            // Inverse of CountsFromVoltage, but divides by 4095 rather than 4096. Example: 1765
            // counts gives 1.07753 V at the ADC, times 104700/4700, which is about 24.004 V.
            double adcVoltage = (adcFsv * counts) / 4095;
            double voltage = adcVoltage * (100000 + 4700) / 4700;
            return voltage;
        }

        private double[] VoltageFromBytes(byte[] buffer)
        {
            int counts;
            double[] counters = new double[buffer.Length / 2];

            // Pairs are high byte first, so bytes 0x06 0xE5 give 1765. The 32-byte half from
            // GetADCCounts yields 16 values. An odd-length buffer would read past its end at i +
            // 1.
            for (int i = 0; i < buffer.Length; i += 2)
            {
                counts = (buffer[i] << 8) + buffer[i + 1];
                counters[i / 2] = VoltageFromCounts(counts);
            }
            return counters;
        }

        private double[] TemperatureFromBytes(byte[] buffer)
        {
            int counts;
            double[] temps = new double[buffer.Length / 2];

            // Uses the same high-byte-first pairing as VoltageFromBytes, but feeds the counts to
            // the thermistor lookup instead of the divider formula.
            for (int i = 0; i < buffer.Length; i += 2)
            {
                counts = (buffer[i] << 8) + buffer[i + 1];
                temps[i / 2] = VoltageControllerTemperatureResistanceLookup.CountToTemperature(counts);
            }
            return temps;
        }

        private byte[] BytesFromVoltage(double[] voltages)
        {
            int counts;
            // Writes each count as two bytes, high byte first. Only the low 16 bits of each count
            // are kept.
            byte[] buffer = new byte[voltages.Length * 2];
            for (int i = 0; i < voltages.Length; i++)
            {
                counts = CountsFromVoltage(voltages[i]);
                buffer[2 * i] = (byte)((counts & 0xFF00) >> 8);
                buffer[2 * i + 1] = (byte)((counts & 0x00FF) >> 0);
            }
            return buffer;
        }

        /// <summary>
        /// Sets the voltage count for each individual channel.
        /// </summary>
        /// <param name="counts"></param>
        /// <returns></returns>
        public bool SetVoltageCounts(int[] counts)
        {
            // Expects at least ChannelCount entries in counts; a shorter array throws
            // IndexOutOfRangeException. The 32-byte big-endian buffer is sent as a write with
            // value and index 0, and the method returns the parent's success flag.
            byte[] headVoltages = new byte[ChannelCount * 2];

            for (int i = 0; i < ChannelCount; i++)
            {
                headVoltages[2 * i]     = (byte)((counts[i] & 0xFF00) >> 8);
                headVoltages[2 * i + 1] = (byte)((counts[i] & 0x00FF) >> 0);
            }
            return parent.SendControlCodeWrite(headVoltages, (byte)VendorRequestCodes.SetHeadVoltageCounts, 0, 0);
        }

        /// <summary>
        /// Sets all head voltages to one count and the V39 to another.
        /// (Recommended use).
        /// </summary>
        /// <param name="counts"></param>
        /// <returns></returns>
        public bool SetVoltageCounts(int counts, int v39Counts)
        {
            // Channels 12-14 match neither branch, so their bytes stay zero.
            byte[] headVoltages = new byte[ChannelCount * 2];

            for (int i = 0; i < ChannelCount; i++)
            {
                if (i < HeadChannelCount)
                {
                    headVoltages[2 * i] = (byte)((counts & 0xFF00) >> 8);
                    headVoltages[2 * i + 1] = (byte)((counts & 0x00FF) >> 0);
                }
                else if (i == V39Channel)
                {
                    headVoltages[2 * i] = (byte)((v39Counts & 0xFF00) >> 8);
                    headVoltages[2 * i + 1] = (byte)((v39Counts & 0x00FF) >> 0);
                }
            }
            return parent.SendControlCodeWrite(headVoltages, (byte)VendorRequestCodes.SetHeadVoltageCounts, 0, 0);
        }

        /// <summary>
        /// Sets all head voltages to one value, and the V39 to another.
        /// (Recommended use).
        /// </summary>
        /// <param name="voltage"></param>
        /// <returns></returns>
        public bool SetVoltage(double voltage, double v39Voltage)
        {
            // Uses the fixed divider formula, not the calibration table, and applies no clamp.
            // targetVoltages records the head voltage for all 16 entries, including 12-14, which
            // are sent as zero counts. Entry 15 is then overwritten with the V39 value.
            int[] counts = new int[ChannelCount];
            for (int i = 0; i < ChannelCount; i++)
            {
                if (i < HeadChannelCount)
                {
                    counts[i] = CountsFromVoltage(voltage);
                }
                else if (i == V39Channel)
                {
                    counts[i] = CountsFromVoltage(v39Voltage);
                }
            }
            targetVoltages = new List<double>();
            for (int i = 0; i < T660VoltageController.ChannelCount; i++)
            {
                targetVoltages.Add(voltage);
            }
            targetVoltages[T660VoltageController.V39Channel] = v39Voltage;

            return SetVoltageCounts(counts);
        }

        /// <summary>
        /// Sets a voltage for each individual channel.
        /// </summary>
        /// <param name="voltages"></param>
        /// <returns></returns>
        public bool SetVoltage(double[] voltages)
        {
            int[] counts = new int[ChannelCount];
            // Head channels are capped at 31.1 V by writing into the caller's array, so the caller
            // sees the capped values. Channels beyond voltages.Length are sent as zero counts.
            // Entries past index 15 are ignored for counts but kept in targetVoltages.
            double maximumEmVoltage = 31.1;

            for (int i = 0; i < ChannelCount && i < voltages.Length; i++)
            {
                if (i != V39Channel && voltages[i] > maximumEmVoltage)
                    voltages[i] = maximumEmVoltage;
            }
            for (int i = 0; i < ChannelCount && i < voltages.Length; i++)
            {
                counts[i] = GetCalibratedCounts(voltages[i], i);
            }
            targetVoltages = new List<double>(voltages);
            return SetVoltageCounts(counts);
        }

        /// <summary>
        /// Scans the table in its sorted order for the first entry whose channel voltage exceeds
        /// the target, then interpolates linearly between that entry and the one before it. If the
        /// first entry already exceeds the target, or none does, deltaIndex stays 0 and the first
        /// entry's count is used unchanged. Example: entries {3000 counts at 10 V, 2000 at 20 V}
        /// and a 15 V target. The match is at i = 1, slope = -1000/10 = -100, intercept = 2000 +
        /// 2000 = 4000, so the count is 2500. An empty, non-null table throws when entry 0 is
        /// indexed.
        /// </summary>
        private int GetCalibratedCounts(double voltage, int channelIndex)
        {
            int deltaIndex = 0;
            int baseCalibrationIndex = 0;
            int count = 4095;

            if(channelCalibrations == null)
                return CountsFromVoltage(voltage);

            for (int i = 0; i < channelCalibrations.Count; i++)
            {
                if(channelCalibrations[i].ChannelVoltages[channelIndex] > voltage)
                {
                    deltaIndex = i;
                    baseCalibrationIndex = i - 1;
                    break;
                }
            }

            if (deltaIndex == 0)
                count = channelCalibrations[deltaIndex].CountValue;
            else
            {
                int baseCounts = channelCalibrations[baseCalibrationIndex].CountValue;
                int deltaCounts = channelCalibrations[deltaIndex].CountValue;
                double baseVoltage = channelCalibrations[baseCalibrationIndex].ChannelVoltages[channelIndex];
                double deltaVoltage = channelCalibrations[deltaIndex].ChannelVoltages[channelIndex];

                double slope = (deltaCounts - baseCounts) / (deltaVoltage - baseVoltage);
                double yIntercept = deltaCounts - slope * deltaVoltage;

                count = (int)(slope * voltage + yIntercept);
            }
            // The V39 count is then multiplied by 17926/47816 and truncated.
            if (channelIndex == V39Channel)
            {
                double v39Calibration = 17926D / 47816;
                count = (int)(count * v39Calibration);
            }
            return count;
        }

        public bool GetADCCounts(out byte[] voltageBuffer, out byte[] temperatureBuffer, out int bytesRead)
        {
            bool result = false;
            // Prefilled with 0xFF, so any byte the transfer does not write reads back as 0xFF. Up
            // to three reads are made, stopping once a read succeeds with a positive byte count.
            // The first 32 bytes become the voltage half and the last 32 the temperature half.
            // Both halves are copied even after a failed attempt.
            byte[] buffer = new byte[32 * 2];
            voltageBuffer = new byte[32];
            temperatureBuffer = new byte[32];
            for(int i = 0; i < buffer.Length; i++)
                buffer[i] = 0xFF;
            bytesRead = 0;
            for(int i = 0; i < 3 && (!result || bytesRead <= 0); i++)
            {
                result = parent.SendControlCodeEx(buffer, (byte)VendorRequestCodes.GetHeadVoltage, 0, 0, ref bytesRead);
                Array.Copy(buffer, 0, voltageBuffer, 0, 32);
                Array.Copy(buffer, 32, temperatureBuffer, 0, 32);
                Thread.Sleep(1);
            }
            return result;
        }

        /// <summary>
        /// Converts the raw ADC counts from a given fpga chain to voltages.
        /// Returns true on a stable operation.
        /// </summary>
        /// <param name="voltages"></param>
        /// <returns></returns>
        public bool GetADCReading(out double[] voltages, out double[] temperatures)
        {
            byte[] voltageBuffer;
            byte[] temperatureBuffer;
            int bytesRead;
            // The arrays are converted and returned even after a failure, so on failure they hold
            // whatever the 0xFF-filled or partial buffer decodes to. A failed transfer raises
            // NoAdcResponseEvent. A zero byte count raises BadAdcResponseEvent.
            bool success = GetADCCounts(out voltageBuffer, out temperatureBuffer, out bytesRead);
            if(!success)
                NoAdcResponseEvent.Fire(this);
            else if(bytesRead <= 0)
                BadAdcResponseEvent.Fire(this);
            voltages = VoltageFromBytes(voltageBuffer);
            temperatures = TemperatureFromBytes(temperatureBuffer);
            return success;
        }

        public double[] GetVoltages()
        {
            byte[] voltageBuffer;
            byte[] temperatureBuffer;
            double[] voltages;
            int bytesRead;
            // Unlike GetADCReading, returns null after raising either event.
            bool success = GetADCCounts(out voltageBuffer, out temperatureBuffer, out bytesRead);
            if(!success)
            {
                NoAdcResponseEvent.Fire(this);
                return null;
            }
            if(bytesRead <= 0)
            {
                BadAdcResponseEvent.Fire(this);
                return null;
            }
            voltages = VoltageFromBytes(voltageBuffer);
            return voltages;
        }

        public List<double> GetTargetVoltages()
        {
            // Returns the live list, not a copy. It is null after PowerOff until the next
            // SetVoltage.
            return targetVoltages;
        }

        public double[] GetTemperatures()
        {
            byte[] voltageBuffer;
            byte[] temperatureBuffer;
            double[] temperatures;
            bool success;
            int bytesRead;
            // Converts before checking for failure. On failure that result is discarded and null
            // is returned.
            success = GetADCCounts(out voltageBuffer, out temperatureBuffer, out bytesRead);
            temperatures = TemperatureFromBytes(temperatureBuffer);
            if(!success)
            {
                NoAdcResponseEvent.Fire(this);
                return null;
            }
            if(bytesRead <= 0)
            {
                BadAdcResponseEvent.Fire(this);
                return null;
            }
            return temperatures;
        }

        public byte[] GetTemperatureCounts()
        {
            byte[] voltageBuffer;
            byte[] temperatureBuffer;
            bool success;
            int bytesRead;
            // Returns the raw 32 temperature bytes, high byte first, whether or not the read
            // succeeded. Events are raised as in GetADCReading.
            success = GetADCCounts(out voltageBuffer, out temperatureBuffer, out bytesRead);
            if(!success)
                NoAdcResponseEvent.Fire(this);
            else if(bytesRead <= 0)
                BadAdcResponseEvent.Fire(this);
            return temperatureBuffer;
        }

        public bool PowerOn()
        {
            bool success;

            lock (voltageSyncLock)
            {
                // If power is already on, returns true without touching the register. Otherwise
                // V39 is enabled first, with a 100 ms pause, then heads 0-5 with 10 ms between
                // each. success is overwritten by each call, so only the Head5 write decides the
                // result and whether isPowerOn is set.
                if (isPowerOn == false)
                {
                    success = PowerEnable(PowerChannels.V39);
                    Thread.Sleep(100);
                    success = PowerEnable(PowerChannels.Head0);
                    Thread.Sleep(10);
                    success = PowerEnable(PowerChannels.Head1);
                    Thread.Sleep(10);
                    success = PowerEnable(PowerChannels.Head2);
                    Thread.Sleep(10);
                    success = PowerEnable(PowerChannels.Head3);
                    Thread.Sleep(10);
                    success = PowerEnable(PowerChannels.Head4);
                    Thread.Sleep(10);
                    success = PowerEnable(PowerChannels.Head5);
                    Thread.Sleep(10);
                    if (success == false)
                        return false;
                    isPowerOn = true;

                    return true;
                }
                else
                    return true;
            }
        }
        public void PowerOff()
        {
            lock (voltageSyncLock)
            {
                // Sends zero counts to the heads and a 39 V V39 setting before any channel is
                // switched off. The heads are then disabled in order, and after 100 ms V39 is
                // switched off last, reversing PowerOn. This runs even when power is already off.
                // The targetVoltages list set by SetVoltage is then replaced with null.
                SetVoltage(0, 39); // only voltage setting method that is independent of hardware limitations
                PowerDisable(PowerChannels.Head0);
                Thread.Sleep(10);
                PowerDisable(PowerChannels.Head1);
                Thread.Sleep(10);
                PowerDisable(PowerChannels.Head2);
                Thread.Sleep(10);
                PowerDisable(PowerChannels.Head3);
                Thread.Sleep(10);
                PowerDisable(PowerChannels.Head4);
                Thread.Sleep(10);
                PowerDisable(PowerChannels.Head5);
                Thread.Sleep(100);
                PowerDisable(PowerChannels.V39);
                Thread.Sleep(10);
                isPowerOn = false;
                targetVoltages = null;
            }
        }

        public bool PowerEnable(PowerChannels channel)
        {
            return PowerEnable((byte)channel);
        }

        public bool PowerEnable(byte channel)
        {
            // The cache is updated before the write, so it keeps the new bit even if the register
            // load fails. The byte overload accepts any bit pattern, not only PowerChannels
            // values.
            activePowerChannels |= channel;
            return parent.LoadFpgaRegister(powerEnableRegister, activePowerChannels);
        }

        public bool PowerDisable(PowerChannels channel)
        {
            return PowerDisable((byte)channel);
        }

        public bool PowerDisable(byte channel)
        {
            // Clears the given bits with a complement mask and rewrites the whole register from
            // the cache.
            activePowerChannels &= (byte)~channel;
            return parent.LoadFpgaRegister(powerEnableRegister, activePowerChannels);
        }

        public bool IsPowerOn
        {
            // Reflects only this object's bookkeeping; the register is not read back.
            get { return isPowerOn; }
        }
    }
}
