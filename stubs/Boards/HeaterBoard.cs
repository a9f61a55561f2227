// Stand-in for the heater board's firmware (DoubleBoardLib.HeaterDoubleBoard's far end), serial
// "irisheater_0001". It keeps the heater and supply configurations, enables and outputs, moves
// each thermistor's temperature toward its heater's target while that heater is enabled (toward
// ambient otherwise; a water heater's target is its set point, see WaterSetPointCounts) and reports the ink floats (InkLowStatus bit n set = float n dry; all wet at
// power-on). Thermistors: 10 kOhm B 3435 NTC under 4700 Ohm, 10-bit ADC.
using System;
using System.Diagnostics;

namespace VeltaDex.Hosts
{
    public class HeaterBoard : XpressBoard
    {
        public const double AmbientDegrees = 25.0;
        /// <summary>Time constant of a heated channel, in seconds.</summary>
        public double TimeConstantSeconds = 30.0;

        /// <summary>Raw HeaterConfig payload as last set (38 bytes: cutoff, 4 PID settings).</summary>
        private readonly byte[] heaterConfig = new byte[38];
        /// <summary>Raw SupplyConfig payload as last set (22 bytes).</summary>
        private readonly byte[] supplyConfig = new byte[22];

        /// <summary>Heater enables: ink 0, ink 1, water 0, water 1.</summary>
        public readonly bool[] HeaterEnabled = new bool[4];
        public bool PumpOn;
        public bool FanOn;

        /// <summary>
        /// Temperature of each of the 8 thermistors, wired as the printer wires them: 0 the colour
        /// ink tank (ink heater 0), 1 the white ink tank (ink heater 1), 2/3 water loop 0 out/in
        /// (water heater 2), 4/5 water loop 1 out/in (water heater 3); 6 and 7 are unconnected.
        /// </summary>
        public readonly double[] Temperatures = new double[8];
        /// <summary>Float bits as reported in InkLowStatus (bit set = dry, ink low).</summary>
        public ushort FloatBits;
        /// <summary>Head temperatures (counts) that came with the last data request.</summary>
        public readonly short[] HeadTempCounts = new short[2];

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastSeconds;

        public HeaterBoard()
            : base("irisheater_0001", "Iris heater board")
        {
            for (int i = 0; i < Temperatures.Length; i++)
                Temperatures[i] = AmbientDegrees;
        }

        public static short DegreesToCounts(double degrees)
        {
            double r = 10000.0 * Math.Exp(3435.0 * (1.0 / (degrees + 273.15) - 1.0 / 298.15));
            return (short)Math.Round(1024.0 * r / (r + 4700.0));
        }

        public static double CountsToDegrees(int counts)
        {
            double c = Math.Min(Math.Max(counts, 1), 1023);
            double r = 4700.0 * c / (1024.0 - c);
            return 1.0 / (Math.Log(r / 10000.0) / 3435.0 + 1.0 / 298.15) - 273.15;
        }

        /// <summary>Target of heater n (0..3) in counts, from the stored configuration.</summary>
        public short TargetCounts(int heater)
        {
            return GetInt16(heaterConfig, 2 + 9 * heater + 2);
        }

        /// <summary>
        /// Set point of water heater n (0, 1) in counts. Once head supply n has a target, the supply
        /// loop sets it to that target moved by the supply's heater offset (degrees); its PID trim
        /// on the reported head temperatures is not modelled. Before that, the heater's own target.
        /// </summary>
        public short WaterSetPointCounts(int n)
        {
            short supplyTarget = GetInt16(supplyConfig, 11 * n + 4);
            if (supplyTarget <= 0)
                return TargetCounts(2 + n);
            return DegreesToCounts(CountsToDegrees(supplyTarget) + GetInt16(supplyConfig, 11 * n));
        }

        /// <summary>What heater n (0..3) drives its channels toward, in counts.</summary>
        private short GoalCounts(int heater)
        {
            return heater < 2 ? TargetCounts(heater) : WaterSetPointCounts(heater - 2);
        }

        private bool Heating(int heater)
        {
            return HeaterEnabled[heater] && GoalCounts(heater) > 0;
        }

        /// <summary>The heater thermistor channel follows, or -1 for an unconnected channel.</summary>
        private static int HeaterOf(int channel)
        {
            return channel < 2 ? channel : channel < 6 ? 2 + (channel - 2) / 2 : -1;
        }

        /// <summary>The thermistor heater n regulates on: its tank, or its loop's out channel.</summary>
        private static int SensorOf(int heater)
        {
            return heater < 2 ? heater : 2 * heater - 2;
        }

        /// <summary>Moves every channel toward its target for the time since the last call.</summary>
        private void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            double k = 1.0 - Math.Exp(-(now - lastSeconds) / TimeConstantSeconds);
            lastSeconds = now;
            for (int i = 0; i < Temperatures.Length; i++)
            {
                int heater = HeaterOf(i);
                double goal = heater >= 0 && Heating(heater) ? CountsToDegrees(GoalCounts(heater)) : AmbientDegrees;
                Temperatures[i] += (goal - Temperatures[i]) * k;
            }
        }

        /// <summary>Water temperature of loop 0 (water heater 2) or loop 1 (water heater 3), brought up to now.</summary>
        public double WaterLoopDegrees(int loop)
        {
            lock (this)
            {
                Advance();
                return Temperatures[SensorOf(2 + loop)];
            }
        }

        public override byte[] Answer(byte[] frame)
        {
            byte[] reply = Reply(frame[0]);
            switch (frame[0])
            {
                case 0x03: // SetHeaterConfig
                    Advance();
                    Array.Copy(frame, 2, heaterConfig, 0, heaterConfig.Length);
                    Array.Copy(heaterConfig, 0, reply, 2, heaterConfig.Length);
                    return reply;
                case 0x04: // SetSupplyConfig
                    Array.Copy(frame, 2, supplyConfig, 0, supplyConfig.Length);
                    Array.Copy(supplyConfig, 0, reply, 2, supplyConfig.Length);
                    return reply;
                case 0x08: // GetData: request carries the head temperatures
                    HeadTempCounts[0] = GetInt16(frame, 2);
                    HeadTempCounts[1] = GetInt16(frame, 4);
                    Advance();
                    for (int i = 0; i < 8; i++)
                        PutInt16(reply, 2 + 2 * i, DegreesToCounts(Temperatures[i]));
                    PutInt16(reply, 18, 677); // 24 V through 11:1 into the 3.3 V, 10-bit ADC
                    for (int h = 0; h < 6; h++)
                    {
                        double duty = 0;
                        if (h < 4 && Heating(h))
                            duty = Math.Min(Math.Max((CountsToDegrees(GoalCounts(h)) - Temperatures[SensorOf(h)]) * 25.0, 0.0), 255.0);
                        reply[20 + h] = (byte)duty;
                    }
                    reply[26] = (byte)(PumpOn ? 1 : 0);
                    reply[27] = (byte)(FanOn ? 1 : 0);
                    reply[28] = 0;
                    PutInt16(reply, 29, WaterSetPointCounts(0));
                    PutInt16(reply, 31, WaterSetPointCounts(1));
                    PutInt16(reply, 33, FloatBits);
                    return reply;
                case 0x09: // SetOutput
                    {
                        Advance();
                        bool on = frame[3] != 0;
                        int index = frame[2];
                        if (index < 4)
                            HeaterEnabled[index] = on;
                        else if (index == 4)
                            PumpOn = on;
                        else if (index == 5)
                            FanOn = on;
                        else
                            return null;
                        reply[2] = frame[2];
                        reply[3] = frame[3];
                        return reply;
                    }
                case 0x0A: // SetEnables
                    Advance();
                    for (int i = 0; i < 4; i++)
                    {
                        HeaterEnabled[i] = frame[2 + i] != 0;
                        reply[2 + i] = frame[2 + i];
                    }
                    return reply;
            }
            return null;
        }
    }
}
