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
    /// The Setup and Help menu jobs, run once through the program itself (IrisGUI in its own
    /// domain on a copy of the exe folder, as TendingJobsTests runs it): Align Heads, Bulb Modes,
    /// Bulb Mode delete, Options, About and the print-setup copy, then Align Heads with printAlignments.xml gone.
    /// Each test checks one job in that session.
    /// </summary>
    public class SetupJobsTests : IClassFixture<SetupJobsTests.Session>
    {
        static readonly string Shipped = Path.GetDirectoryName(typeof(SetupJobsTests).Assembly.Location);

        [Serializable]
        public class Outcome
        {
            public List<string> Boxes = new List<string>();
            public Dictionary<string, string> Seen = new Dictionary<string, string>();
            public string Log = "", Alignments = "", BulbModes = "", Constants = "", Folder = "";
            public bool Ended;
        }

        /// <summary>Runs the session once for all tests of the class.</summary>
        public class Session : IDisposable
        {
            public readonly Outcome Outcome;

            public Session()
            {
                string folder = Path.Combine(Path.GetTempPath(), "iris-setup-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                foreach (string file in Directory.GetFiles(Shipped))
                    if (!file.EndsWith(".dll") && !file.EndsWith(".pdb"))
                        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                Directory.CreateDirectory(Path.Combine(folder, "fpga"));
                foreach (string file in Directory.GetFiles(Path.Combine(Shipped, "fpga")))
                    File.Copy(file, Path.Combine(folder, "fpga", Path.GetFileName(file)));
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "eventlog"));
                AppDomainSetup setup = new AppDomainSetup
                {
                    ApplicationBase = Shipped,
                    ConfigurationFile = Path.Combine(folder, "VeltaDexIris.exe.config"),
                };
                AppDomain domain = AppDomain.CreateDomain("iris-setup", null, setup);
                try
                {
                    Driver driver = (Driver)domain.CreateInstanceAndUnwrap(typeof(Driver).Assembly.FullName, typeof(Driver).FullName);
                    Outcome = driver.Run(folder);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
                Outcome.Folder = folder;
            }

            public void Dispose()
            {
                // The session ran from that folder; leave it before it goes.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Directory.Delete(Outcome.Folder, true);
            }
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Calls a handler later on the UI thread, so a modal dialog it opens does not block the script.</summary>
        static void Post(Control c, string handler)
        {
            MethodInfo m = c.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            c.BeginInvoke(new MethodInvoker(() => m.Invoke(c, new object[] { c, EventArgs.Empty })));
        }

        static void Call(object o, string handler)
        {
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { o, EventArgs.Empty });
        }

        static T Open<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T && f.Visible) return (T)f;
            return null;
        }

        class Driver : MarshalByRefObject
        {
            public Outcome Run(string folder)
            {
                Outcome outcome = new Outcome();
                Directory.SetCurrentDirectory(folder);
                IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
                IrisGlobalConfigObject.configError = false;
                Machine.SetMotionTimeScale(1000);
                IrisGUI gui = new IrisGUI();
                RichTextBox log = (RichTextBox)Field(gui, "status_RichTextBox");
                DateTime end = DateTime.Now.AddSeconds(60);
                int stage = -1;
                Timer script = new Timer { Interval = 100 };
                script.Tick += delegate {
                    List<Form> boxes = new List<Form>();
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name == "MessageBoxForm") boxes.Add(f);
                    foreach (Form f in boxes)
                    {
                        outcome.Boxes.Add(f.Text);
                        f.Close();
                    }
                    if (!log.IsDisposed) outcome.Log = log.Text;
                    if (stage < 0 && outcome.Log.Contains("Printer initialization complete")) stage = 0;
                    if (stage >= 0 && boxes.Count == 0) stage = Step(gui, stage, folder, outcome);
                    if (DateTime.Now > end)
                    {
                        script.Stop();
                        gui.Shutdown(null);
                    }
                };
                script.Start();
                Application.Run(gui);
                script.Stop();
                outcome.Ended = DateTime.Now <= end;
                outcome.Alignments = File.Exists(Path.Combine(folder, "printAlignments.xml.kept")) ? File.ReadAllText(Path.Combine(folder, "printAlignments.xml.kept")) : "";
                outcome.Constants = File.ReadAllText(Path.Combine(folder, "constants.config"));
                return outcome;
            }

            /// <summary>One step of the script on the UI thread; returns the next stage.</summary>
            static int Step(IrisGUI gui, int stage, string folder, Outcome outcome)
            {
                switch (stage)
                {
                    case 0:
                        Post(gui, "alignHeadsToolStripMenuItem_Click");
                        return 1;
                    case 1:
                    {
                        IrisHeadAlignmentForm form = Open<IrisHeadAlignmentForm>();
                        if (form == null) return stage;
                        ComboBox resolution = (ComboBox)Field(form, "resolutionSelect_ComboBox");
                        foreach (object item in resolution.Items)
                            if (item.ToString() == "302.381 x 601.183") resolution.SelectedItem = item;
                        // Half head forward of the first colour: 1.5 dots, as typed into the grid.
                        DataGridView grid = (DataGridView)Field(form, "colorAlignment_DataGridView");
                        grid.CurrentCell = grid.Rows[0].Cells[1];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = "1.5";
                        grid.EndEdit();
                        outcome.Seen["color"] = (string)grid.Rows[0].Cells[0].Value;
                        ((VeltaDex.GUIControls.NumericTextBox)Field(form, "leftRightAdjustment_NumericTextBox")).Value = 3;
                        ((Button)Field(form, "okay_Button")).PerformClick();
                        return 2;
                    }
                    case 2:
                        if (Open<IrisHeadAlignmentForm>() != null) return stage;
                        File.Copy(Path.Combine(folder, "printAlignments.xml"), Path.Combine(folder, "printAlignments.xml.kept"));
                        Post(gui, "setupBulbModesToolStripMenuItem_Click");
                        return 3;
                    case 3:
                    {
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        if (dialog == null) return stage;
                        Post(dialog, "createNewBulbMode_Button_Click");
                        return 4;
                    }
                    case 4:
                    {
                        NewBulbModeNameDialog name = Open<NewBulbModeNameDialog>();
                        if (name == null) return stage;
                        TextBox text = (TextBox)Field(name, "modeName_TextBox");
                        // A name already in the file (in other case) is refused; the dialog stays.
                        text.Text = "uni lamps off";
                        Call(name, "done_Button_Click");
                        outcome.Seen["refused"] = (name.Visible && name.DialogResult == DialogResult.None).ToString();
                        text.Text = "Uni J4";
                        Call(name, "done_Button_Click");
                        return 5;
                    }
                    case 5:
                    {
                        if (Open<NewBulbModeNameDialog>() != null) return stage;
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        ((CheckBox)Field(dialog, "trailingOn_CheckBox")).Checked = true;
                        ((ComboBox)Field(dialog, "trailingForwardPower_ComboBox")).SelectedItem = "70";
                        Call(dialog, "save_Button_Click");
                        ((Button)Field(dialog, "done_Button")).PerformClick();
                        return 6;
                    }
                    case 6:
                    {
                        if (Open<BulbModeSetupDialog>() != null) return stage;
                        outcome.Seen["uniModes"] = string.Join(",", Names((ComboBox)Field(gui, "uniLampMode_ComboBox")));
                        outcome.BulbModes = File.ReadAllText(Path.Combine(folder, "bulbModes.xml"));
                        Post(gui, "setupBulbModesToolStripMenuItem_Click");
                        return 20;
                    }
                    case 20:
                    {
                        // Delete, first on a shipped (read-only) mode, then on the mode saved above.
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        if (dialog == null) return stage;
                        ComboBox modes = (ComboBox)Field(dialog, "bulbMode_ComboBox");
                        modes.SelectedIndex = 0;
                        Call(dialog, "deleteMode_Button_Click");
                        modes.SelectedIndex = modes.Items.Count - 1;
                        outcome.Seen["deleteEnabled"] = ((Button)Field(dialog, "deleteMode_Button")).Enabled.ToString();
                        Call(dialog, "deleteMode_Button_Click");
                        outcome.Seen["afterDelete"] = File.ReadAllText(Path.Combine(folder, "bulbModes.xml"));
                        outcome.Seen["dialogModes"] = string.Join(",", Names(modes));
                        ((Button)Field(dialog, "done_Button")).PerformClick();
                        return 21;
                    }
                    case 21:
                    {
                        if (Open<BulbModeSetupDialog>() != null) return stage;
                        outcome.Seen["uniModesAfterDelete"] = string.Join(",", Names((ComboBox)Field(gui, "uniLampMode_ComboBox")));
                        Post(gui, "optionsToolStripMenuItem_Click");
                        return 7;
                    }
                    case 7:
                    {
                        MiscellaneousSetupDialog dialog = Open<MiscellaneousSetupDialog>();
                        if (dialog == null) return stage;
                        foreach (Control c in dialog.Controls)
                        {
                            if (c is CheckBox) ((CheckBox)c).Checked = true;
                            if (c is NumericUpDown) ((NumericUpDown)c).Value = ((NumericUpDown)c).DecimalPlaces == 1 ? 7.5m : 123;
                        }
                        ((Button)dialog.AcceptButton).PerformClick();
                        return 8;
                    }
                    case 8:
                    {
                        if (Open<MiscellaneousSetupDialog>() != null) return stage;
                        outcome.Seen["orthogonality"] = ((IrisPrintControl)Field(gui, "printControl")).GantryOrthagonalityMicronAdjustment.ToString();
                        outcome.Seen["bulbOnTimeout"] = ((GuiBulb)Field(gui, "leftBulb")).BulbOnStateTimeout.ToString() + " " + ((GuiBulb)Field(gui, "rightBulb")).BulbOnStateTimeout.ToString();
                        outcome.Seen["units"] = ((VeltaDex.GUIControls.MetricEnglishConversionTextBox)Field(gui, "leftMediaEdge_MetricEnglishConversionTextBox")).Units.ToString();
                        Post(gui, "aboutToolStripMenuItem_Click");
                        return 9;
                    }
                    case 9:
                    {
                        VeltaDex.Iris.Dialogs.AboutDialog about = Open<VeltaDex.Iris.Dialogs.AboutDialog>();
                        if (about == null) return stage;
                        DataGridView rows = (DataGridView)Field(about, "about_DataGridView");
                        outcome.Seen["about"] = (string)rows.Rows[0].Cells[0].Value + " " + (string)rows.Rows[0].Cells[1].Value;
                        // What the window's close box does.
                        about.Close();
                        return 10;
                    }
                    case 10:
                    {
                        if (Open<VeltaDex.Iris.Dialogs.AboutDialog>() != null) return stage;
                        outcome.Seen["aboutClosed"] = gui.Enabled.ToString();
                        // Save print setup: the handler's SaveFileDialog returns this name.
                        string copy = Path.Combine(folder, "setup copy.config");
                        ((IrisGlobalConfigObject)Field(gui, "configObject")).SavePrintConfig(copy);
                        outcome.Seen["setupCopy"] = (File.ReadAllText(copy) == File.ReadAllText(Path.Combine(folder, "headdefs.config"))).ToString();
                        // Align heads with the alignments file gone.
                        File.Delete(Path.Combine(folder, "printAlignments.xml"));
                        Post(gui, "alignHeadsToolStripMenuItem_Click");
                        return 11;
                    }
                }
                return stage;
            }

            static List<string> Names(ComboBox box)
            {
                List<string> names = new List<string>();
                foreach (object item in box.Items) names.Add(item.ToString());
                return names;
            }
        }

        readonly Outcome outcome;

        public SetupJobsTests(Session session)
        {
            outcome = session.Outcome;
        }

        string Seen(string key)
        {
            string value;
            return outcome.Seen.TryGetValue(key, out value) ? value : "(not reached) " + string.Join(", ", outcome.Boxes) + "\n" + outcome.Log;
        }

        [Fact]
        public void AlignHeadsSavesTheEditedAlignmentsForTheResolution()
        {
            Assert.Equal("cyan", Seen("color"));
            int at = outcome.Alignments.IndexOf("HResolution=\"302.380952\"");
            Assert.True(at >= 0, outcome.Alignments);
            string entry = outcome.Alignments.Substring(at);
            string cyan = entry.Substring(entry.IndexOf("ColorName=\"cyan\""));
            // Shown values are dots; stored values are inches (dots / horizontal resolution).
            Assert.Contains("<HalfheadAlignmentAdjustment>" + (1.5 / 302.380952).ToString("R"), cyan);
            Assert.Contains("<LeftRightAdjustment>" + (3 / 302.380952).ToString("R"), entry);
        }

        [Fact]
        public void BulbModesRefuseAKnownNameSaveANewOneAndRefillThePrintTab()
        {
            Assert.Equal("True", Seen("refused"));
            Assert.Contains("<BulbMode name=\"Uni J4\" editable=\"true\" direction=\"Unidirectional\">", outcome.BulbModes);
            // The trailing lamp is the left one.
            Assert.Contains("<LeftBulb lampOn=\"true\" forwardShutter=\"Open\" forwardPower=\"70\"", outcome.BulbModes);
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp,Uni J4", Seen("uniModes"));
        }

        [Fact]
        public void BulbModeDeleteRemovesASavedModeButNotAShippedOne()
        {
            Assert.Equal("True", Seen("deleteEnabled"));
            Assert.DoesNotContain("Uni J4", Seen("afterDelete"));
            Assert.Contains("<BulbMode name=\"Uni Lamps Off\" editable=\"false\"", Seen("afterDelete"));
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp,Bi Both Lamps", Seen("dialogModes"));
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp", Seen("uniModesAfterDelete"));
        }

        [Fact]
        public void OptionsAreSavedAndApplied()
        {
            Assert.Equal("123", Seen("orthogonality"));
            Assert.Equal("00:07:30 00:07:30", Seen("bulbOnTimeout"));
            Assert.Equal("Millimeters", Seen("units"));
            Assert.Contains("metricmachine=\"true\"", outcome.Constants.ToLower());
            Assert.Contains("00:07:30", outcome.Constants);
        }

        [Fact]
        public void AboutShowsTheVersionAndCloses()
        {
            Assert.Equal("Version 0.0.0.0", Seen("about"));
            Assert.Equal("True", Seen("aboutClosed"));
        }

        [Fact]
        public void SavePrintSetupCopiesTheHeadDefinitions()
        {
            Assert.Equal("True", Seen("setupCopy"));
        }

        [Fact]
        public void AlignHeadsWithoutTheAlignmentsFileShutsTheProgramDown()
        {
            Assert.True(outcome.Ended);
            Assert.Contains("ERROR:  printAlignments.xml could not be loaded/saved.  The program must shut down.", outcome.Log);
            Assert.Contains("Corrupt Installation!", outcome.Boxes);
        }
    }
}
