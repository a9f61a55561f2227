using System;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Home of the event data the tending loop raises with each heater-board reading.
    /// </summary>
    public static class IrisBootloaderInkModule
    {
        public class DataUpdatedEventArgs : EventArgs
        {
            private HeaterData data;

            public DataUpdatedEventArgs(HeaterData data)
            {
                this.data = data;
            }

            public HeaterData Data
            {
                get { return this.data; }
            }
        }
    }
}
