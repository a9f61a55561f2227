// Stand-in for the bulk-ink sensor board's firmware (DoubleBoardLib.BulkInkSensor's far end),
// serial "irisbulkink_0001". It keeps the filter count, cutoff and error frequency it is sent and
// reports the ten level-sensor channels (a channel reads below 700 counts when its bottle runs
// low; all full at power-on).
using System;

namespace VeltaDex.Hosts
{
    public class BulkInkSensorBoard : XpressBoard
    {
        /// <summary>Level-sensor counts per channel; tests lower one to make a bottle run low.</summary>
        public readonly short[] Levels = { 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000 };
        public byte FilterCount = 8;
        public short CutoffCount = 700;
        public short ErrorFrequency;

        public BulkInkSensorBoard()
            : base("irisbulkink_0001", "Iris bulk ink sensor")
        {
        }

        public override byte[] Answer(byte[] frame)
        {
            byte[] reply = Reply(frame[0]);
            switch (frame[0])
            {
                case 0x02: // SetConfig
                    FilterCount = frame[2];
                    CutoffCount = GetInt16(frame, 3);
                    goto case 0x03;
                case 0x03: // GetConfig
                    reply[2] = FilterCount;
                    PutInt16(reply, 3, CutoffCount);
                    return reply;
                case 0x04: // GetData
                    for (int i = 0; i < Levels.Length; i++)
                        PutInt16(reply, 2 + 2 * i, Levels[i]);
                    return reply;
                case 0x05: // SetErrorFrequency
                    ErrorFrequency = GetInt16(frame, 2);
                    PutInt16(reply, 2, ErrorFrequency);
                    return reply;
            }
            return null;
        }
    }
}
