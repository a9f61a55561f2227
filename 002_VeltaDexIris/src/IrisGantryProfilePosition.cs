using System;

namespace VeltaDex.Iris {
    /// <summary>
    /// One point of the gantry profile (profile.xml): the linear encoder readings of both gantry
    /// sides, in microns, and the motor counts that reached them. LoadGantryProfile fills the four
    /// fields through an out parameter, so the struct must hold exactly these fields.
    /// </summary>
    public struct IrisGantryProfilePosition {
        public long EncoderPositionX;
        public long EncoderPositionY;
        public long XMotorCounts;
        public long YMotorCounts;

        /// <summary>
        /// True when both encoder readings moved by step from the previous point, within maxError
        /// either way.
        /// </summary>
        public bool ProfileDataIsOkay(IrisGantryProfilePosition previous, long step, int maxError) {
            long errorX = EncoderPositionX - (previous.EncoderPositionX + step);
            long errorY = EncoderPositionY - (previous.EncoderPositionY + step);
            return (Math.Abs(errorX) <= maxError) && (Math.Abs(errorY) <= maxError);
        }
    }
}
