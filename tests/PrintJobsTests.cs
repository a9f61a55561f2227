using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The Print tab's jobs through IrisGUI itself: the program runs as Main runs it (constructor,
    /// Shown, InitIris from its timer, homing answered Yes) in a domain whose application config is
    /// VeltaDexIris.exe.config, on a copy of the shipped exe and install folders. Every message box
    /// is answered OK/Yes and its caption kept. Handlers are called on the UI thread by name.
    /// </summary>
    public class PrintJobsTests : IClassFixture<PrintJobsTests.Program>
    {
        static readonly string Shipped = Path.GetDirectoryName(typeof(PrintJobsTests).Assembly.Location);

        /// <summary>One program for the class; exited through File > Exit at the end.</summary>
        public class Program : IDisposable
        {
            public readonly Runner Gui;
            readonly AppDomain domain;

            public Program()
            {
                string install = Path.Combine(Path.GetTempPath(), "iris-print-" + Guid.NewGuid().ToString("N"));
                string exe = Path.Combine(install, "exe");
                Directory.CreateDirectory(exe);
                foreach (string file in Directory.GetFiles(Shipped))
                    if (!file.EndsWith(".dll") && !file.EndsWith(".pdb") && !file.EndsWith(".exe"))
                        File.Copy(file, Path.Combine(exe, Path.GetFileName(file)));
                Directory.CreateDirectory(Path.Combine(exe, "fpga"));
                foreach (string file in Directory.GetFiles(Path.Combine(Shipped, "fpga")))
                    File.Copy(file, Path.Combine(exe, "fpga", Path.GetFileName(file)));
                string source = Path.GetFullPath(Path.Combine(Shipped, "../../../002_VeltaDexIris/install"));
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(install, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                // Lamps ignite, warm and cool in a second, so a print does not wait on them.
                string constants = Path.Combine(exe, "constants.config");
                string text = File.ReadAllText(constants);
                foreach (string name in new[] { "bulbIgnitionInterval", "bulbWarmingInterval", "bulbFanCoolingInterval",
                    "bulbNoIgnitionCoolingInterval", "bulbNoIgnitionFanOnInterval" })
                {
                    int at = text.IndexOf(name + "=\"") + name.Length + 2;
                    text = text.Substring(0, at) + "00:00:01" + text.Substring(text.IndexOf('"', at));
                }
                File.WriteAllText(constants, text);

                domain = AppDomain.CreateDomain("iris-print", null, new AppDomainSetup
                {
                    ApplicationBase = Shipped,
                    ConfigurationFile = Path.Combine(exe, "VeltaDexIris.exe.config"),
                });
                Gui = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                Gui.Start(exe, install);
            }

            public void Dispose()
            {
                Gui.Exit();
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Runs IrisGUI on its own STA thread inside the program's domain.</summary>
        public class Runner : MarshalByRefObject
        {
            IrisGUI gui;
            Thread ui;
            public readonly List<string> Boxes = new List<string>();
            public string Install;

            public override object InitializeLifetimeService() { return null; }

            public void Start(string exe, string install)
            {
                Install = install + Path.DirectorySeparatorChar;
                Machine.Reset();
                Machine.ResetMotion();
                Machine.SetMotionTimeScale(100);
                Machine.Board<HeaterBoard>().TimeConstantSeconds = 0.2;
                Directory.SetCurrentDirectory(exe);
                IrisGlobalConfigObject.executableFolderPath = exe + Path.DirectorySeparatorChar;
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(install, "eventlog"));
                ui = new Thread(() =>
                {
                    gui = new IrisGUI();
                    System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
                    answer.Tick += delegate { AnswerBoxes(); };
                    answer.Start();
                    Application.Run(gui);
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Assert.True(WaitFor(() => gui != null && gui.IsHandleCreated && Log.Contains("Printer initialization complete"), 60));
                Assert.True(WaitFor(() => Motion.CarriageHasHomed && Motion.GantryHasHomed && !OnUi(() => gui.Enabled == false), 60));
            }

            /// <summary>Clicks Yes or OK on every message box, from its own thread.</summary>
            void AnswerBoxes()
            {
                foreach (Form form in new List<Form>(OpenForms()))
                {
                    if (!form.GetType().FullName.Contains("MessageBox")) continue;
                    foreach (Control c in form.Controls)
                    {
                        Button b = c as Button;
                        if (b != null && (b.Text.Replace("&", "") == "Yes" || b.Text == "OK"))
                        {
                            lock (Boxes) if (!Boxes.Contains(form.Text + "#" + form.GetHashCode())) Boxes.Add(form.Text + "#" + form.GetHashCode());
                            form.BeginInvoke((MethodInvoker)b.PerformClick);
                            break;
                        }
                    }
                }
            }

            static IEnumerable<Form> OpenForms()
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

            public T OnUi<T>(Func<T> f) { return (T)gui.Invoke(f); }

            public T Field<T>(string name)
            {
                return (T)typeof(IrisGUI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(gui);
            }

            /// <summary>Calls a handler or method of the form on the UI thread and waits for it.</summary>
            public object Call(string name, params object[] args)
            {
                MethodInfo m = typeof(IrisGUI).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                return gui.Invoke((Func<object>)(() => m.Invoke(gui, args)));
            }

            /// <summary>Clicks a handler without waiting (it may show a modal dialog).</summary>
            public void Click(string handler)
            {
                MethodInfo m = typeof(IrisGUI).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
                gui.BeginInvoke((MethodInvoker)(() => m.Invoke(gui, new object[] { null, EventArgs.Empty })));
            }

            public string Log { get { return gui == null || !gui.IsHandleCreated ? "" : OnUi(() => Field<RichTextBox>("status_RichTextBox").Text); } }
            public string Text(string control) { return OnUi(() => Field<Control>(control).Text); }
            public bool Enabled(string control) { return OnUi(() => Field<Control>(control).Enabled); }
            IrisDMCMotion Motion { get { return Field<IrisDMCMotion>("motionControl"); } }
            public double CarriageInches { get { return Motion.GetCarriageLocationInches(); } }
            public long ImageBytesSent { get { return Machine.Carriage.ImageBytesReceived; } }
            public bool Printing { get { return Field<IrisPrintControl>("printControl").Printing; } }

            /// <summary>Presses Stop on the modal print dialog.</summary>
            public void PressStop()
            {
                OnUi(() =>
                {
                    foreach (Control c in Field<Form>("modalPrintDialog").Controls)
                        if (c is Button) ((Button)c).PerformClick();
                    return 0;
                });
            }

            public void MotionTimeScale(double scale) { Machine.SetMotionTimeScale(scale); }

            public void Exit()
            {
                Click("exitToolStripMenuItem1_Click");
                ui.Join(TimeSpan.FromSeconds(30));
                Machine.SetMotionTimeScale(1);
            }
        }

        readonly Runner gui;

        public PrintJobsTests(Program program)
        {
            gui = program.Gui;
        }

        int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }

        [Fact]
        public void NozzleTestPrintsToTheEndAndPutsTheJobBack()
        {
            string before = gui.Log;
            gui.Call("printJetID_Button_Click", null, EventArgs.Empty);
            Assert.EndsWith("IQ-Hex-JetID.velvovo", gui.Text("imagePath_TextBox"));
            long sent = gui.ImageBytesSent;

            gui.Click("StartPrintButton_Click");

            Assert.True(Runner.WaitFor(() => Count(gui.Log, "Print finished successfully") > Count(before, "Print finished successfully"), 120), gui.Log);
            Assert.True(Runner.WaitFor(() => gui.Enabled("startPrint_Button"), 20));
            Assert.True(gui.ImageBytesSent > sent);
            Assert.Equal("", gui.Text("imagePath_TextBox"));
            Assert.DoesNotContain("ERROR", gui.Log.Substring(before.Length));
        }

        [Fact]
        public void StopDuringThePrintEndsItAsStoppedByUser()
        {
            string before = gui.Log;
            gui.Call("printJetID_Button_Click", null, EventArgs.Empty);
            long sent = gui.ImageBytesSent;
            gui.MotionTimeScale(10);
            gui.Click("StartPrintButton_Click");
            Assert.True(Runner.WaitFor(() => gui.Printing && gui.ImageBytesSent > sent && gui.Enabled("modalPrintDialog"), 60), gui.Log);

            gui.PressStop();
            gui.MotionTimeScale(100);

            Assert.True(Runner.WaitFor(() => gui.Log.Substring(before.Length).Contains("Print stopped by user"), 60), gui.Log);
            Assert.True(Runner.WaitFor(() => gui.Enabled("startPrint_Button"), 20));
            Assert.DoesNotContain("Print finished successfully", gui.Log.Substring(before.Length));
        }
    }
}
