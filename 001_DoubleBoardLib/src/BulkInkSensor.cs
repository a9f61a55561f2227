/*
 * Talks to a ten-channel ink level sensor board over the XpressTransport USB link and turns its
 * raw readings into low-ink flags. Each public method builds one fixed-size request carrying this
 * board's opcode, sends it through the inherited SendReceiveMessage while holding bulkInkSyncLock,
 * and unpacks the typed reply. A null reply becomes a null result for the getters. GetBoardData
 * builds on GetBoardDataCounts by handing the raw ADC counts to InkLowData, which compares each
 * channel against lowThresholdCounts. The two setters send configuration or error-frequency values
 * and do not look at what comes back.
 */
using System;
using VeltaDex.USB;
using System.Runtime.InteropServices;

namespace DoubleBoardLib
{
    public class BulkInkSensor : VeltaDex.USB.XpressTransportDevice
    {
        #region Data Structures

        /// <summary>
        /// Packed with no padding, so the ten Int16 counts marshal as 20 contiguous bytes in
        /// channel order. InkLowData depends on field InkLowN mapping to flag index N.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ADCReading
        {
            public Int16 InkLow0;
            public Int16 InkLow1;
            public Int16 InkLow2;
            public Int16 InkLow3;
            public Int16 InkLow4;
            public Int16 InkLow5;
            public Int16 InkLow6;
            public Int16 InkLow7;
            public Int16 InkLow8;
            public Int16 InkLow9;
        }
        /// <summary>
        /// With Pack = 1 the one-byte filter count is followed directly by the two-byte cutoff,
        /// three bytes in all. The fields are private but still marshaled; the properties only
        /// expose them to callers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InkConfig
        {
            byte FilterCount;
            Int16 CutoffCount;

            public byte Filter { get { return FilterCount; } set { FilterCount = value; } }
            public Int16 Cutoff { get { return CutoffCount; } set { CutoffCount = value; } }
        }

        #endregion
        #region Messages

        /// <summary>
        /// Config is the only payload field and is filled only by the second constructor; the
        /// parameterless constructor leaves it zeroed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetInkConfigMessage : XpressMessage
        {
            InkConfig Config;

            public SetInkConfigMessage()
                : base((byte)OpCode.SetConfig, USB_MSG_SIZE)
            { }

            public SetInkConfigMessage(InkConfig config)
                : base((byte)OpCode.SetConfig, USB_MSG_SIZE)
            {
                Config = config;
            }
        }

        /// <summary>
        /// Serves as both request and reply: GetInkConfig sends it with Config unset and then reads
        /// Config from the instance that SendReceiveMessage returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetInkConfigMessage : XpressMessage
        {
            public InkConfig Config;
            public GetInkConfigMessage()
                : base((byte)OpCode.GetConfig, USB_MSG_SIZE)
            { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataMessage : XpressMessage
        {
            public GetDataMessage()
                : base((byte)OpCode.GetData, USB_MSG_SIZE)
            { }
        }

        /// <summary>
        /// Reply type paired with GetDataMessage; it carries the same GetData opcode plus the
        /// ADCReading payload read by GetBoardDataCounts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataResponseMessage : XpressMessage
        {
            public ADCReading ADC;

            public GetDataResponseMessage()
                : base((byte)OpCode.GetData, USB_MSG_SIZE)
            { }
        }


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetErrorFrequencyMessage : XpressMessage
        {
            Int16 Frequency;

            public SetErrorFrequencyMessage()
                : base((byte)OpCode.SetErrorFrequency, USB_MSG_SIZE)
            { }

            public SetErrorFrequencyMessage(Int16 freq)
                : base((byte)OpCode.SetErrorFrequency, USB_MSG_SIZE)
            {
                Frequency = freq;
            }
        }


        #endregion
        /// <summary>
        /// Holds a snapshot of low-ink flags: index N is true when channel N's count is strictly
        /// below lowThresholdCounts. For example, a count of 650 on InkLow3 sets index 3 true,
        /// while exactly 700 leaves it false.
        /// </summary>
        public class InkLowData
        {
            private bool[] inkLowData;

            internal InkLowData(ADCReading reading)
            {
                inkLowData = new bool[10];

                // The switch maps the loop index to the matching named struct field, because
                // struct fields cannot be indexed by number.
                for (int i = 0; i < 10; i++)
                {
                    switch (i)
                    {
                        case 0:
                            inkLowData[i] = (reading.InkLow0 < lowThresholdCounts);
                            break;
                        case 1:
                            inkLowData[i] = (reading.InkLow1 < lowThresholdCounts);
                            break;
                        case 2:
                            inkLowData[i] = (reading.InkLow2 < lowThresholdCounts);
                            break;
                        case 3:
                            inkLowData[i] = (reading.InkLow3 < lowThresholdCounts);
                            break;
                        case 4:
                            inkLowData[i] = (reading.InkLow4 < lowThresholdCounts);
                            break;
                        case 5:
                            inkLowData[i] = (reading.InkLow5 < lowThresholdCounts);
                            break;
                        case 6:
                            inkLowData[i] = (reading.InkLow6 < lowThresholdCounts);
                            break;
                        case 7:
                            inkLowData[i] = (reading.InkLow7 < lowThresholdCounts);
                            break;
                        case 8:
                            inkLowData[i] = (reading.InkLow8 < lowThresholdCounts);
                            break;
                        case 9:
                            inkLowData[i] = (reading.InkLow9 < lowThresholdCounts);
                            break;
                        default:
                            continue;
                    }
                }
            }

            /// <summary>
            /// Valid indexes are 0 through 9; any other value throws IndexOutOfRangeException from
            /// the array.
            /// </summary>
            public bool this[int index]
            {
                get
                {
                    return inkLowData[index];
                }
            }
        }

        /// <summary>
        /// These opcode values belong to this board only; the heater board numbers the same names
        /// differently, with GetData at 0x08 instead of 0x04.
        /// </summary>
        protected enum OpCode : int
        {
            NoMessage = 0,
            UsbCommTest = 0x01,
            SetConfig = 0x02,
            GetConfig = 0x03,
            GetData = 0x04,
            SetErrorFrequency = 0x05,
        }

        protected const Byte USB_MSG_SIZE = 64;
        /// <summary>
        /// Held around every SendReceiveMessage call, so calls on one instance run one exchange at
        /// a time.
        /// </summary>
        protected readonly object bulkInkSyncLock = new object();
        /// <summary>
        /// Raw ADC count below which InkLowData reports a channel as low.
        /// </summary>
        protected const int lowThresholdCounts = 700;


        public BulkInkSensor()
        { }


        /// <summary>
        /// Returns null when SendReceiveMessage yields no reply object; otherwise returns the raw
        /// counts copied out of the reply.
        /// </summary>
        public ADCReading? GetBoardDataCounts()
        {
            GetDataMessage dataRequest = new GetDataMessage();
            GetDataResponseMessage dataResponse = null;
            lock (bulkInkSyncLock)
            {
                dataResponse = (GetDataResponseMessage)this.SendReceiveMessage(dataRequest, typeof(GetDataResponseMessage));
            }

            if (dataResponse == null)
                return null;

            return dataResponse.ADC;

        }

        /// <summary>
        /// Returns null when the count read fails; otherwise converts the counts into low-ink
        /// flags.
        /// </summary>
        public InkLowData GetBoardData()
        {
            var countData = GetBoardDataCounts();
            if (countData == null)
                return null;
            else return new InkLowData(countData.Value);
        }

        /// <summary>
        /// The request variable is reused to hold the reply, so after the lock it refers to the
        /// returned object or to null.
        /// </summary>
        public InkConfig? GetInkConfig()
        {
            GetInkConfigMessage configRequest = new GetInkConfigMessage();
            lock (bulkInkSyncLock)
            {
                configRequest = (GetInkConfigMessage)this.SendReceiveMessage(configRequest, typeof(GetInkConfigMessage));
            }
            if (configRequest == null)
                return null;

            return configRequest.Config;
        }

        /// <summary>
        /// The reply is not examined, so this method gives the caller no result to check.
        /// </summary>
        public void SetInkConfig(InkConfig config)
        {
            SetInkConfigMessage setRequest = new SetInkConfigMessage(config);
            lock (bulkInkSyncLock)
            {
                this.SendReceiveMessage(setRequest, typeof(SetInkConfigMessage));
            }

        }

        /// <summary>
        /// Sends the frequency as a signed 16-bit value and, like SetInkConfig, ignores the reply.
        /// </summary>
        public void SetErrorFrequency(Int16 freq)
        {
            SetErrorFrequencyMessage setRequest = new SetErrorFrequencyMessage(freq);
            lock (bulkInkSyncLock)
            {
                this.SendReceiveMessage(setRequest, typeof(SetErrorFrequencyMessage));
            }

        }

    }
}
