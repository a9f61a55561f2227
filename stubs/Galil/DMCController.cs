// Stand-in for the Galil DMC motion controller itself: a small interpreter for the DMC command
// language over the axes in Machine.Motion.cs. It keeps the controller's variables, its program
// memory (downloaded with apiDownloadAppProgramFromFile, burned with BP, reloaded and #AUTO run
// on reset) and up to eight program threads started with XQ, which run the program's own lines.
// Commands understood: MG, var=value, SP AC DC PA PR DP DE (comma lists or SPZ=n), BG ST AB AM
// HM MO SH (axis lists), MF MR, XQ, HX, EN, BP, BV, RS. Anything else is refused with '?'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using VeltaDex.Hosts;

namespace Galil
{
    public sealed class DMCController
    {
        /// <summary>The one controller in the machine.</summary>
        public static readonly DMCController Instance = new DMCController();

        /// <summary>The controller's reply to MG of a variable it does not have.</summary>
        public const string VariableError = ":?9 Variable error.";

        /// <summary>
        /// The program burned into the controller at the factory: the printer's own program, with
        /// the labels, threads and variables that VeltaDex.Iris.IrisDMCMotion uses.
        /// </summary>
        public const string FactoryProgram =
            "#AUTO\r\n" +
            "carHomed=0\r\n" +
            "ganHomed=0\r\n" +
            "carSpi=5900\r\n" +
            "carHmCt=0\r\n" +
            "carHmLn=0\r\n" +
            "carDest=0\r\n" +
            "carTrig=0\r\n" +
            "ganX=0\r\n" +
            "ganY=0\r\n" +
            "EN\r\n" +
            "#HOMEC\r\n" +
            "carHomed=0\r\n" +
            "HM Z\r\n" +
            "BG Z\r\n" +
            "AM Z\r\n" +
            "DP ,,carHmCt\r\n" +
            "DE ,,carHmLn\r\n" +
            "carHomed=1\r\n" +
            "EN\r\n" +
            "#HOMEG\r\n" +
            "ganHomed=0\r\n" +
            "HM XY\r\n" +
            "BG XY\r\n" +
            "AM XY\r\n" +
            "DP 0,0\r\n" +
            "DE 0,0\r\n" +
            "ganHomed=1\r\n" +
            "EN\r\n" +
            "#PASSF\r\n" +
            "PA ,,carDest\r\n" +
            "BG Z\r\n" +
            "MF ,,carTrig\r\n" +
            "PA ganX,ganY\r\n" +
            "BG XY\r\n" +
            "EN\r\n" +
            "#PASSR\r\n" +
            "PA ,,carDest\r\n" +
            "BG Z\r\n" +
            "MR ,,carTrig\r\n" +
            "PA ganX,ganY\r\n" +
            "BG XY\r\n" +
            "EN\r\n";

        const int ThreadCount = 8;
        const string Axes = "XYZ";

        readonly object sync = new object();
        readonly Dictionary<string, double> variables = new Dictionary<string, double>(StringComparer.Ordinal);
        readonly Thread[] threads = new Thread[ThreadCount];
        readonly int[] threadGenerations = new int[ThreadCount];
        /// <summary>The AM, MF or MR each thread waits on (null when none), and whether it has been met.</summary>
        readonly string[] waits = new string[ThreadCount];
        readonly bool[] waitsMet = new bool[ThreadCount];
        readonly bool[] homing = new bool[3];
        /// <summary>Set by BG on a homing axis: its run to the switch has started.</summary>
        readonly bool[] homeBegun = new bool[3];
        string[] program = new string[0];
        string burnedProgram = FactoryProgram;

        DMCController()
        {
            PowerOn();
        }

        /// <summary>The program now in memory, one line per entry.</summary>
        public string[] ProgramLines
        {
            get { lock (sync) { return (string[])program.Clone(); } }
        }

        /// <summary>Reset or power-on: threads halted, motion stopped, burned program reloaded, #AUTO run.</summary>
        public void PowerOn()
        {
            // The motion lock is always taken before this controller's own lock, never inside it.
            HaltThreads(-1);
            lock (Machine.MotionLock)
            {
                double now = Machine.MotionClock;
                foreach (char a in Axes)
                {
                    MotionAxis axis = Machine.MotionAxisByName(a);
                    axis.Stop(now);
                    axis.ZeroEncoders();
                    axis.ServoOn = true;
                }
                Machine.CarriageLinearEncoderCounts = (int)Machine.CarriageAxis.LinearCounts;
                lock (sync)
                {
                    variables.Clear();
                    Array.Clear(homing, 0, homing.Length);
                    program = SplitLines(burnedProgram);
                }
            }
            int auto = FindLabel("AUTO");
            if (auto >= 0)
            {
                int generation;
                lock (sync)
                {
                    generation = threadGenerations[0];
                }
                RunThread(0, auto + 1, generation, false);
            }
        }

        /// <summary>Puts a program into memory (not yet burned); throws if it is not a DMC program.</summary>
        public void Download(string text)
        {
            string[] lines = SplitLines(text);
            if (!lines.Any(l => l.StartsWith("#")))
            {
                throw new InvalidOperationException("? Program has no label.");
            }
            foreach (string line in lines)
            {
                if (line.Length > 80 || line.Any(c => c < ' ' || c > '~'))
                {
                    throw new InvalidOperationException("? Not a DMC program line: " + line);
                }
                if (!(line.StartsWith("#") || line.StartsWith("'") || char.IsLetter(line[0]) || line[0] == '_'))
                {
                    throw new InvalidOperationException("? Not a DMC program line: " + line);
                }
            }
            lock (sync)
            {
                HaltThreads(-1);
                program = lines;
            }
        }

        /// <summary>Executes one command string from the host (';' separates commands) and gives the reply.</summary>
        public string Command(string text)
        {
            StringBuilder reply = new StringBuilder();
            foreach (string part in text.Split(';'))
            {
                string command = part.Trim();
                if (command.Length == 0)
                {
                    continue;
                }
                string error;
                string output = Execute(command, -1, out error);
                if (error != null)
                {
                    if (error == VariableError)
                    {
                        return VariableError;
                    }
                    throw new InvalidOperationException("?" + error);
                }
                reply.Append(output);
            }
            reply.Append(":");
            return reply.ToString();
        }

        static string[] SplitLines(string text)
        {
            return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0)
                .ToArray();
        }

        int FindLabel(string label)
        {
            lock (sync)
            {
                return Array.FindIndex(program, l => l.StartsWith("#") &&
                    l.Substring(1).Split(' ', ';')[0] == label);
            }
        }

        bool ThreadRunning(int n)
        {
            lock (sync)
            {
                return threads[n] != null && threads[n].IsAlive;
            }
        }

        /// <summary>Halts thread n, or every thread for n &lt; 0.</summary>
        void HaltThreads(int n)
        {
            lock (sync)
            {
                for (int i = 0; i < ThreadCount; i++)
                {
                    if (n < 0 || i == n)
                    {
                        threadGenerations[i]++;
                        threads[i] = null;
                        waits[i] = null;
                    }
                }
            }
        }

        bool ThreadHalted(int n, int generation)
        {
            lock (sync)
            {
                return threadGenerations[n] != generation;
            }
        }

        /// <summary>
        /// Starts a thread at a label. Its lines up to the first wait (AM, MF, MR) run before XQ
        /// returns, as fast as a real controller's would; the rest runs in the background.
        /// </summary>
        void StartThread(int n, int line)
        {
            int generation;
            lock (sync)
            {
                threadGenerations[n]++;
                generation = threadGenerations[n];
                threads[n] = null;
                waits[n] = null;
            }
            int next = RunThread(n, line + 1, generation, true);
            if (next < 0)
            {
                return;
            }
            string wait = ProgramLines[next].Split(';').Select(p => p.Trim()).First(IsWait);
            lock (sync)
            {
                if (threadGenerations[n] != generation)
                {
                    return;
                }
                waits[n] = wait;
                waitsMet[n] = false;
            }
            // A real controller checks the wait at once; from here on every command checks it
            // too, so a position that is passed and left again before the thread wakes still counts.
            CheckWaits();
            lock (sync)
            {
                if (threadGenerations[n] != generation)
                {
                    return;
                }
                Thread thread = new Thread(() => RunThread(n, next, generation, false));
                thread.IsBackground = true;
                threads[n] = thread;
                thread.Start();
            }
        }

        /// <summary>
        /// Runs program lines from index first until EN, an error or a halt (gives -1), or, with
        /// stopAtWait, up to the first AM, MF or MR (gives its line index).
        /// </summary>
        int RunThread(int n, int first, int generation, bool stopAtWait)
        {
            string[] lines = ProgramLines;
            for (int i = first; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("#") || lines[i].StartsWith("'"))
                {
                    continue;
                }
                string[] parts = lines[i].Split(';');
                if (stopAtWait && parts.Any(p => IsWait(p.Trim())))
                {
                    return i;
                }
                foreach (string part in parts)
                {
                    string command = part.Trim();
                    if (command.Length == 0)
                    {
                        continue;
                    }
                    if (command == "EN" || ThreadHalted(n, generation))
                    {
                        return -1;
                    }
                    string error;
                    Execute(command, n, out error);
                    if (error != null || WaitInThread(command, n, generation))
                    {
                        return -1;
                    }
                }
            }
            return -1;
        }

        static bool IsWait(string command)
        {
            return command.StartsWith("AM") || command.StartsWith("MF") || command.StartsWith("MR");
        }

        /// <summary>AM, MF and MR make a thread wait; true if the thread was halted meanwhile.</summary>
        bool WaitInThread(string command, int n, int generation)
        {
            if (!IsWait(command))
            {
                return false;
            }
            double target;
            if (!command.StartsWith("AM") && command.Substring(2).Split(',').Any(v => v.Trim().Length > 0 && !TryEvaluate(v, out target)))
            {
                return true;
            }
            lock (sync)
            {
                if (waits[n] != command)
                {
                    waits[n] = command;
                    waitsMet[n] = false;
                }
            }
            while (!ThreadHalted(n, generation))
            {
                CheckWaits();
                lock (sync)
                {
                    if (waits[n] == null)
                    {
                        return true;
                    }
                    if (waitsMet[n])
                    {
                        waits[n] = null;
                        break;
                    }
                }
                Thread.Sleep(2);
            }
            if (ThreadHalted(n, generation))
            {
                return true;
            }
            FinishHoming();
            return false;
        }

        /// <summary>Marks every thread's wait that the axes meet now; a wait once met stays met.</summary>
        void CheckWaits()
        {
            lock (Machine.MotionLock)
            {
                Machine.UpdateMotion();
                string[] pending;
                lock (sync)
                {
                    pending = (string[])waits.Clone();
                }
                for (int n = 0; n < ThreadCount; n++)
                {
                    if (pending[n] != null && WaitMet(pending[n]))
                    {
                        lock (sync)
                        {
                            if (waits[n] == pending[n])
                            {
                                waitsMet[n] = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>True when the axes meet an AM (stopped), MF (at or past forward) or MR (at or past reverse); called under MotionLock.</summary>
        bool WaitMet(string command)
        {
            string name = command.Substring(0, 2);
            string args = command.Substring(2).Trim();
            bool done = true;
            if (name == "AM")
            {
                foreach (char a in AxisList(args))
                {
                    done &= !Machine.MotionAxisByName(a).Moving;
                }
                return done;
            }
            string[] values = args.Split(',');
            for (int i = 0; i < values.Length && i < Axes.Length; i++)
            {
                double target;
                if (values[i].Trim().Length == 0 || !TryEvaluate(values[i], out target))
                {
                    continue;
                }
                long counts = Machine.MotionAxisByName(Axes[i]).MotorCounts;
                done &= name == "MF" ? counts >= target : counts <= target;
            }
            return done;
        }

        /// <summary>An axis that finished a homing move (HM then BG) stands on its switch: its motor reads 0.</summary>
        void FinishHoming()
        {
            lock (Machine.MotionLock)
            {
                for (int i = 0; i < Axes.Length; i++)
                {
                    MotionAxis axis = Machine.MotionAxisByName(Axes[i]);
                    if (homing[i] && homeBegun[i] && !axis.Moving)
                    {
                        homing[i] = false;
                        axis.MotorOffset = -axis.Inches * axis.MotorCountsPerInch;
                        axis.CommandedCounts = 0;
                    }
                }
            }
        }

        static string AxisList(string args)
        {
            string list = args.Replace(" ", "").ToUpperInvariant();
            return list.Length == 0 ? Axes : list;
        }

        /// <summary>Executes one command; output for MG, error text (null when fine).</summary>
        string Execute(string command, int thread, out string error)
        {
            error = null;
            Machine.UpdateMotion();
            FinishHoming();
            CheckWaits();

            int equals = command.IndexOf('=');
            if (equals > 0)
            {
                string left = command.Substring(0, equals).Trim();
                string right = command.Substring(equals + 1).Trim().Replace(',', '.');
                double value;
                if (!TryEvaluate(right, out value))
                {
                    error = VariableError;
                    return null;
                }
                if (left.Length == 3 && "SP AC DC PA PR DP DE".Contains(left.Substring(0, 2)) && Axes.IndexOf(left[2]) >= 0)
                {
                    command = left.Substring(0, 2) + " " + new string(',', Axes.IndexOf(left[2])) + value.ToString(CultureInfo.InvariantCulture);
                }
                else if (IsVariableName(left))
                {
                    lock (sync)
                    {
                        variables[left] = value;
                    }
                    return "";
                }
                else
                {
                    error = "1 Unrecognized command";
                    return null;
                }
            }

            string name = command.Length >= 2 ? command.Substring(0, 2).ToUpperInvariant() : command.ToUpperInvariant();
            string args = command.Length > 2 ? command.Substring(2).Trim() : "";
            lock (Machine.MotionLock)
            {
                double now = Machine.MotionClock;
                switch (name)
                {
                    case "MG":
                        return Message(args, out error);
                    case "SP":
                    case "AC":
                    case "DC":
                    case "PA":
                    case "PR":
                    case "DP":
                    case "DE":
                        return SetValues(name, args, out error);
                    case "BG":
                        foreach (char a in AxisList(args))
                        {
                            MotionAxis axis = Machine.MotionAxisByName(a);
                            if (axis == null || axis.Moving || !axis.ServoOn)
                            {
                                error = "7 Begin not valid";
                                return null;
                            }
                            int i = Axes.IndexOf(a);
                            if (homing[i])
                            {
                                // A homing BG here runs at SP straight to the home switch's place,
                                // and FinishHoming then makes the motor read 0 where the axis
                                // stops. A DMC's HM instead finds the switch edge and then the
                                // motor's index pulse before it defines zero.
                                axis.Begin(now, axis.HomeSwitchInches);
                                homeBegun[i] = true;
                            }
                            else
                            {
                                axis.Begin(now);
                            }
                        }
                        return "";
                    case "HM":
                        foreach (char a in AxisList(args))
                        {
                            homing[Axes.IndexOf(a)] = true;
                            homeBegun[Axes.IndexOf(a)] = false;
                        }
                        return "";
                    case "ST":
                    case "AB":
                        foreach (char a in AxisList(args))
                        {
                            Machine.MotionAxisByName(a).Stop(now);
                            homing[Axes.IndexOf(a)] = false;
                        }
                        if (args.Length == 0 && thread < 0)
                        {
                            HaltThreads(-1);
                        }
                        return "";
                    case "MO":
                        foreach (char a in AxisList(args))
                        {
                            Machine.MotionAxisByName(a).Stop(now);
                            Machine.MotionAxisByName(a).ServoOn = false;
                        }
                        return "";
                    case "SH":
                        foreach (char a in AxisList(args))
                        {
                            Machine.MotionAxisByName(a).ServoOn = true;
                        }
                        return "";
                    case "AM":
                    case "MF":
                    case "MR":
                        // The waiting itself is done by the thread (WaitInThread); from the host
                        // these return at once.
                        return "";
                    case "XQ":
                        {
                            string[] parts = args.Split(',');
                            string label = parts[0].Trim().TrimStart('#');
                            int n = parts.Length > 1 ? int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture) : 0;
                            int line = FindLabel(label);
                            if (line < 0 || n < 0 || n >= ThreadCount)
                            {
                                error = "35 Label not found";
                                return null;
                            }
                            StartThread(n, line);
                            return "";
                        }
                    case "HX":
                        HaltThreads(args.Length == 0 ? -1 : int.Parse(args, CultureInfo.InvariantCulture));
                        return "";
                    case "EN":
                        return "";
                    case "BP":
                        lock (sync)
                        {
                            burnedProgram = string.Join("\r\n", program) + "\r\n";
                        }
                        return "";
                    // BV stores nothing here, and PowerOn clears every variable on reset, so no
                    // variable survives a reset in this stub. On a DMC, BV burns the variables to
                    // flash, and they come back after a reset.
                    case "BV":
                        return "";
                    case "RS":
                        ThreadPool.QueueUserWorkItem(state => PowerOn());
                        return "";
                }
            }
            error = "1 Unrecognized command";
            return null;
        }

        static bool IsVariableName(string name)
        {
            return name.Length > 0 && name.Length <= 8 && char.IsLetter(name[0]) && name.All(char.IsLetterOrDigit);
        }

        string SetValues(string name, string args, out string error)
        {
            error = null;
            string[] values = args.Split(',');
            double now = Machine.MotionClock;
            for (int i = 0; i < values.Length && i < Axes.Length; i++)
            {
                if (values[i].Trim().Length == 0)
                {
                    continue;
                }
                double value;
                if (!TryEvaluate(values[i], out value))
                {
                    error = VariableError;
                    return null;
                }
                MotionAxis axis = Machine.MotionAxisByName(Axes[i]);
                switch (name)
                {
                    case "SP": axis.Speed = value; break;
                    // AC and DC are stored on the axis, but MotionAxis.Begin times a move from SP
                    // alone. Moves in this stub therefore run at constant speed with no ramps,
                    // unlike a DMC, which ramps up and down at the AC and DC rates.
                    case "AC": axis.Acceleration = value; break;
                    case "DC": axis.Deceleration = value; break;
                    case "PA": axis.CommandedCounts = value; homing[i] = false; break;
                    case "PR": axis.CommandedCounts = axis.MotorCounts + value; homing[i] = false; break;
                    case "DP":
                        axis.Update(now);
                        axis.MotorOffset = value - axis.Inches * axis.MotorCountsPerInch;
                        axis.CommandedCounts = value;
                        break;
                    case "DE":
                        axis.Update(now);
                        axis.LinearOffset = value - axis.Inches * axis.LinearCountsPerInch;
                        break;
                }
            }
            if (name == "DE")
            {
                Machine.CarriageLinearEncoderCounts = (int)Machine.CarriageAxis.LinearCounts;
            }
            return "";
        }

        string Message(string args, out string error)
        {
            error = null;
            StringBuilder output = new StringBuilder();
            foreach (string operand in args.Split(','))
            {
                string item = operand.Trim();
                if (item.StartsWith("\"") && item.EndsWith("\"") && item.Length >= 2)
                {
                    output.Append(item.Substring(1, item.Length - 2));
                    continue;
                }
                double value;
                if (!TryEvaluate(item, out value))
                {
                    error = VariableError;
                    return null;
                }
                output.Append(value < 0 ? "" : " ").Append(value.ToString("0.0000", CultureInfo.InvariantCulture));
            }
            return output.Append("\r\n").ToString();
        }

        /// <summary>A number, a variable or an operand such as _TPZ, _TDX, _TEY, _BGZ, _HX1 (with an optional '-').</summary>
        bool TryEvaluate(string text, out double value)
        {
            // Only a single operand with at most a leading minus is accepted, so an expression
            // such as a+1 fails here, unlike a DMC, which evaluates arithmetic expressions.
            string item = text.Trim();
            bool negative = false;
            if (item.StartsWith("-"))
            {
                negative = true;
                item = item.Substring(1).Trim();
            }
            bool ok = TryOperand(item, out value);
            if (negative)
            {
                value = -value;
            }
            return ok;
        }

        bool TryOperand(string item, out double value)
        {
            if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            if (item.StartsWith("_") && item.Length == 4)
            {
                string op = item.Substring(1, 2).ToUpperInvariant();
                char a = char.ToUpperInvariant(item[3]);
                if (op == "HX" && char.IsDigit(a) && a - '0' < ThreadCount)
                {
                    value = ThreadRunning(a - '0') ? 1 : 0;
                    return true;
                }
                MotionAxis axis = Machine.MotionAxisByName(a);
                if (axis != null)
                {
                    switch (op)
                    {
                        case "TP": value = axis.MotorCounts; return true;
                        case "TD": value = axis.LinearCounts; return true;
                        // Position error always reads 0 in this stub, because an axis follows its
                        // move exactly. On a DMC, _TE gives the difference between the commanded
                        // and the actual position.
                        case "TE": value = 0; return true;
                        case "BG": value = axis.Moving ? 1 : 0; return true;
                        case "SP": value = axis.Speed; return true;
                        case "HM": value = axis.OnHomeSwitch ? 1 : 0; return true;
                    }
                }
                return false;
            }
            lock (sync)
            {
                return variables.TryGetValue(item, out value);
            }
        }
    }
}
