using System;
using System.Runtime.InteropServices;

namespace VeltaDex.Iris
{
    /// <summary>
    /// PID loop settings of the Iris ink module. Unlike HeaterDoubleBoard.PIDSetting the target is
    /// in degrees, not sensor counts. Packed, as it travels inside the IM messages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PIDSetting
    {
        public Int16 RunCycle;
        public double TargetDegrees;
        public byte Kp;
        public byte Ki;
        public byte Kd;
        public Int16 ILimit;

        /// <summary>
        /// Every field is a value type, so the copy shares nothing with the original.
        /// </summary>
        public PIDSetting Clone()
        {
            PIDSetting setting = new PIDSetting();
            setting.RunCycle = RunCycle;
            setting.TargetDegrees = TargetDegrees;
            setting.Kp = Kp;
            setting.Ki = Ki;
            setting.Kd = Kd;
            setting.ILimit = ILimit;
            return setting;
        }
    }
}
