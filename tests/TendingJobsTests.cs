using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The Tending and Maintenance jobs and the automatic jobs, run through the program itself:
    /// IrisGUI is shown in its own application domain (its application config is
    /// VeltaDexIris.exe.config) on a copy of the exe folder, the way Program.Main runs it, and a
    /// script acts once the status log says "Printer initialization complete". Every message box
    /// is closed (answered No) and its caption kept.
    /// </summary>
    public class TendingJobsTests
    {
        static readonly string Shipped = Path.GetDirectoryName(typeof(TendingJobsTests).Assembly.Location);

        [Serializable]
        public class Outcome
        {
            public List<string> Boxes = new List<string>();
            public string Log = "";
            public bool Ended, ConstantsSaved;
            public bool TableVacuum, HeaterPower, FootswitchEnabled, HeatersOn;
            public string Result = "";
        }

        /// <summary>What a script does in the running program; returns null to go on waiting.</summary>
        public delegate string Step(IrisGUI gui, int tick);

        class Session : MarshalByRefObject
        {
            public Outcome Run(string folder, string scripts, string script, string[] answerYes, int seconds)
            {
                Outcome outcome = new Outcome();
                Directory.SetCurrentDirectory(folder);
                IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
                IrisGlobalConfigObject.configError = false;
                string constants = Path.Combine(folder, "constants.config");
                DateTime written = File.GetLastWriteTimeUtc(constants);
                Step step = (Step)Delegate.CreateDelegate(typeof(Step), Type.GetType(scripts).GetMethod(script));

                Machine.SetMotionTimeScale(1000);
                Scripts.AnswerYes.AddRange(answerYes);
                IrisGUI gui = new IrisGUI();
                Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { gui.Shutdown(e.Exception); };
                RichTextBox log = (RichTextBox)Field(gui, "status_RichTextBox");
                DateTime end = DateTime.Now.AddSeconds(seconds);
                int ticks = -1;
                Timer closer = new Timer { Interval = 100 };
                closer.Tick += delegate {
                    List<Form> open = new List<Form>();
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name == "MessageBoxForm") open.Add(f);
                    foreach (Form f in open)
                    {
                        outcome.Boxes.Add(f.Text);
                        Button yes = null;
                        foreach (Control c in f.Controls)
                            if (c is Button && c.Text.Replace("&", "") == "Yes") yes = (Button)c;
                        if (yes != null && Scripts.AnswerYes.Contains(f.Text))
                            yes.PerformClick();
                        else
                            f.Close();
                    }
                    if (!log.IsDisposed)
                        outcome.Log = log.Text;
                    if (ticks < 0 && outcome.Log.Contains("Printer initialization complete"))
                    {
                        // The operator has the table vacuum on (by the footswitch).
                        Machine.Board<MotionIOBoard>().TableVacuum0 = true;
                        ticks = 0;
                    }
                    if (ticks >= 0 && outcome.Result == "")
                        outcome.Result = step(gui, ticks++) ?? "";
                    if (DateTime.Now > end)
                    {
                        closer.Stop();
                        gui.Shutdown(null);
                    }
                };
                closer.Start();
                Application.Run(gui);
                closer.Stop();

                outcome.Ended = DateTime.Now <= end;
                if (outcome.Result == "") outcome.Result = "stage " + Scripts.stage;
                outcome.ConstantsSaved = File.GetLastWriteTimeUtc(constants) > written;
                MotionIOBoard io = Machine.Board<MotionIOBoard>();
                outcome.TableVacuum = io.TableVacuum0 || io.TableVacuum1;
                outcome.HeaterPower = io.LeftHeaterPower || io.RightHeaterPower;
                outcome.FootswitchEnabled = io.FootswitchEnabled;
                outcome.HeatersOn = Array.Exists(Machine.Board<HeaterBoard>().HeaterEnabled, on => on);
                return outcome;
            }
        }

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>
        /// Runs a script (of Scripts unless another class is given) in a fresh program on a copy of
        /// the exe folder, after prepare has edited the copy; boxes captioned as in answerYes get Yes.
        /// </summary>
        internal static Outcome RunProgram(string script, int seconds = 40, Type scripts = null, Action<string> prepare = null, params string[] answerYes)
        {
            // The install folder (the parent of the exe folder) is the test's own.
            string folder = Path.Combine(Path.GetTempPath(), "iris-jobs-" + Guid.NewGuid().ToString("N"), "exe");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Shipped))
                if (!file.EndsWith(".dll") && !file.EndsWith(".pdb"))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(folder, "fpga"));
            foreach (string file in Directory.GetFiles(Path.Combine(Shipped, "fpga")))
                File.Copy(file, Path.Combine(folder, "fpga", Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "eventlog"));
            if (prepare != null)
                prepare(folder);

            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = Shipped,
                ConfigurationFile = Path.Combine(folder, "VeltaDexIris.exe.config"),
            };
            AppDomain domain = AppDomain.CreateDomain("iris-jobs", null, setup);
            try
            {
                Session session = (Session)domain.CreateInstanceAndUnwrap(typeof(Session).Assembly.FullName, typeof(Session).FullName);
                return session.Run(folder, (scripts ?? typeof(Scripts)).AssemblyQualifiedName, script, answerYes, seconds);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>The scripts, run on the UI thread every 100 ms after start-up.</summary>
        public static class Scripts
        {
            /// <summary>Captions of the boxes answered Yes.</summary>
            public static List<string> AnswerYes = new List<string>();
            public static int stage;

            /// <summary>Purge white and colour once the carriage is home, then exit.</summary>
            public static string Purge(IrisGUI gui, int tick)
            {
                RichTextBox log = (RichTextBox)Field(gui, "status_RichTextBox");
                switch (stage)
                {
                    case 0:
                        // Not yet home: refused with a warning.
                        Call(gui, "purgeColor_Button_Click", gui, EventArgs.Empty);
                        stage++;
                        break;
                    case 1:
                        if (!log.Text.Contains("Carriage homed")) break;
                        Call(gui, "purgeWhite_Button_Click", gui, EventArgs.Empty);
                        Call(gui, "purgeColor_Button_Click", gui, EventArgs.Empty);
                        stage++;
                        break;
                    case 2:
                        VacuumBoard board = Machine.Board<VacuumBoard>();
                        if (board.PurgeRunning(0) && board.PurgeRunning(1)) stage++;
                        break;
                    case 3:
                        if (log.Text.Split(new[] { "Finished purging" }, StringSplitOptions.None).Length < 3) break;
                        // A dry white float blocks the white purge.
                        Machine.Board<HeaterBoard>().FloatBits = 0xFFF0;
                        stage++;
                        break;
                    case 4:
                        ZenlaVoTending tending = (ZenlaVoTending)Field(gui, "tendingManager");
                        if (tending.TankModules["white1"].InkLevelStatus != DoubleBoardLib.HeaterDoubleBoard.FloatStatus.LOW) break;
                        Call(gui, "purgeWhite_Button_Click", gui, EventArgs.Empty);
                        stage = tick;
                        break;
                    default:
                        if (Machine.Board<VacuumBoard>().PurgeRunning(1)) return "white purged with a dry float";
                        if (tick < stage + 10) break;
                        Call(gui, "exitToolStripMenuItem1_Click", gui, EventArgs.Empty);
                        return "purged";
                }
                return null;
            }

            public static string PressEStop(IrisGUI gui, int tick)
            {
                Machine.Board<MotionIOBoard>().EStopPressed = true;
                return "pressed";
            }

            public static string UnplugHeaterBoard(IrisGUI gui, int tick)
            {
                Machine.Board<HeaterBoard>().Plugged = false;
                return "unplugged";
            }

            public static string FileExit(IrisGUI gui, int tick)
            {
                Call(gui, "exitToolStripMenuItem1_Click", gui, EventArgs.Empty);
                return "exit";
            }
        }

        internal static void AssertShutDown(Outcome outcome)
        {
            string seen = string.Format("ended {0} vacuum {1} footswitch {2} heaters {3} saved {4}; {5}\n{6}", outcome.Ended, outcome.TableVacuum, outcome.FootswitchEnabled, outcome.HeaterPower, outcome.ConstantsSaved, string.Join(", ", outcome.Boxes), outcome.Log);
            Assert.True(outcome.Ended, seen);
            Assert.False(outcome.TableVacuum, seen);
            Assert.True(outcome.FootswitchEnabled, seen);
            Assert.False(outcome.HeaterPower, seen);
            Assert.True(outcome.ConstantsSaved, seen);
        }

        [Fact]
        public void EStopPressedWhileRunningShutsThePrinterDown()
        {
            Outcome outcome = RunProgram("PressEStop");

            AssertShutDown(outcome);
            Assert.Contains("The emergency stop is enabled.  The program must shut down.", outcome.Log);
            Assert.Contains("Emergency Stop Detected!", outcome.Boxes);
        }

        [Fact]
        public void UnpluggedHeaterBoardShutsThePrinterDown()
        {
            Outcome outcome = RunProgram("UnplugHeaterBoard");

            AssertShutDown(outcome);
            Assert.Contains("Heater module has been absent for 3 cycles", outcome.Log);
            Assert.Contains("Heater Module Absent!", outcome.Boxes);
        }

        [Fact]
        public void PurgeRunsThePurgeGroupsOnlyWithTheCarriageHomeAndInkInTheTanks()
        {
            Outcome outcome = RunProgram("Purge", 60, answerYes: "Home Carriage?");

            Assert.True(outcome.Result == "purged", outcome.Result + outcome.Log);
            Assert.Contains("The carriage must be at home before heads can be purged.", outcome.Log);
        }

        [Fact]
        public void FileExitTurnsEverythingOffAndSaves()
        {
            Outcome outcome = RunProgram("FileExit");

            AssertShutDown(outcome);
            Assert.False(outcome.HeatersOn);
        }
    }
}
