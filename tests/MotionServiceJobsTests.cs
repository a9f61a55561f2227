using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galil;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using VeltaDex.Motion;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The Motion and Service tab jobs through IrisDMCMotion, the object InitMotion builds and the
    /// tab handlers call.
    /// </summary>
    public class MotionServiceJobsTests : IDisposable
    {
        /// <summary>Opens the controller's variables to the tests.</summary>
        class Motion : IrisDMCMotion
        {
            public Motion() : base(new IrisMotionConfigurationSection()) { }
            public double Query(string name) { return QueryVariable(name); }
            public void Send(string message) { SendMessage(message); }
        }

        readonly Motion motion = new Motion();

        public MotionServiceJobsTests()
        {
            Machine.ResetMotion();
            Machine.SetMotionTimeScale(1000);
        }

        public void Dispose()
        {
            Machine.GalilResponding = true;
            motion.Dispose();
            Machine.SetMotionTimeScale(1);
        }

        /// <summary>Home carriage (its finished event as OnHomeDone gets it), move it, park it.</summary>
        [Fact]
        public void CarriageHomesMovesAndParks()
        {
            motion.InitController();
            Assert.False(motion.CarriageHasHomed);
            ManualResetEvent homed = new ManualResetEvent(false);
            motion.CarriageHomeFinishedEvent += delegate { homed.Set(); };

            motion.CarriageHome();
            Assert.True(homed.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.True(motion.CarriageIsHome);

            motion.SetCarriageMotionParams(30, 80, 80);
            motion.CarriageMoveAbsolute(30);
            motion.WaitForCarriageMotionComplete();
            Assert.Equal(30.0, motion.GetCarriageLocationInches(), 3);
            Assert.Equal(30 * 25400, Machine.CarriageLinearEncoderCounts);
            Assert.True(motion.CarriageEncoderIsOkay());
            Assert.False(motion.CarriageIsHome);

            motion.CarriageMoveHome();
            motion.WaitForCarriageMotionComplete();
            Assert.True(motion.CarriageIsHome);
        }

        /// <summary>Home gantry, then move (and park) it to motor counts, as parkGantry/sendGantryAbsolute do.</summary>
        [Fact]
        public void GantryHomesAndMovesToMotorCounts()
        {
            motion.InitController();
            Assert.False(motion.GantryHasHomed);

            motion.GantryHome();
            motion.WaitForGantryMotionComplete();
            Assert.True(motion.GantryHasHomed);

            motion.SetGantrySpeed(1.5);
            motion.GantryMoveAbsoluteMotorCounts(203200, 203210);
            motion.WaitForGantryMotionComplete();
            Assert.Equal(203200, motion.GetXMotorPosition());
            Assert.Equal(203210, motion.GetYMotorPosition());
            // 10 inches of travel on the 25400-per-inch linear encoders.
            Assert.Equal(254000, motion.GetXEncoderPosition());
        }

        /// <summary>Calibrate carriage: carSpi is measured against the linear encoder and kept.</summary>
        [Fact]
        public void CarriageCalibrationMeasuresStepsPerInch()
        {
            motion.InitController();
            // A wrong calibration from before: the carriage's motor really makes 5900 steps per inch.
            motion.Send("carSpi=6000");
            motion.InitController();
            motion.CarriageHome();
            Assert.True(SpinUntil(() => motion.CarriageHasHomed));

            motion.CarriageCalibrate();

            Assert.True(motion.CarriageIsHome);
            Assert.Equal(5900, motion.Query("carSpi"), 0);
        }

        static bool SpinUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(() => { Thread.Sleep(10); return condition(); }, TimeSpan.FromSeconds(10));
        }

        /// <summary>Update motion firmware: a .dmc file is burned and runs after the reset; other files are refused.</summary>
        [Fact]
        public void FirmwareUpdateBurnsADmcProgramAndRefusesOtherFiles()
        {
            string program = Path.GetTempFileName();
            string factory = Path.GetTempFileName();
            try
            {
                motion.InitController();
                File.WriteAllText(program, "#AUTO\r\ntestVar=7\r\nEN\r\n");
                Assert.True(motion.DownloadAndBurnFirmware(program));
                motion.ResetController();

                Assert.Equal(7, motion.Query("testVar"));
                // A program without the controller contract: nothing counts as homed.
                Assert.False(motion.CarriageHasHomed);

                File.WriteAllBytes(program, new byte[] { 0x7F, 0x45, 0x4C, 0x46, 0, 1 });
                Assert.False(motion.DownloadAndBurnFirmware(program));
                Assert.False(motion.DownloadAndBurnFirmware(program + ".missing"));
            }
            finally
            {
                File.WriteAllText(factory, DMCController.FactoryProgram);
                motion.DownloadAndBurnFirmware(factory);
                motion.ResetController();
                File.Delete(program);
                File.Delete(factory);
            }
        }

        /// <summary>
        /// Profile gantry as profileGantry_Button_Click runs it: StartProfiling, the dialog shown until
        /// ProfilingDone, then IrisGUI's LoadGantryProfile. The span is fixed (3.4 to 60.5 in); the
        /// dialog's step is widened to an inch so the 50 ms settle checks per point stay short.
        /// </summary>
        [Fact]
        public void GantryProfileReplacesProfileXmlAndLoadsBack()
        {
            // The config object needs VeltaDexIris.exe.config as the application config.
            InIrisDomain(GantryProfileReplacesProfileXmlAndLoadsBackIn);
        }

        static void GantryProfileReplacesProfileXmlAndLoadsBackIn()
        {
            Machine.SetMotionTimeScale(1000);
            Motion motion = new Motion();
            string workingFolder = Directory.GetCurrentDirectory();
            string exeFolder = IrisGlobalConfigObject.executableFolderPath;
            long step = GantryProfilingDialog.MicronMoveDistance;
            string folder = ConfigTests.CopyShippedFolder();
            string oldProfile = File.ReadAllText(Path.Combine(folder, "profile.xml"));
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
            try
            {
                Directory.SetCurrentDirectory(folder);
                IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
                IrisGlobalConfigObject config = new IrisGlobalConfigObject();
                Assert.False(IrisGlobalConfigObject.configError);
                motion.InitController();
                motion.GantryHome();
                motion.WaitForGantryMotionComplete();
                GantryProfilingDialog.MicronMoveDistance = 25400;

                GantryProfilingDialog dialog = new GantryProfilingDialog(motion, config);
                bool done = false;
                dialog.ProfilingDone += delegate { done = true; dialog.BeginInvoke(new MethodInvoker(dialog.Hide)); };
                DateTime end = DateTime.Now.AddSeconds(25);
                closer.Tick += delegate { if (DateTime.Now > end) dialog.Hide(); };
                closer.Start();
                dialog.StartProfiling();
                dialog.ShowDialog();

                Assert.True(done);
                string backup = Assert.Single(Directory.GetFiles(folder, "profileBackup*.xml"));
                Assert.Equal(oldProfile, File.ReadAllText(backup));
                Assert.False(File.Exists(Path.Combine(folder, "tempprofile.xml")));
                List<IrisGantryProfilePosition> profile = config.LoadGantryProfile(IrisGlobalConfigObject.ProfilePath);
                Assert.NotNull(profile);
                // 3.4, 4.4 ... 60.4 inches on the linear encoders (zero at home), 0.8 motor counts a micron.
                Assert.Equal(58, profile.Count);
                for (int i = 0; i < profile.Count; i++)
                {
                    Assert.Equal(86360 + i * 25400, profile[i].EncoderPositionX);
                    Assert.Equal(profile[i].EncoderPositionX, profile[i].EncoderPositionY);
                    Assert.Equal(profile[i].EncoderPositionX * 4 / 5, profile[i].XMotorCounts);
                    Assert.Equal(profile[i].XMotorCounts, profile[i].YMotorCounts);
                }
            }
            finally
            {
                closer.Stop();
                GantryProfilingDialog.MicronMoveDistance = step;
                motion.Dispose();
                IrisGlobalConfigObject.executableFolderPath = exeFolder;
                Directory.SetCurrentDirectory(workingFolder);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs a test in its own domain, whose application config is VeltaDexIris.exe.config as the
        /// program's is (IrisInkModuleSettings reads its section from there), with fresh stand-ins.
        /// </summary>
        internal static void InIrisDomain(CrossAppDomainDelegate test)
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = ConfigTests.Shipped,
                ConfigurationFile = Path.Combine(ConfigTests.Shipped, "VeltaDexIris.exe.config"),
            };
            AppDomain domain = AppDomain.CreateDomain("iris-tending", null, setup);
            try
            {
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                string failure = runner.Run(test);
                Assert.True(failure == null, failure);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Runs a test in its domain; xunit's exceptions cannot cross domains, so their text comes back.</summary>
        class Runner : MarshalByRefObject
        {
            public string Run(CrossAppDomainDelegate test)
            {
                try
                {
                    test();
                    return null;
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }

        /// <summary>
        /// Calibrate voltages (81 steps of half a second): each step's readings go into
        /// voltageCalibration.xml, which loads back, and the old file is kept as a backup.
        /// </summary>
        [Fact]
        public void VoltageCalibrationWritesEachStepAndBacksUpTheOldFile()
        {
            List<string> boxes = new List<string>();
            Calibrate(boxes, f => File.WriteAllText(f + IrisGlobalConfigObject.VoltageCalibrationFile, "old"), f =>
            {
                Assert.Empty(boxes);
                Assert.Single(Directory.GetFiles(f, "voltageCalibrationBackup*.xml"));
                List<VoltageCalibrationElement> steps = VeltaDex.Global.XmlFileLoader.LoadFile<VoltageCalibrationElement>(f + IrisGlobalConfigObject.VoltageCalibrationFile);
                Assert.Equal(Enumerable.Range(0, 81).Select(i => 4001 - 50 * i), steps.Select(e => e.CountValue));
                // The supply falls 6.5 mV per count from 35 V; the 39 V channel reads 38 V or more.
                Assert.Equal(35.0 - 4001 * 0.0065, steps[0].ChannelVoltages[0], 1);
                Assert.Equal(35.0 - 1 * 0.0065, steps[80].ChannelVoltages[11], 1);
                Assert.True(steps.All(e => e.ChannelVoltages[15] >= 38));
            });
        }

        /// <summary>
        /// Calibrate voltages with the carriage board gone: the dialog stops at the first reading
        /// with "Error Reading Voltages!", powers off and writes no calibration file.
        /// </summary>
        [Fact]
        public void VoltageCalibrationStopsWhenTheCarriageBoardDoesNotAnswer()
        {
            List<string> boxes = new List<string>();
            Calibrate(boxes, f => Machine.Carriage.Plugged = false, f =>
            {
                Assert.Contains("Error Reading Voltages!", boxes);
                Assert.Empty(Directory.GetFiles(f));
            });
        }

        /// <summary>
        /// Runs the dialog IrisGUI opens for Calibrate Voltages on the carriage's voltage controller,
        /// with the program's folder in a temporary one; message boxes are closed and their
        /// captions kept. Checks the folder after an OK ending.
        /// </summary>
        void Calibrate(List<string> boxes, Action<string> prepare, Action<string> check)
        {
            Machine.Reset();
            string exeFolder = IrisGlobalConfigObject.executableFolderPath;
            // The program runs from its exe folder (profile.xml is found from the working folder).
            string shipped = Path.GetDirectoryName(typeof(MotionServiceJobsTests).Assembly.Location);
            Directory.SetCurrentDirectory(shipped);
            IrisGlobalConfigObject.executableFolderPath = shipped + Path.DirectorySeparatorChar;
            string folder = Path.Combine(Path.GetTempPath(), "iris-voltage-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
            try
            {
                IrisCarriageController carriage = new IrisCarriageController();
                VoltageCalibrationDialog dialog = new VoltageCalibrationDialog(carriage.VoltageController);
                IrisGlobalConfigObject.executableFolderPath = folder;
                prepare(folder);

                DateTime end = DateTime.Now.AddSeconds(90);
                closer.Tick += delegate {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (f == dialog)
                        {
                            if (DateTime.Now > end) f.DialogResult = DialogResult.Abort;
                            continue;
                        }
                        lock (boxes) boxes.Add(f.Text);
                        f.BeginInvoke(new MethodInvoker(f.Close));
                    }
                };
                closer.Start();
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                check(folder);
            }
            finally
            {
                closer.Stop();
                IrisGlobalConfigObject.executableFolderPath = exeFolder;
                Directory.SetCurrentDirectory(shipped);
                Machine.Reset();
                Directory.Delete(folder, true);
            }
        }
    }
}
