using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;

namespace VeltaDex.Tests
{
    /// <summary>
    /// Runs the program as Program.Main runs it, against the stand-ins: IrisGUI in an application
    /// domain of its own, whose application config is VeltaDexIris.exe.config, on a copy of the
    /// exe folder. A timer on the UI thread answers every message box (Yes or OK where its caption
    /// is listed, else it is closed, which answers No) and keeps its caption; once the status log
    /// says "Printer initialization complete" it runs a script every 100 ms.
    /// </summary>
    public class IrisProgram : MarshalByRefObject
    {
        internal static readonly string Shipped = Path.GetDirectoryName(typeof(IrisProgram).Assembly.Location);

        /// <summary>Answers every box with Yes or OK.</summary>
        public const string AnswerAll = "*";

        [Serializable]
        public class Outcome
        {
            public List<string> Boxes = new List<string>();
            /// <summary>What a script noted for the test to check.</summary>
            public Dictionary<string, string> Seen = new Dictionary<string, string>();
            public string Log = "", Result = "";
            public bool Ended, ConstantsSaved;
            public bool TableVacuum, HeaterPower, FootswitchEnabled, HeatersOn;
        }

        /// <summary>What a script does in the running program; returns null to go on.</summary>
        public delegate string Step(IrisGUI gui, int tick);

        /// <summary>The outcome of the program running in this domain.</summary>
        public static Outcome Running;

        /// <summary>Captions of the boxes left for the program itself to close (kept once).</summary>
        public static readonly List<string> LeaveOpen = new List<string>();

        protected IrisGUI gui;
        Thread ui;

        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// A copy of the shipped exe folder (a folder "exe" in a new install folder, with the
        /// install folder's files when install is set); prepare may edit it.
        /// </summary>
        internal static string CopyExeFolder(bool install = false, Action<string> prepare = null)
        {
            string installFolder = Path.Combine(Path.GetTempPath(), "iris-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(installFolder, "exe");
            Directory.CreateDirectory(Path.Combine(exe, "fpga"));
            foreach (string file in Directory.GetFiles(Shipped))
                if (!file.EndsWith(".dll") && !file.EndsWith(".pdb"))
                    File.Copy(file, Path.Combine(exe, Path.GetFileName(file)));
            foreach (string file in Directory.GetFiles(Path.Combine(Shipped, "fpga")))
                File.Copy(file, Path.Combine(exe, "fpga", Path.GetFileName(file)));
            if (install)
            {
                string source = Path.GetFullPath(Path.Combine(Shipped, "../../../002_VeltaDexIris/install"));
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(installFolder, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(exe, "eventlog"));
            if (prepare != null)
                prepare(exe);
            return exe;
        }

        /// <summary>Replaces text in a file of the exe folder copy; the text must be there.</summary>
        internal static void Edit(string folder, string file, string from, string to)
        {
            string path = Path.Combine(folder, file);
            string text = File.ReadAllText(path);
            Xunit.Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        /// <summary>Makes a T in a new domain whose application config is the exe folder's.</summary>
        internal static T InDomain<T>(string exe, out AppDomain domain) where T : MarshalByRefObject
        {
            domain = AppDomain.CreateDomain("iris", null, new AppDomainSetup
            {
                ApplicationBase = Shipped,
                ConfigurationFile = Path.Combine(exe, "VeltaDexIris.exe.config"),
            });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>
        /// Runs a script (a public static Step of the class scripts) in a fresh program on a copy
        /// of the exe folder, which prepare may edit first, for at most the seconds given.
        /// </summary>
        internal static Outcome Run(Type scripts, string script, int seconds = 60, Action<string> prepare = null, params string[] answerYes)
        {
            string exe = CopyExeFolder(false, prepare);
            AppDomain domain;
            IrisProgram program = InDomain<IrisProgram>(exe, out domain);
            try
            {
                return program.RunScript(exe, scripts.AssemblyQualifiedName, script, answerYes, seconds);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public Outcome RunScript(string exe, string scripts, string script, string[] answerYes, int seconds)
        {
            Step step = (Step)Delegate.CreateDelegate(typeof(Step), Type.GetType(scripts).GetMethod(script));
            string constants = Path.Combine(exe, "constants.config");
            DateTime written = File.GetLastWriteTimeUtc(constants);
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Machine.SetMotionTimeScale(1000);
            Open(exe, step, answerYes, end);
            Application.Run(gui);
            Running.Ended = DateTime.Now <= end;
            Running.ConstantsSaved = File.GetLastWriteTimeUtc(constants) > written;
            MotionIOBoard io = Machine.Board<MotionIOBoard>();
            Running.TableVacuum = io.TableVacuum0 || io.TableVacuum1;
            Running.HeaterPower = io.LeftHeaterPower || io.RightHeaterPower;
            Running.FootswitchEnabled = io.FootswitchEnabled;
            Running.HeatersOn = Array.Exists(Machine.Board<HeaterBoard>().HeaterEnabled, on => on);
            return Running;
        }

        /// <summary>
        /// Starts the program on a thread of its own, answering every box Yes or OK, and returns
        /// once it has started and homed; the test then drives it through Call, Click and OnUi.
        /// </summary>
        public void Start(string exe)
        {
            ui = new Thread(() =>
            {
                Open(exe, null, new[] { AnswerAll }, DateTime.MaxValue);
                Application.Run(gui);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!WaitFor(() => gui != null && gui.IsHandleCreated && Log.Contains("Printer initialization complete"), 60)
                || !WaitFor(() => Motion.CarriageHasHomed && Motion.GantryHasHomed && OnUi(() => gui.Enabled), 60))
                throw new TimeoutException("The program did not start and home: " + Log);
        }

        /// <summary>File > Exit, then waits for the program to end.</summary>
        public void Exit()
        {
            Click("exitToolStripMenuItem1_Click");
            ui.Join(TimeSpan.FromSeconds(30));
        }

        /// <summary>Makes the form as Main does, with the timer that answers boxes and runs the script.</summary>
        void Open(string exe, Step step, string[] answerYes, DateTime end)
        {
            Running = new Outcome();
            Directory.SetCurrentDirectory(exe);
            IrisGlobalConfigObject.executableFolderPath = exe + Path.DirectorySeparatorChar;
            IrisGlobalConfigObject.configError = false;
            // The pointer rests off the windows: Mono's hover timer, shared by every UI thread, is
            // not safe against a box shown from a worker thread appearing under the pointer.
            Cursor.Position = System.Drawing.Point.Empty;
            gui = new IrisGUI();
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { gui.Shutdown(e.Exception); };
            RichTextBox log = Field<RichTextBox>("status_RichTextBox");
            int ticks = -1;
            List<Form> left = new List<Form>(), seen = new List<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate {
                foreach (Form f in OpenForms())
                {
                    if (f.GetType().Name != "MessageBoxForm" || !f.Visible || left.Contains(f)) continue;
                    // A box closed under a later one stays visible until that one goes.
                    if (!seen.Contains(f))
                    {
                        seen.Add(f);
                        Running.Boxes.Add(f.Text);
                    }
                    Button yes = null;
                    foreach (Control c in f.Controls)
                        if (c is Button && (c.Text.Replace("&", "") == "Yes" || c.Text == "OK")) yes = (Button)c;
                    if (LeaveOpen.Contains(f.Text))
                        left.Add(f);
                    else if (yes != null && (Array.IndexOf(answerYes, f.Text) >= 0 || Array.IndexOf(answerYes, AnswerAll) >= 0))
                        yes.PerformClick();
                    else
                        f.Close();
                }
                if (!log.IsDisposed)
                    Running.Log = log.Text;
                if (ticks < 0 && Running.Log.Contains("Printer initialization complete"))
                {
                    // The operator has the table vacuum on (by the footswitch).
                    Machine.Board<MotionIOBoard>().TableVacuum0 = true;
                    ticks = 0;
                }
                if (step != null && ticks >= 0 && Running.Result == "")
                    Running.Result = step(gui, ticks++) ?? "";
                if (DateTime.Now > end)
                {
                    timer.Stop();
                    // A box left open belongs to an exit under way, which goes on once it closes.
                    if (left.Exists(f => f.Visible))
                        left.ForEach(f => f.Close());
                    else
                        gui.Shutdown(null);
                }
            };
            timer.Start();
        }

        static List<Form> OpenForms()
        {
            List<Form> forms = new List<Form>();
            try { foreach (Form f in Application.OpenForms) forms.Add(f); } catch (InvalidOperationException) { }
            return forms;
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>Calls a handler or method of target by name (on the caller's thread).</summary>
        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>Types text into a numeric box and presses Return, as the operator does.</summary>
        internal static void Enter(VeltaDex.GUIControls.NumericTextBox box, string text)
        {
            box.Text = text;
            Message key = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
            object[] args = { key, Keys.Return };
            typeof(VeltaDex.GUIControls.NumericTextBox).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, args);
        }

        /// <summary>Calls a handler later on the UI thread, so a modal dialog it opens does not block the script.</summary>
        internal static void Post(Control c, string handler)
        {
            c.BeginInvoke(new MethodInvoker(() => Call(c, handler, c, EventArgs.Empty)));
        }

        /// <summary>The file dialog now shown, or null.</summary>
        internal static FileDialog ShownFileDialog()
        {
            foreach (Form f in OpenForms())
                if (f.GetType().Name == "DialogForm" && f.Visible && Field(f, "owner") is FileDialog)
                    return (FileDialog)Field(f, "owner");
            return null;
        }

        /// <summary>Types the path into the file dialog and presses Open; false while none is shown.</summary>
        internal static bool ChooseFile(string path)
        {
            FileDialog dialog = ShownFileDialog();
            if (dialog == null)
                return false;
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = path;
            ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
            return true;
        }

        /// <summary>File > Exit from a script, which then ends with result.</summary>
        internal static string FileExit(IrisGUI gui, string result)
        {
            Call(gui, "exitToolStripMenuItem1_Click", gui, EventArgs.Empty);
            return result;
        }

        public T OnUi<T>(Func<T> f) { return (T)gui.Invoke(f); }

        public T Field<T>(string name) { return (T)Field(gui, name); }

        /// <summary>Calls a handler or method of the form on the UI thread and waits for it.</summary>
        public object Call(string name, params object[] args)
        {
            return gui.Invoke((Func<object>)(() => Call(gui, name, args)));
        }

        /// <summary>Clicks a handler without waiting (it may show a modal dialog).</summary>
        public void Click(string handler)
        {
            gui.BeginInvoke((MethodInvoker)(() => Call(gui, handler, null, EventArgs.Empty)));
        }

        public string Log { get { return gui == null || !gui.IsHandleCreated ? "" : OnUi(() => Field<RichTextBox>("status_RichTextBox").Text); } }
        protected IrisDMCMotion Motion { get { return Field<IrisDMCMotion>("motionControl"); } }
    }
}
