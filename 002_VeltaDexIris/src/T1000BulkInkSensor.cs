using System;
using DoubleBoardLib;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The T1000 bulk-ink sensor: the sensor board opened by its T1000 id, with the channels named
    /// by supply colour.
    /// </summary>
    public class T1000BulkInkSensor : BulkInkSensor
    {
        /// <summary>
        /// True for each supply bottle that reads low.
        /// </summary>
        public class SensorData
        {
            public bool CyanLow;
            public bool MagentaLow;
            public bool YellowLow;
            public bool BlackLow;
            public bool WhiteLow;
        }

        public T1000BulkInkSensor()
        {
        }

        public void Init()
        {
            base.Init(T1000Wiring.BulkInkBoardId);
        }

        /// <summary>
        /// Null when no reply came.
        /// </summary>
        public SensorData GetSensorData()
        {
            InkLowData inkLow = GetBoardData();
            if (inkLow == null)
            {
                return null;
            }

            SensorData data = new SensorData();
            data.CyanLow = inkLow[T1000Wiring.CyanBulkChannel];
            data.MagentaLow = inkLow[T1000Wiring.MagentaBulkChannel];
            data.YellowLow = inkLow[T1000Wiring.YellowBulkChannel];
            data.BlackLow = inkLow[T1000Wiring.BlackBulkChannel];
            data.WhiteLow = inkLow[T1000Wiring.WhiteBulkChannel];
            return data;
        }
    }
}
