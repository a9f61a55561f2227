// Stand-in for the bulk-ink sensor board's firmware (DoubleBoardLib.BulkInkSensor's far end),
// serial "irisbulkink_0001". It reports the ten level-sensor channels (a channel reads below 700
// counts when its bottle runs low; all full at power-on).
using System;

namespace VeltaDex.Hosts
{
    public class BulkInkSensorBoard : XpressBoard
    {
        /// <summary>Level-sensor counts per channel.</summary>
        public readonly short[] Levels = { 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000 };

        public BulkInkSensorBoard()
            : base("irisbulkink_0001", "Iris bulk ink sensor")
        {
        }

        public override byte[] Answer(byte[] frame)
        {
            byte[] reply = Reply(frame[0]);
            switch (frame[0])
            {
                case 0x04: // GetData
                    for (int i = 0; i < Levels.Length; i++)
                        PutInt16(reply, 2 + 2 * i, Levels[i]);
                    return reply;
            }
            return null;
        }
    }
}
