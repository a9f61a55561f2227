// Stand-in for the printer's mechanics behind the Galil DMC motion controller: the carriage axis
// (Galil Z: servo motor encoder, plus the carriage's linear encoder as its auxiliary encoder) and
// the two gantry sides (Galil X and Y: motor encoders, plus one linear encoder each). Moves run in
// simulated time at the commanded speed; the carriage's linear encoder is copied into
// CarriageLinearEncoderCounts as it moves, so the carriage board's stand-in reads the same count.
using System;
using System.Diagnostics;
using System.Threading;

namespace VeltaDex.Hosts
{
    /// <summary>One servo axis: its physical place, its two encoders and the move it is making.</summary>
    public sealed class MotionAxis
    {
        internal MotionAxis(string name, double motorCountsPerInch, double linearCountsPerInch, double homeSwitchInches, double powerOnInches)
        {
            Name = name;
            MotorCountsPerInch = motorCountsPerInch;
            LinearCountsPerInch = linearCountsPerInch;
            HomeSwitchInches = homeSwitchInches;
            PowerOnInches = powerOnInches;
            PowerOn();
        }

        /// <summary>Galil axis letter.</summary>
        public string Name { get; private set; }

        /// <summary>Motor encoder counts per inch of travel (the mechanics, fixed).</summary>
        public double MotorCountsPerInch { get; set; }

        /// <summary>Linear encoder counts per inch (25400: one count per micron).</summary>
        public double LinearCountsPerInch { get; private set; }

        /// <summary>Where the home switch sits, in inches of travel.</summary>
        public double HomeSwitchInches { get; set; }

        /// <summary>Where the axis stands when the machine is switched on.</summary>
        public double PowerOnInches { get; set; }

        /// <summary>The axis' place in inches of travel (physical, not what an encoder says).</summary>
        public double Inches { get; private set; }

        /// <summary>Added to the motor reading; set by DP.</summary>
        public double MotorOffset;

        /// <summary>Added to the linear encoder reading; set by DE.</summary>
        public double LinearOffset;

        /// <summary>Speed, acceleration and deceleration in motor counts per second (SP, AC, DC).</summary>
        public double Speed = 25000, Acceleration = 256000, Deceleration = 256000;

        /// <summary>Absolute target of the next BG in motor counts (PA, or PR added to the position).</summary>
        public double CommandedCounts;

        /// <summary>False after MO (motor off): BG is refused.</summary>
        public bool ServoOn = true;

        double moveStartInches;
        double moveTargetInches;
        double moveStartTime;
        double moveDuration;

        /// <summary>True while a move runs.</summary>
        public bool Moving { get; private set; }

        /// <summary>Motor encoder reading (TP).</summary>
        public long MotorCounts
        {
            get { return (long)Math.Round(Inches * MotorCountsPerInch + MotorOffset); }
        }

        /// <summary>Linear (auxiliary) encoder reading (TD).</summary>
        public long LinearCounts
        {
            get { return (long)Math.Round(Inches * LinearCountsPerInch + LinearOffset); }
        }

        /// <summary>True while the axis stands on its home switch.</summary>
        public bool OnHomeSwitch
        {
            get { return Math.Abs(Inches - HomeSwitchInches) < 0.01; }
        }

        internal void PowerOn()
        {
            Inches = PowerOnInches;
            Moving = false;
            Speed = 25000;
            Acceleration = Deceleration = 256000;
            ServoOn = true;
            ZeroEncoders();
        }

        /// <summary>Both encoders read 0 where the axis stands (power-on, reset).</summary>
        internal void ZeroEncoders()
        {
            MotorOffset = -Inches * MotorCountsPerInch;
            LinearOffset = -Inches * LinearCountsPerInch;
            CommandedCounts = 0;
        }

        /// <summary>Starts a move to the commanded motor count at the set speed.</summary>
        internal void Begin(double now)
        {
            Begin(now, (CommandedCounts - MotorOffset) / MotorCountsPerInch);
        }

        /// <summary>Starts a move to a physical place (homing runs to the switch, not to a count).</summary>
        internal void Begin(double now, double targetInches)
        {
            Update(now);
            double inchesPerSecond = Math.Max(1.0, Speed) / MotorCountsPerInch;
            moveStartInches = Inches;
            moveTargetInches = targetInches;
            moveStartTime = now;
            moveDuration = Math.Abs(targetInches - Inches) / inchesPerSecond;
            Moving = true;
            Update(now);
        }

        /// <summary>Stops where the axis is now (ST, AB).</summary>
        internal void Stop(double now)
        {
            Update(now);
            Moving = false;
            CommandedCounts = MotorCounts;
        }

        /// <summary>Advances a running move to the simulated time now.</summary>
        internal void Update(double now)
        {
            if (!Moving)
            {
                return;
            }
            double elapsed = now - moveStartTime;
            if (elapsed >= moveDuration)
            {
                Inches = moveTargetInches;
                Moving = false;
            }
            else
            {
                Inches = moveStartInches + (moveTargetInches - moveStartInches) * elapsed / moveDuration;
            }
        }
    }

    public static partial class Machine
    {
        /// <summary>Lock for every motion state below; the Galil stand-in holds it per command.</summary>
        public static readonly object MotionLock = new object();

        /// <summary>The carriage (Galil Z); its linear encoder is the one the carriage board reads too.</summary>
        public static readonly MotionAxis CarriageAxis = new MotionAxis("Z", 5900.0, 25400.0, 132.0, 60.0);

        /// <summary>The gantry's X side (Galil X).</summary>
        public static readonly MotionAxis GantryXAxis = new MotionAxis("X", 20320.0, 25400.0, 0.0, 20.0);

        /// <summary>The gantry's Y side (Galil Y).</summary>
        public static readonly MotionAxis GantryYAxis = new MotionAxis("Y", 20320.0, 25400.0, 0.0, 20.0);

        /// <summary>False: the motion controller is switched off or unplugged; no call to it gets an answer.</summary>
        public static volatile bool GalilResponding = true;

        /// <summary>Simulated seconds per real second for moves (tests speed the machine up).</summary>
        public static double MotionTimeScale = 1.0;

        static readonly Stopwatch motionWatch = Stopwatch.StartNew();
        static double clockBase;
        static double clockBaseReal;
        static Timer motionTimer;

        /// <summary>Simulated time in seconds.</summary>
        public static double MotionClock
        {
            get
            {
                lock (MotionLock)
                {
                    double real = motionWatch.Elapsed.TotalSeconds;
                    return clockBase + (real - clockBaseReal) * MotionTimeScale;
                }
            }
        }

        /// <summary>Changes the speed of simulated time from now on.</summary>
        public static void SetMotionTimeScale(double scale)
        {
            lock (MotionLock)
            {
                clockBase = MotionClock;
                clockBaseReal = motionWatch.Elapsed.TotalSeconds;
                MotionTimeScale = scale;
            }
        }

        /// <summary>The axis named by a Galil axis letter, or null.</summary>
        public static MotionAxis MotionAxisByName(char letter)
        {
            switch (char.ToUpperInvariant(letter))
            {
                case 'X': return GantryXAxis;
                case 'Y': return GantryYAxis;
                case 'Z': return CarriageAxis;
            }
            return null;
        }

        /// <summary>Advances every move to now and copies the moving carriage's linear encoder out.</summary>
        public static void UpdateMotion()
        {
            lock (MotionLock)
            {
                double now = MotionClock;
                bool carriageMoving = CarriageAxis.Moving;
                CarriageAxis.Update(now);
                GantryXAxis.Update(now);
                GantryYAxis.Update(now);
                // Written only while the carriage moves (and when DP/DE or a reset redefine it), so
                // a count set by a test through the field stays until the carriage next moves.
                if (carriageMoving)
                {
                    CarriageLinearEncoderCounts = (int)CarriageAxis.LinearCounts;
                }
            }
        }

        /// <summary>Keeps the shared carriage encoder count current while nobody asks the controller.</summary>
        internal static void StartMotionTimer()
        {
            lock (MotionLock)
            {
                if (motionTimer == null)
                {
                    motionTimer = new Timer(state => UpdateMotion(), null, 5, 5);
                }
            }
        }

        /// <summary>Motion side of a power cycle: axes back where they start, encoders at 0, controller answering.</summary>
        public static void ResetMotion()
        {
            lock (MotionLock)
            {
                CarriageAxis.PowerOn();
                GantryXAxis.PowerOn();
                GantryYAxis.PowerOn();
                GalilResponding = true;
                CarriageLinearEncoderCounts = 0;
            }
            Galil.DMCController.Instance.PowerOn();
        }
    }
}
