using System;

namespace VeltaDex.Iris {
    /// <summary>
    /// The shutter register settings for both lamps during one print, built from a BulbMode.
    /// </summary>
    public class PrintLampMode {
        public string Name;
        public ShutterMode LeftShutterMode;
        public ShutterMode RightShutterMode;

        public PrintLampMode(string name, ShutterMode left, ShutterMode right) {
            this.Name = name;
            this.LeftShutterMode = left;
            this.RightShutterMode = right;
        }
    }
}
