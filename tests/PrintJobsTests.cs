using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The Print tab's jobs through IrisGUI itself, started once for the class by IrisProgram on a
    /// copy of the shipped exe and install folders. Every message box is answered OK/Yes, homing
    /// included. Handlers are called on the UI thread by name.
    /// </summary>
    public class PrintJobsTests : IClassFixture<PrintJobsTests.Program>
    {
        /// <summary>One program for the class; exited through File > Exit at the end.</summary>
        public class Program : IDisposable
        {
            public readonly Runner Gui;
            public readonly string Exe;
            readonly AppDomain domain;

            public Program()
            {
                Exe = IrisProgram.CopyExeFolder(true, exe =>
                {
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
                    // The print temperature dump is on; under Mono its c:\ is a folder "c:" in the working folder.
                    IrisProgram.Edit(exe, "VeltaDexIris.exe.config", "<add name=\"PrintTemperatureDumpTraceSwitch\" value=\"0\" />",
                        "<add name=\"PrintTemperatureDumpTraceSwitch\" value=\"1\" />");
                    Directory.CreateDirectory(Path.Combine(exe, "c:"));
                });
                Gui = IrisProgram.InDomain<Runner>(Exe, out domain);
                Gui.Start(Exe);
            }

            public void Dispose()
            {
                Gui.Exit();
                AppDomain.Unload(domain);
            }
        }

        /// <summary>The program (IrisProgram, started on a thread of its own) with what the print tests read.</summary>
        public class Runner : IrisProgram
        {
            public new void Start(string exe)
            {
                Machine.SetMotionTimeScale(100);
                Machine.Board<HeaterBoard>().TimeConstantSeconds = 0.2;
                base.Start(exe);
            }

            public string Text(string control) { return OnUi(() => Field<Control>(control).Text); }
            public bool Enabled(string control) { return OnUi(() => Field<Control>(control).Enabled); }
            public long ImageBytesSent { get { return Machine.Carriage.ImageBytesReceived; } }
            public bool Printing { get { return Field<IrisPrintControl>("printControl").Printing; } }
            /// <summary>The print dialog's "Pass N of M".</summary>
            public string PassesShown { get { return OnUi(() => ((Control)Field(Field<Form>("modalPrintDialog"), "passes_Label")).Text); } }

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

            /// <summary>The gantry target (Galil ganY) given to the first print pass, and where the gantry stood then (_TPY).</summary>
            public volatile string FirstPassTarget, GantryAtFirstPass;

            /// <summary>Watches for the first print pass: ganY starts at -1 and changes when a pass is given its target.</summary>
            public void WatchFirstPass()
            {
                Galil.DMCController.Instance.Command("ganY=-1");
                FirstPassTarget = GantryAtFirstPass = null;
                new Thread(() =>
                {
                    for (int ms = 0; FirstPassTarget == null && ms < 120000; ms++, Thread.Sleep(1))
                    {
                        string target = Mg("ganY");
                        if (target != "-1.0000") { GantryAtFirstPass = Mg("_TPY"); FirstPassTarget = target; }
                    }
                }) { IsBackground = true }.Start();
            }

            static string Mg(string operand)
            {
                string reply = Galil.DMCController.Instance.Command("MG " + operand);
                return reply.Substring(0, reply.IndexOf(':')).Trim();
            }

            /// <summary>Makes a helper inside the program's domain.</summary>
            public T Make<T>() where T : MarshalByRefObject, new() { return new T(); }
        }

        readonly Runner gui;
        readonly string exe;

        public PrintJobsTests(Program program)
        {
            gui = program.Gui;
            exe = program.Exe;
        }

        int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }

        [Fact]
        public void NozzleTestPrintsToTheEndPutsTheJobBackAndDumpsEveryPass()
        {
            string before = gui.Log;
            string dump = Path.Combine(exe, "c:", "print_temp_dump.txt");
            int dumped = File.Exists(dump) ? File.ReadAllLines(dump).Length : 0;
            gui.Call("printJetID_Button_Click", null, EventArgs.Empty);
            Assert.EndsWith("IQ-Hex-JetID.velvovo", gui.Text("imagePath_TextBox"));
            long sent = gui.ImageBytesSent;
            gui.WatchFirstPass();

            gui.Click("StartPrintButton_Click");

            Assert.True(IrisProgram.WaitFor(() => Count(gui.Log, "Print finished successfully") > Count(before, "Print finished successfully"), 120), gui.Log);
            Assert.True(IrisProgram.WaitFor(() => gui.Enabled("startPrint_Button"), 20));
            Assert.True(gui.ImageBytesSent > sent);
            Assert.Equal("", gui.Text("imagePath_TextBox"));
            Assert.DoesNotContain("ERROR", gui.Log.Substring(before.Length));
            // The temperature dump: the print's header, its settings, then a line per pass.
            string[] lines = File.ReadAllLines(dump).Skip(dumped).ToArray();
            string passes = gui.PassesShown;
            Assert.StartsWith("IQ-Hex-JetID.velvovo - ", lines[0]);
            Assert.Equal(2 + int.Parse(passes.Substring(passes.LastIndexOf(' ') + 1)), lines.Length);
            // The first pass prints where the print start move left the gantry; later passes move it on.
            Assert.Equal(gui.GantryAtFirstPass, gui.FirstPassTarget);
        }

        [Fact]
        public void StopDuringThePrintEndsItAsStoppedByUser()
        {
            string before = gui.Log;
            gui.Call("printJetID_Button_Click", null, EventArgs.Empty);
            long sent = gui.ImageBytesSent;
            gui.MotionTimeScale(10);
            gui.Click("StartPrintButton_Click");
            Assert.True(IrisProgram.WaitFor(() => gui.Printing && gui.ImageBytesSent > sent && gui.Enabled("modalPrintDialog"), 60), gui.Log);

            gui.PressStop();
            gui.MotionTimeScale(100);

            Assert.True(IrisProgram.WaitFor(() => gui.Log.Substring(before.Length).Contains("Print stopped by user"), 60), gui.Log);
            Assert.True(IrisProgram.WaitFor(() => gui.Enabled("startPrint_Button"), 20));
            Assert.DoesNotContain("Print finished successfully", gui.Log.Substring(before.Length));
        }

        // ---- Choose, place, lamp modes and lamps (Print tab) ----

        void Job(string name)
        {
            string result = gui.Make<ImageJobs>().Do(gui, name);
            Assert.True(result == "ok", result);
        }

        [Fact]
        public void BrowsedImageShowsPreviewInfoQualitiesAndLayout()
        {
            Job("ChooseImages");
        }

        [Fact]
        public void ImageWithWrongPrinterOrMissingIsRefused()
        {
            Job("RefuseImages");
        }

        [Fact]
        public void EdgesCopiesGapsAndLampModesReachThePrint()
        {
            Job("PlaceAndLampModes");
        }

        [Fact]
        public void BulbsOnAndOffDriveTheLampsOnlyAtTheMaintenanceStation()
        {
            Job("Bulbs");
        }

        /// <summary>
        /// Runs inside the program's domain, so it reaches the form through the runner and makes
        /// the print files there with the library's writer.
        /// </summary>
        public class ImageJobs : MarshalByRefObject
        {
            Runner gui;
            static readonly string Folder = Path.Combine(Path.GetTempPath(), "iris-images-" + Guid.NewGuid().ToString("N"));

            /// <summary>
            /// A 64 x 60 dot CMYK file written by VELVOVOFile3 (version 7), then given what the
            /// nozzle-test file carries beyond the library's header: a BMP preview block after the
            /// 24 KB header, its size and the target printer.
            /// </summary>
            static byte[] Image(string target, bool preview)
            {
                string path = Path.GetTempFileName();
                VeltaDex.Image.VELVOVOFile3 file = new VeltaDex.Image.VELVOVOFile3(path, FileMode.Create, FileAccess.ReadWrite);
                file.Open();
                file.Version = 7;
                file.HorizontalDots = 64;
                file.VerticalDots = 60;
                file.HorizontalDotsPerInch = file.PrintModeHorizontalDpi = 604.761905;
                file.VerticalDotsPerInch = file.PrintModeVerticalDpi = 601.183432;
                file.PrintModePasses = 8;
                file.PrintModeDirection = VeltaDex.Global.PrintDirection.Bidirectional;
                file.XOffset = 2.5;
                file.YOffset = 1.25;
                file.HorizontalCopies = 2;
                file.VerticalCopies = 3;
                file.HorizontalCopyGap = 0.5;
                file.VerticalCopyGap = 0.25;
                file.WriteHeaderToFile();
                for (int line = 0; line < 60 * 4; line++)
                    file.WriteNextLine(new byte[] { 0x55, 0xAA, 0x55, 0xAA, 0x55, 0xAA, 0x55, 0xAA });
                file.Dispose();
                byte[] bytes = File.ReadAllBytes(path);
                File.Delete(path);

                byte[] bmp = preview ? Bmp() : new byte[0];
                // Latin-1 keeps every byte (the writer's byte-order mark too) as one char.
                System.Text.Encoding bytewise = System.Text.Encoding.GetEncoding(28591);
                string header = bytewise.GetString(bytes, 0, 24576).TrimEnd('\0');
                header = header.Replace("<previewsize>0</previewsize>", "<previewsize>" + bmp.Length + "</previewsize>").Replace("</header>", "<targetprinter>" + target + "</targetprinter></header>");
                MemoryStream shaped = new MemoryStream();
                shaped.Write(bytewise.GetBytes(header), 0, header.Length);
                shaped.SetLength(24576);
                shaped.Position = 24576;
                shaped.Write(bmp, 0, bmp.Length);
                shaped.Write(bytes, 24576, bytes.Length - 24576);
                return shaped.ToArray();
            }

            static byte[] Bmp()
            {
                using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(32, 30))
                using (MemoryStream ms = new MemoryStream())
                {
                    b.SetPixel(3, 4, System.Drawing.Color.Cyan);
                    b.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    return ms.ToArray();
                }
            }

            static string Write(string name, byte[] bytes)
            {
                Directory.CreateDirectory(Folder);
                string path = Path.Combine(Folder, name);
                File.WriteAllBytes(path, bytes);
                return path;
            }

            /// <summary>Two layers after a global header (after before, starting with first) and preview, as VELVOVOMultifile reads them.</summary>
            static string WriteIsm(string name, string before, string first)
            {
                byte[] bmp = Bmp();
                MemoryStream ism = new MemoryStream();
                byte[] header = System.Text.Encoding.UTF8.GetBytes(before + "<header>" + first + "<version>1</version><hinches>0.2</hinches><vinches>0.1</vinches><previewsize>" + bmp.Length + "</previewsize></header>");
                ism.Write(header, 0, header.Length);
                ism.Write(bmp, 0, bmp.Length);
                for (int layer = 0; layer < 2; layer++)
                {
                    byte[] l = Image("t660uv", false);
                    ism.Write(l, 0, l.Length);
                }
                return Write(name, ism.ToArray());
            }

            /// <summary>Browse: types the path into the open-file dialog and presses Open.</summary>
            void Browse(string path)
            {
                gui.Click("browseImage_Button_Click");
                Assert.True(IrisProgram.WaitFor(() => gui.OnUi(() => IrisProgram.ChooseFile(path)), 20));
                // Once the dialog is gone, a call that waits for the UI thread runs after the
                // handler has loaded the file.
                Assert.True(IrisProgram.WaitFor(() => gui.OnUi(() => IrisProgram.ShownFileDialog() == null), 20));
                gui.OnUi(() => 0);
            }

            /// <summary>Runs one job here; a failure comes back as text (xunit's exceptions do not cross domains).</summary>
            public string Do(Runner runner, string job)
            {
                gui = runner;
                try { GetType().GetMethod(job).Invoke(this, null); return "ok"; }
                catch (TargetInvocationException e) { return e.InnerException.ToString(); }
                // Leaves no image chosen, as the other tests expect.
                finally { gui.OnUi(() => { gui.Field<Control>("imagePath_TextBox").Text = ""; return 0; }); }
            }

            T Ui<T>(string control, Func<Control, T> f) { return gui.OnUi(() => f(gui.Field<Control>(control))); }

            public void ChooseImages()
            {
                string path = Write("card.velvovo", Image("t660", true));
                Browse(path);
                Assert.True(path == gui.Text("imagePath_TextBox"), gui.Log);
                Assert.Equal(32, Ui("preview_PictureBox", c => ((PictureBox)c).Image.Width));
                Assert.Equal("Image size:  0.11 x 0.10 inches" + Environment.NewLine + "Resolution:  604.762 x 601.183 DPI" + Environment.NewLine + "Type:  Color",
                    gui.Text("imageInfo_TextBox"));
                Assert.Equal("Production|Quality|Quality", Ui("printQuality_ComboBox", c =>
                    string.Join("|", ((ComboBox)c).Items.Cast<object>().Select(o => o.ToString())) + "|" + ((ComboBox)c).SelectedItem));
                Assert.Equal(1, Ui("printDirection_ComboBox", c => ((ComboBox)c).SelectedIndex));
                Assert.NotNull(Ui("layout_PictureBox", c => ((PictureBox)c).Image));

                // A file without a written preview (like the shipped nozzle test) shows an empty box.
                Browse(Write("plain.velvovo", Image("t660", false)));
                Assert.Null(Ui("preview_PictureBox", c => ((PictureBox)c).Image));

                string ism = WriteIsm("layers.ism", "", "");
                Browse(ism);
                Assert.True(ism == gui.Text("imagePath_TextBox"), gui.Log);
                Assert.NotNull(Ui("preview_PictureBox", c => ((PictureBox)c).Image));
                Assert.EndsWith("Type:  Color / Color", gui.Text("imageInfo_TextBox"));

                // The same layers after an XML declaration, with a name that is not ASCII.
                ism = WriteIsm("declared.ism", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n", "<imagename>Caf\u00e9</imagename>");
                Browse(ism);
                Assert.True(ism == gui.Text("imagePath_TextBox"), gui.Log);
                Assert.NotNull(Ui("preview_PictureBox", c => ((PictureBox)c).Image));
            }

            public void RefuseImages()
            {
                string before = gui.Log;
                Browse(Write("other.velvovo", Image("x2", true)));
                Assert.Contains("ERROR:  This file was not ripped for the T660 or T1000.", gui.Log.Substring(before.Length));
                Assert.Equal("", gui.Text("imagePath_TextBox"));

                Exception e = Assert.ThrowsAny<Exception>(() => gui.Call("SelectedImageChanged", Path.Combine(Folder, "gone.velvovo")));
                while (e.InnerException != null) e = e.InnerException;
                Assert.IsType<FileNotFoundException>(e);
            }

            public void PlaceAndLampModes()
            {
                string path = Write("placed.velvovo", Image("t660", true));
                Browse(path);
                // Edges, copies and gaps come from the file (loadPositionsFromPrintFile), then are typed.
                Assert.Equal("2|3", Ui("horizontalCopies_NumericUpDown", c => ((NumericUpDown)c).Value + "|" + ((NumericUpDown)gui.Field<Control>("verticalCopies_NumericUpDown")).Value));
                gui.OnUi(() =>
                {
                    ((NumericUpDown)gui.Field<Control>("horizontalCopies_NumericUpDown")).Value = 4;
                    gui.Field<VeltaDex.GUIControls.MetricEnglishConversionTextBox>("horizontalCopyGap_MetricEnglishConversionTextBox").SetFromUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches, 1.0);
                    // Typed edges are taken when the box is left; past MaxPrintX the old value stays.
                    Control left = gui.Field<Control>("leftMediaEdge_MetricEnglishConversionTextBox");
                    MethodInfo leave = typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic);
                    left.Text = "60";
                    leave.Invoke(left, new object[] { EventArgs.Empty });
                    Assert.Equal("2.5", left.Text);
                    left.Text = "3";
                    leave.Invoke(left, new object[] { EventArgs.Empty });
                    ComboBox uni = (ComboBox)gui.Field<Control>("uniLampMode_ComboBox");
                    uni.SelectedIndex = uni.FindStringExact("Uni Trailing Lamp");
                    ComboBox bi = (ComboBox)gui.Field<Control>("biLampMode_ComboBox");
                    bi.SelectedIndex = bi.FindStringExact("Bi Both Lamps");
                    return 0;
                });
                IrisGlobalConfigObject config = gui.Field<IrisGlobalConfigObject>("configObject");
                Assert.Equal("Uni Trailing Lamp", config.GuiSettings.UniBulbMode);
                Assert.Equal(3.0, config.GuiSettings.SavedLeftPosition, 3);

                SinglePrintInfo print = Info(path, 1);
                Assert.Equal(3, print.HorizontalCopies);
                Assert.Equal(2, print.VerticalCopies);
                Assert.Equal(1.0, print.HorizontalCopyGap, 3);
                Assert.Equal(0.25, print.VerticalCopyGap, 3);
                Assert.Equal(12.0 + 3.0, print.LeftEdge, 3);
                Assert.Equal(2.0 + 1.25, print.TopEdge, 3);
                Assert.Equal("Bi Both Lamps", print.BulbMode.Name);
                Assert.Equal(ShutterMode.FanOn | ShutterMode.ShutterForwardEnable | ShutterMode.LampForwardPWMEnable | ShutterMode.LampStandbyEnable, print.LampMode.RightShutterMode);

                print = Info(path, 0);
                Assert.Equal("Uni Trailing Lamp", print.BulbMode.Name);
                Assert.Equal(100, print.LeftLampForwardPower);
                Assert.Equal(ShutterMode.AllDisabled, print.LampMode.RightShutterMode);

                // A saved lamp mode that bulbModes.xml no longer has is reported.
                string before = gui.Log;
                config.GuiSettings.UniBulbMode = "Gone";
                gui.Call("SplitBulbModes");
                Assert.Contains("Could not select the saved unidirectional bulb mode", gui.Log.Substring(before.Length));
                gui.OnUi(() => { ((ComboBox)gui.Field<Control>("uniLampMode_ComboBox")).SelectedIndex = 0; return 0; });
            }

            /// <summary>The print's settings as Start Print builds them, for direction index 0/1.</summary>
            SinglePrintInfo Info(string path, int direction)
            {
                return gui.OnUi(() =>
                {
                    ((ComboBox)gui.Field<Control>("printDirection_ComboBox")).SelectedIndex = direction;
                    using (IrisVELVOVOFile3 layer = new IrisVELVOVOFile3(path, FileMode.Open, FileAccess.Read))
                    {
                        Assert.True(layer.Open());
                        return (SinglePrintInfo)typeof(IrisGUI).GetMethod("GetPrintInfo", BindingFlags.Instance | BindingFlags.NonPublic, null,
                            new[] { typeof(IrisVELVOVOFile3), typeof(string) }, null).Invoke(typeof(Runner).GetField("gui", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui), new object[] { layer, path });
                    }
                });
            }

            public void Bulbs()
            {
                IrisDMCMotion motion = gui.Field<IrisDMCMotion>("motionControl");
                CarriageBoard carriage = Machine.Carriage;
                Func<string> lamps = () => gui.Text("leftLampStatus_TextBox") + "|" + gui.Text("rightLampStatus_TextBox");

                gui.Call("enableUVBulb_Button_Click", null, EventArgs.Empty);
                Assert.True(IrisProgram.WaitFor(() => lamps() == "On|On", 10), lamps());
                Assert.Equal(0x81, carriage.Registers[16]);
                gui.Call("disableUVBulb_Button_Click", null, EventArgs.Empty);
                Assert.True(IrisProgram.WaitFor(() => lamps().StartsWith("Cooling"), 5), lamps());
                Assert.True(IrisProgram.WaitFor(() => lamps() == "Off|Off", 10), lamps());
                Assert.Equal(0, carriage.Registers[20]);

                // Away from the maintenance station the lamps stay off.
                motion.CarriageMoveAbsolute(20.0);
                Assert.True(IrisProgram.WaitFor(() => !motion.CarriageIsMoving(), 20));
                string before = gui.Log;
                gui.Call("enableUVBulb_Button_Click", null, EventArgs.Empty);
                Assert.Contains("The carriage must be at the maintenance station", gui.Log.Substring(before.Length));
                Thread.Sleep(1500);
                Assert.Equal("Off|Off", lamps());
                motion.CarriageMoveHome();
                Assert.True(IrisProgram.WaitFor(() => motion.CarriageIsHome, 20));
            }
        }
    }
}
