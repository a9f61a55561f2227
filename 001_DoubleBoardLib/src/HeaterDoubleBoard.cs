/*
 * Drives a heater control board over the XpressTransport USB link. It reads thermistor counts,
 * heater duty cycles, pump and fan state and ink float bits, and it writes PID heater and supply
 * settings, heater enables and single outputs. Every operation builds one message tagged with this
 * board's opcode and exchanges it through SendReceiveMessage while holding heaterSyncLock, then
 * casts the reply to the expected message type. GetDataResponse becomes BoardData, whose setpoints
 * pass through TemperatureResistanceLookup and whose ink-low word is wrapped as FloatData.
 * Convenience methods such as TurnOnFan and TurnOnHeaters reduce to SetOutput or SetHeatersEnable.
 */
using System;
using VeltaDex.USB;
using System.Runtime.InteropServices;


namespace DoubleBoardLib
{
    public class HeaterDoubleBoard : VeltaDex.USB.XpressTransportDevice
    {
        #region Data Structures
        /// <summary>
        /// Output indexes on the heater board
        /// </summary>
        protected enum OutputIndex : int
        {
            InkHeater0 = 0,
            InkHeater1 = 1,
            WaterHeater0 = 2,
            WaterHeater1 = 3,
            Pump = 4,
            Fan = 5
        }

        /// <summary>
        /// Eight thermistor counts followed by a reference channel, packed as 18 bytes in this
        /// order. This struct is embedded as the first payload field of GetDataResponse.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ADCReading
        {
            public Int16 Therm0;
            public Int16 Therm1;
            public Int16 Therm2;
            public Int16 Therm3;
            public Int16 Therm4;
            public Int16 Therm5;
            public Int16 Therm6;
            public Int16 Therm7;
            public Int16 Ref24v;
        }

        /// <summary>
        /// Invalid is returned only for bit positions 16 and above. Wet is ink at the float
        /// (UNCOVERED, Ok); Dry is ink low (COVERED, Low, LOW), as the tank logic reads them.
        /// </summary>
        public enum FloatStatus
        {
            Invalid = 0x00,
            Wet = 0x01,
            Dry = 0x02,
            /// <summary>
            /// The aliases share the numeric values of Wet and Dry, so a comparison against either
            /// name gives the same result.
            /// </summary>
            UNCOVERED = Wet,
            Ok = Wet,
            COVERED = Dry,
            Low = Dry,
            LOW = Dry,
        }

        /// <summary>
        /// Packs to nine bytes: two Int16 fields, three single-byte gains, then ILimit. Because
        /// they are bytes, Kp, Ki and Kd each range from 0 to 255.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PIDSetting
        {
            public Int16 RunCycle;
            public Int16 Target;
            public byte Kp;
            public byte Ki;
            public byte Kd;
            public Int16 ILimit;

            /// <summary>
            /// Copies each field into a new value. HeaterConfig.Clone and SupplyConfig.Clone call
            /// this for every nested setting.
            /// </summary>
            public PIDSetting Clone()
            {
                PIDSetting setting = new PIDSetting();
                setting.RunCycle = RunCycle;
                setting.ILimit = ILimit;
                setting.Kd = Kd;
                setting.Ki = Ki;
                setting.Kp = Kp;
                setting.Target = Target;

                return setting;
            }
        }

        /// <summary>
        /// A cutoff followed by four PIDSetting blocks in fixed order, for 2 + 4 × 9 = 38 packed
        /// bytes. The field order is the wire order used by both heater config messages.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HeaterConfig
        {
            public Int16 HeaterCutoff;
            public PIDSetting InkHeater0;
            public PIDSetting InkHeater1;
            public PIDSetting WaterHeater0;
            public PIDSetting WaterHeater1;

            public HeaterConfig(Int16 heaterCutoff, PIDSetting inkHeater0, PIDSetting inkHeater1, PIDSetting waterHeater0, PIDSetting waterHeater1)
            {
                HeaterCutoff = heaterCutoff;
                InkHeater0 = inkHeater0;
                InkHeater1 = inkHeater1;
                WaterHeater0 = waterHeater0;
                WaterHeater1 = waterHeater1;
            }
            public HeaterConfig Clone()
            {
                HeaterConfig config = new HeaterConfig();
                config.HeaterCutoff = HeaterCutoff;
                config.InkHeater0 = InkHeater0.Clone();
                config.InkHeater1 = InkHeater1.Clone();
                config.WaterHeater0 = WaterHeater0.Clone();
                config.WaterHeater1 = WaterHeater1.Clone();
                return config;
            }
        }

        /// <summary>
        /// Each supply's offset sits directly before its own PID block, so the packed layout is 2 +
        /// 9 + 2 + 9 = 22 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SupplyConfig
        {
            public Int16 Supply0HeaterOffset;
            public PIDSetting Supply0;
            public Int16 Supply1HeaterOffset;
            public PIDSetting Supply1;

            public SupplyConfig(Int16 supply0Offset, PIDSetting supply0Setting, Int16 supply1Offset, PIDSetting supply1Setting)
            {
                Supply0HeaterOffset = supply0Offset;
                Supply0 = supply0Setting;
                Supply1HeaterOffset = supply1Offset;
                Supply1 = supply1Setting;
            }

            public SupplyConfig Clone()
            {
                SupplyConfig config = new SupplyConfig();
                config.Supply0HeaterOffset = Supply0HeaterOffset;
                config.Supply0 = Supply0.Clone();
                config.Supply1HeaterOffset = Supply1HeaterOffset;
                config.Supply1 = Supply1.Clone();
                return config;
            }
        }

        /// <summary>
        /// One byte per heater, four bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct HeaterEnable
        {
            public byte InkHeater0;
            public byte InkHeater1;
            public byte WaterHeater0;
            public byte WaterHeater1;


            /// <summary>
            /// Each boolean becomes exactly 1 or 0, so only those two byte values are ever sent.
            /// </summary>
            public HeaterEnable(bool ink0, bool ink1, bool water0, bool water1)
            {
                if (ink0)
                    InkHeater0 = 1;
                else InkHeater0 = 0;

                if (ink1)
                    InkHeater1 = 1;
                else InkHeater1 = 0;

                if (water0)
                    WaterHeater0 = 1;
                else WaterHeater0 = 0;

                if (water1)
                    WaterHeater1 = 1;
                else WaterHeater1 = 0;
            }
        }

        /// <summary>
        /// Temperatures of the head warmers
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct HeadTemp
        {
            public Int16 Temp0;
            public Int16 Temp1;
        }
        #endregion
        #region Messages

        /// <summary>
        /// Carries the four heater enable bytes. The parameterless constructor leaves every heater
        /// at 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class EnableHeatersMessage : VeltaDex.USB.XpressMessage
        {
            public HeaterEnable Heaters;
            public EnableHeatersMessage()
                : base((byte)OpCode.SetEnables, USB_MSG_SIZE)
            { }

            public EnableHeatersMessage(HeaterEnable heaterEnable)
                : base((byte)OpCode.SetEnables, USB_MSG_SIZE)
            {
                Heaters = heaterEnable;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetFilterCountMessage : VeltaDex.USB.XpressMessage
        {
            public byte FilterCount;

            public SetFilterCountMessage()
                : base((byte)OpCode.SetFilterCount, USB_MSG_SIZE)
            { }

            public SetFilterCountMessage(byte filterCount)
                : base((byte)OpCode.SetFilterCount, USB_MSG_SIZE)
            {
                FilterCount = filterCount;
            }
        }

        /// <summary>
        /// Used as both request and reply by GetFilterCounts, which reads FilterCount from the
        /// returned instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetFilterCountMessage : VeltaDex.USB.XpressMessage
        {
            public byte FilterCount;
            public GetFilterCountMessage()
                : base((byte)OpCode.GetFilterCount, USB_MSG_SIZE)
            { }
        }

        /// <summary>
        /// The constructor with a config copies the whole 38-byte HeaterConfig into the message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetHeaterConfigMessage : VeltaDex.USB.XpressMessage
        {
            public HeaterConfig Config;

            public SetHeaterConfigMessage()
                : base((byte)OpCode.SetHeaterConfig, USB_MSG_SIZE)
            { }

            public SetHeaterConfigMessage(HeaterConfig config)
                : base((byte)OpCode.SetHeaterConfig, USB_MSG_SIZE)
            {
                Config = config;
            }
        }

        /// <summary>
        /// Sent empty by GetHeaterConfigs; the returned instance's Config holds the board's
        /// settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetHeaterConfigMessage : VeltaDex.USB.XpressMessage
        {
            public HeaterConfig Config;
            public GetHeaterConfigMessage()
                : base((byte)OpCode.GetHeaterConfig, USB_MSG_SIZE)
            { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetSupplyConfigMessage : VeltaDex.USB.XpressMessage
        {
            public SupplyConfig Config;

            public SetSupplyConfigMessage()
                : base((byte)OpCode.SetSupplyConfig, USB_MSG_SIZE)
            { }

            public SetSupplyConfigMessage(SupplyConfig config)
                : base((byte)OpCode.SetSupplyConfig, USB_MSG_SIZE)
            {
                Config = config;
            }
        }

        /// <summary>
        /// Sent empty by GetSupplyConfigs; the returned instance's Config holds the board's supply
        /// settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetSupplyConfigMessage : VeltaDex.USB.XpressMessage
        {
            public SupplyConfig Config;
            public GetSupplyConfigMessage()
                : base((byte)OpCode.GetSupplyConfig, USB_MSG_SIZE)
            { }
        }

        /// <summary>
        /// Index selects an output by its OutputIndex value, and Output carries the level. The
        /// shown callers pass only 0 or 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetOutputMessage : VeltaDex.USB.XpressMessage
        {
            public byte Index;
            public byte Output;
            public SetOutputMessage()
                : base((byte)OpCode.SetOutput, USB_MSG_SIZE)
            { }


            public SetOutputMessage(byte index, byte output)
                : base((byte)OpCode.SetOutput, USB_MSG_SIZE)
            {
                Index = index;
                Output = output;
            }
        }

        /// <summary>
        /// Besides requesting data, this carries the two head temperatures to the board, already
        /// converted to counts by GetBoardData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataMessage : VeltaDex.USB.XpressMessage
        {
            public HeadTemp HeadTemps;
            public GetDataMessage()
                : base((byte)OpCode.GetData, USB_MSG_SIZE)
            { }
        }

        /// <summary>
        /// Raw reply payload: the readings, six duty bytes, pump and fan flags as bytes, an error
        /// byte, two setpoints as counts, and a 16-bit word of ink-low bits that FloatData decodes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class GetDataResponse : VeltaDex.USB.XpressMessage
        {
            public ADCReading ADCReading;
            public byte Heater0Duty;
            public byte Heater1Duty;
            public byte Heater2Duty;
            public byte Heater3Duty;
            public byte Heater4Duty;
            public byte Heater5Duty;
            public byte PumpOn;
            public byte FanOn;
            public byte ADCError;
            public Int16 WaterHeater0SetPoint;
            public Int16 WaterHeater1SetPoint;
            public UInt16 InkLowStatus;
            public GetDataResponse()
                : base((byte)OpCode.GetData, USB_MSG_SIZE)
            { }

        }
        #endregion
        #region Public Data Structures
        //----------------------------------------------------------------------------------
        public struct FloatData
        {
            /// <summary>
            /// The ink-low word from the reply; bit N gives the state of float N.
            /// </summary>
            private UInt16 floatBits;

            internal FloatData(UInt16 bits)
            {
                floatBits = bits;
            }

            /// <summary>
            /// A set bit means Dry and a clear bit means Wet. Positions 16 and up return Invalid
            /// because the word has only 16 bits. For bits 0x0005, index 2 masks 0x0004, which is
            /// non-zero, so it gives Dry; index 1 masks 0x0002, and 0x0002 &amp; 0x0005 = 0, so it
            /// gives Wet.
            /// </summary>
            private FloatStatus GetFloatSet(int floatBit)
            {
                // A negative index passes this check. C# uses only the low five bits of an int
                // shift count, so -20 tests bit 12, and -1 tests bit 31, which a 16-bit word never
                // has set, so it gives Wet.
                if (floatBit < 16)
                {
                    if ((floatBits & (1 << floatBit)) > 0)
                        return FloatStatus.Dry;
                    else return FloatStatus.Wet;

                }
                else return FloatStatus.Invalid;
            }

            public FloatStatus this[int index]
            {
                get
                {
                    return GetFloatSet(index);
                }
            }
        }
        //----------------------------------------------------------------------------------

        public struct BoardData
        {
            public ADCReading ADCReading;
            public byte Heater0Duty;
            public byte Heater1Duty;
            public byte Heater2Duty;
            public byte Heater3Duty;
            public byte Heater4Duty;
            public byte Heater5Duty;
            public bool PumpOn;
            public bool FanOn;
            public byte ADCError;
            public double WaterHeater0SetPoint;
            public double WaterHeater1SetPoint;
            private FloatData floats;

            /// <summary>
            /// Copies the reply field by field and turns any non-zero pump or fan byte into true.
            /// Both setpoint counts are converted to temperatures through
            /// TemperatureResistanceLookup; the duty and error bytes stay raw.
            /// </summary>
            internal BoardData(GetDataResponse data)
            {
                ADCReading = data.ADCReading;
                Heater0Duty = data.Heater0Duty;
                Heater1Duty = data.Heater1Duty;
                Heater2Duty = data.Heater2Duty;
                Heater3Duty = data.Heater3Duty;
                Heater4Duty = data.Heater4Duty;
                Heater5Duty = data.Heater5Duty;
                PumpOn = (data.PumpOn > 0);
                FanOn = (data.FanOn > 0);
                ADCError = data.ADCError;
                WaterHeater0SetPoint = TemperatureResistanceLookup.CountToTemperature(data.WaterHeater0SetPoint);
                WaterHeater1SetPoint = TemperatureResistanceLookup.CountToTemperature(data.WaterHeater1SetPoint);
                floats = new FloatData(data.InkLowStatus );
                
            }

            /// <summary>
            /// Exposes the float bits read-only. Index it with a bit position to get Wet, Dry or
            /// Invalid.
            /// </summary>
            public FloatData Floats { get { return floats; } }
        }

        #endregion
        /// <summary>
        /// This numbering is specific to the heater board and is cast to a byte when each message
        /// is constructed.
        /// </summary>
        protected enum OpCode : int
        {
            NoMessage = 0,
            UsbCommTest = 0x01,
            SetFilterCount = 0x02,
            SetHeaterConfig = 0x03,
            SetSupplyConfig = 0x04,
            GetFilterCount = 0x05,
            GetHeaterConfig = 0x06,
            GetSupplyConfig = 0x07,
            GetData = 0x08,
            SetOutput = 0x09,
            SetEnables = 0x0a,
        }

        /// <summary>
        /// Every message in this class is constructed with this size.
        /// </summary>
        protected const Byte USB_MSG_SIZE = 64;
        /// <summary>
        /// Held around each SendReceiveMessage call, so exchanges on one instance happen one at a
        /// time.
        /// </summary>
        protected readonly object heaterSyncLock = new object();
        /// <summary>
        /// Cutoff count used by the SetHeaterConfigs overload that takes no cutoff argument.
        /// </summary>
        protected const Int16 heaterCutOffLimit = 314;

        public HeaterDoubleBoard()
        {

        }

        /// <summary>
        /// Returns null when no reply object comes back; otherwise returns the FilterCount byte
        /// from the reply.
        /// </summary>
        public byte? GetFilterCounts()
        {
            GetFilterCountMessage request = new GetFilterCountMessage();
            lock (heaterSyncLock)
            {
                request = (GetFilterCountMessage)this.SendReceiveMessage(request, typeof(GetFilterCountMessage));
            }
            if (request == null)
                return null;

            return request.FilterCount;

        }

        /// <summary>
        /// Both head temperatures are converted to counts and written into the request inside the
        /// lock. The reply is then wrapped as BoardData, and a null reply gives a null result.
        /// </summary>
        public BoardData? GetBoardData(int headTemp0, int headTemp1)
        {
            GetDataMessage request = new GetDataMessage();
            GetDataResponse response = null;

            lock (heaterSyncLock)
            {
                request.HeadTemps.Temp0 = TemperatureResistanceLookup.TemperatureToCount(headTemp0);
                request.HeadTemps.Temp1 = TemperatureResistanceLookup.TemperatureToCount(headTemp1);
                response = (GetDataResponse)this.SendReceiveMessage(request, typeof(GetDataResponse));

                if (response == null)
                    return null;

                return new BoardData(response);
            }

        }


        /// <summary>
        /// Sends one output index and one level in a single message; the pump and fan methods all
        /// go through this.
        /// </summary>
        protected bool SetOutput(byte index, byte output)
        {
            SetOutputMessage cmd = new SetOutputMessage(index, output);
            lock (heaterSyncLock)
            {
                cmd = (SetOutputMessage)this.SendReceiveMessage(cmd, typeof(SetOutputMessage));
            }

            if (cmd == null)
                return true;
            else return false;
        }

        public bool TurnOnWaterPump()
        {
            return this.SetOutput((byte)OutputIndex.Pump, 1);
        }

        public bool TurnOffWaterPump()
        {
            return this.SetOutput((byte)OutputIndex.Pump, 0);
        }

        public bool TurnOnFan()
        {
            return this.SetOutput((byte)OutputIndex.Fan, 1);
        }

        public bool TurnOffFan()
        {
            return this.SetOutput((byte)OutputIndex.Fan, 0);
        }

        /// <summary>
        /// The four booleans are packed into one HeaterEnable, so all heaters are set together in
        /// one message. TurnOnHeaters and TurnOffHeaters pass the same value for every heater.
        /// </summary>
        public bool SetHeatersEnable(bool inkHeater0, bool inkHeater1, bool waterHeater0, bool waterHeater1)
        {
            HeaterEnable enables = new HeaterEnable(inkHeater0, inkHeater1, waterHeater0, waterHeater1);
            EnableHeatersMessage cmd = new EnableHeatersMessage(enables);

            lock (heaterSyncLock)
            {
                cmd = (EnableHeatersMessage)this.SendReceiveMessage(cmd, typeof(EnableHeatersMessage));
            }

            if (cmd == null)
                return true;
            else return false;
        }

        public bool TurnOnHeaters()
        {
            return this.SetHeatersEnable(true, true, true, true);
        }

        public bool TurnOffHeaters()
        {
            return this.SetHeatersEnable(false, false, false, false);
        }

        /// <summary>
        /// All three overloads end in the HeaterConfig version. This one takes an explicit cutoff
        /// in counts, and the next one substitutes heaterCutOffLimit.
        /// </summary>
        public bool SetHeaterConfigs(Int16 heaterCutoffCounts, PIDSetting inkHeater0Config, PIDSetting inkHeater1Config, PIDSetting waterHeater0Config, PIDSetting waterHeater1Config)
        {
            return SetHeaterConfigs(new HeaterConfig(heaterCutoffCounts, inkHeater0Config, inkHeater1Config, waterHeater0Config, waterHeater1Config));
        }
        public bool SetHeaterConfigs(PIDSetting inkHeater0Config, PIDSetting inkHeater1Config, PIDSetting waterHeater0Config, PIDSetting waterHeater1Config)
        {
            return SetHeaterConfigs(new HeaterConfig(heaterCutOffLimit, inkHeater0Config, inkHeater1Config, waterHeater0Config, waterHeater1Config));
        }

        /// <summary>
        /// All five configuration fields travel in one message, so the cutoff and the four PID
        /// blocks are sent together.
        /// </summary>
        public bool SetHeaterConfigs(HeaterConfig config)
        {
            SetHeaterConfigMessage cmd = new SetHeaterConfigMessage(config);
            lock (heaterSyncLock)
            {
                cmd = (SetHeaterConfigMessage)this.SendReceiveMessage(cmd, typeof(SetHeaterConfigMessage));
            }

            if (cmd == null)
                return true;
            else return false;
        }

        /// <summary>
        /// Returns null when no reply object comes back; otherwise returns the HeaterConfig read
        /// from the reply.
        /// </summary>
        public HeaterConfig? GetHeaterConfigs()
        {
            GetHeaterConfigMessage cmd = new GetHeaterConfigMessage();
            lock (heaterSyncLock)
            {
                cmd = (GetHeaterConfigMessage)this.SendReceiveMessage(cmd, typeof(GetHeaterConfigMessage));
            }

            if (cmd == null)
                return null;
            else return cmd.Config;
        }

        /// <summary>
        /// Builds a SupplyConfig with each offset placed before its matching PID block, then sends
        /// it through the SupplyConfig overload.
        /// </summary>
        public bool SetSupplyConfigs(Int16 supply0OffsetCounts, PIDSetting supply0Config, Int16 supply1OffsetCounts, PIDSetting supply1Config)
        {
            SupplyConfig config = new SupplyConfig(supply0OffsetCounts, supply0Config, supply1OffsetCounts, supply1Config);
            return SetSupplyConfigs(config);
        }
        public bool SetSupplyConfigs(SupplyConfig config)
        {
            SetSupplyConfigMessage cmd = new SetSupplyConfigMessage(config);
            lock (heaterSyncLock)
            {
                cmd = (SetSupplyConfigMessage)this.SendReceiveMessage(cmd, typeof(SetSupplyConfigMessage));
            }

            if (cmd == null)
                return true;
            else return false;
        }

        /// <summary>
        /// Returns null when no reply object comes back; otherwise returns the SupplyConfig from
        /// the reply.
        /// </summary>
        public SupplyConfig? GetSupplyConfigs()
        {
            GetSupplyConfigMessage cmd = new GetSupplyConfigMessage();
            lock (heaterSyncLock)
            {
                cmd = (GetSupplyConfigMessage)this.SendReceiveMessage(cmd, typeof(GetSupplyConfigMessage));
            }
            if (cmd == null)
                return null;
            else return cmd.Config;
        }

    }
}
