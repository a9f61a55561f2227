// Stand-in for the firmware of the T1000 motion-IO board behind USBXpress: the main breaker, the
// green power switch, the emergency stop, the two table vacuums, the vacuum footswitch and the
// left and right head-heater power. Frames are read by byte offset (byte 0 opcode, byte 1 size,
// payload from byte 2); every request is answered with the status block:
//   0x02 status request (no payload)
//   0x03 heater power   [2] left, [3] right
//   0x04 table vacuum   [2] vacuum 0, [3] vacuum 1
//   0x05 footswitch     [2] enable
// In a command byte 0 is off, 1 is on and 255 leaves the output as it is.
// Status reply: opcode 0x02, size 64, then one byte each (1 on, 0 off): breaker, power switch,
// e-stop, vacuum 0, vacuum 1, footswitch, left heater power, right heater power.
namespace VeltaDex.Hosts
{
    public class MotionIOBoard : XpressBoard
    {
        private const byte StatusOpCode = 0x02;
        private const byte HeaterPowerOpCode = 0x03;
        private const byte TableVacuumOpCode = 0x04;
        private const byte FootswitchOpCode = 0x05;
        private const int FrameSize = 64;

        /// <summary>Inputs the operator sets; a test may change them.</summary>
        public volatile bool MainBreakerOn = true;
        public volatile bool MainPowerOn = true;
        public volatile bool EStopPressed;

        /// <summary>Outputs the program sets.</summary>
        public volatile bool TableVacuum0;
        public volatile bool TableVacuum1;
        public volatile bool FootswitchEnabled;
        public volatile bool LeftHeaterPower;
        public volatile bool RightHeaterPower;

        public MotionIOBoard()
            : base("irismotion_0001", "T1000 Motion IO")
        {
        }

        public override byte[] Answer(byte[] frame)
        {
            if (frame == null || frame.Length < 4)
            {
                return null;
            }

            switch (frame[0])
            {
                case StatusOpCode:
                    break;
                case HeaterPowerOpCode:
                    LeftHeaterPower = Apply(frame[2], LeftHeaterPower);
                    RightHeaterPower = Apply(frame[3], RightHeaterPower);
                    break;
                case TableVacuumOpCode:
                    TableVacuum0 = Apply(frame[2], TableVacuum0);
                    TableVacuum1 = Apply(frame[3], TableVacuum1);
                    break;
                case FootswitchOpCode:
                    FootswitchEnabled = Apply(frame[2], FootswitchEnabled);
                    break;
                default:
                    return null;
            }

            byte[] reply = new byte[FrameSize];
            reply[0] = StatusOpCode;
            reply[1] = FrameSize;
            reply[2] = Bit(MainBreakerOn);
            reply[3] = Bit(MainPowerOn);
            reply[4] = Bit(EStopPressed);
            reply[5] = Bit(TableVacuum0);
            reply[6] = Bit(TableVacuum1);
            reply[7] = Bit(FootswitchEnabled);
            reply[8] = Bit(LeftHeaterPower);
            reply[9] = Bit(RightHeaterPower);
            return reply;
        }

        private static bool Apply(byte command, bool current)
        {
            if (command == 255)
            {
                return current;
            }
            return command != 0;
        }

        private static byte Bit(bool on)
        {
            return (byte)(on ? 1 : 0);
        }
    }
}
