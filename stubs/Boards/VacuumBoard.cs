// Stand-in for the two-channel vacuum board's firmware (DoubleBoardLib.InkVacDoubleBoard's far
// end), serial "irisvacuum_0001". It keeps both channels' settings and calibration points, the 12
// pumps, 4 valves and 4 purge groups (0 off, 1..253 timed pulse in tenths of a second, 254 on,
// 255 leave as is), the switch inputs (floats) and the pump-shutdown flag. Each vacuum reading
// moves toward its channel's target.
using System;
using System.Diagnostics;

namespace VeltaDex.Hosts
{
    public class VacuumBoard : XpressBoard
    {
        /// <summary>Reading in counts with no vacuum drawn.</summary>
        public const short AmbientCounts = 22;
        /// <summary>Time constant of the vacuum regulation, in seconds.</summary>
        public double TimeConstantSeconds = 2.0;

        /// <summary>Raw settings per channel, 14 bytes each: target, range, filter, high inches/counts, low inches/counts.</summary>
        private readonly byte[][] settings = { new byte[14], new byte[14] };
        public readonly double[] VacuumCounts = { AmbientCounts, AmbientCounts };

        /// <summary>Time (board clock, seconds) until which each output runs; +inf = on, 0 = off.</summary>
        private readonly double[] pumpUntil = new double[12];
        private readonly double[] valveUntil = new double[4];
        private readonly double[] purgeUntil = new double[4];

        /// <summary>The switch inputs (float switches and the like), as reported in the status.</summary>
        public readonly byte[] Switches = new byte[5];
        /// <summary>True: the board has shut the pumps down (for example on overflow).</summary>
        public bool ShutdownActive;

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastSeconds;

        public VacuumBoard()
            : base("irisvacuum_0001", "Iris vacuum board")
        {
            foreach (byte[] s in settings)
            {
                PutInt16(s, 6, 18000); // high water inches (thousandths)
                PutInt16(s, 8, 453);   // high water counts
                PutInt16(s, 10, 5000); // low water inches
                PutInt16(s, 12, 142);  // low water counts
            }
        }

        public short TargetCounts(int channel)
        {
            return GetInt16(settings[channel], 0);
        }

        public bool PumpRunning(int pump) { return pumpUntil[pump] > clock.Elapsed.TotalSeconds; }
        public bool ValveOpen(int valve) { return valveUntil[valve] > clock.Elapsed.TotalSeconds; }
        public bool PurgeRunning(int group) { return purgeUntil[group] > clock.Elapsed.TotalSeconds; }

        private void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            double k = 1.0 - Math.Exp(-(now - lastSeconds) / TimeConstantSeconds);
            lastSeconds = now;
            for (int c = 0; c < 2; c++)
            {
                double goal = TargetCounts(c) > 0 ? TargetCounts(c) : AmbientCounts;
                VacuumCounts[c] += (goal - VacuumCounts[c]) * k;
            }
        }

        private void Apply(byte[] frame, double[] until)
        {
            double now = clock.Elapsed.TotalSeconds;
            for (int i = 0; i < until.Length; i++)
            {
                byte op = frame[2 + i];
                if (op == 255)
                    continue;
                if (ShutdownActive && op != 0 && until == pumpUntil)
                    continue;
                until[i] = op == 254 ? double.PositiveInfinity : (op == 0 ? 0.0 : now + op / 10.0);
            }
        }

        private byte[] Status()
        {
            Advance();
            byte[] reply = Reply(6);
            for (int c = 0; c < 2; c++)
            {
                short reading = (short)Math.Round(VacuumCounts[c]);
                PutInt16(reply, 2 + 6 * c, reading);
                PutInt16(reply, 4 + 6 * c, reading);
                PutInt16(reply, 6 + 6 * c, TargetCounts(c));
            }
            for (int i = 0; i < 12; i++)
                reply[14 + i] = (byte)(PumpRunning(i) ? 1 : 0);
            for (int i = 0; i < 4; i++)
                reply[26 + i] = (byte)(ValveOpen(i) ? 1 : 0);
            for (int i = 0; i < 4; i++)
                reply[30 + i] = (byte)(PurgeRunning(i) ? 1 : 0);
            reply[34] = (byte)(ShutdownActive ? 1 : 0);
            Array.Copy(Switches, 0, reply, 35, 5);
            PutInt16(reply, 40, 677); // 24 V supply reading
            PutInt16(reply, 42, 775); // 5 V supply reading
            return reply;
        }

        public override byte[] Answer(byte[] frame)
        {
            switch (frame[0])
            {
                case 2: // VacuumSet
                    Advance();
                    Array.Copy(frame, 2, settings[0], 0, 14);
                    Array.Copy(frame, 16, settings[1], 0, 14);
                    return Status();
                case 3: // PumpSet
                    Apply(frame, pumpUntil);
                    return Status();
                case 4: // ValveSet
                    Apply(frame, valveUntil);
                    return Status();
                case 5: // PurgeSet
                    Apply(frame, purgeUntil);
                    return Status();
                case 6: // StatusGet
                    return Status();
                case 7: // VacuumGet
                    {
                        byte[] reply = Reply(7);
                        Array.Copy(settings[0], 0, reply, 2, 14);
                        Array.Copy(settings[1], 0, reply, 16, 14);
                        return reply;
                    }
            }
            return null;
        }
    }
}
