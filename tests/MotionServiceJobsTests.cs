using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galil;
using VeltaDex.GUIControls;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using VeltaDex.Motion;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The Motion and Service tab jobs: the Motion tab's buttons, Update Galil Firmware and Profile
    /// Gantry run through the program itself (IrisProgram); the controller without an answer and
    /// Calibrate Voltages through the objects IrisGUI builds for them.
    /// </summary>
    public class MotionServiceJobsTests : IDisposable
    {
        /// <summary>Opens the controller's commands to the tests.</summary>
        class Motion : IrisDMCMotion
        {
            public Motion() : base(new IrisMotionConfigurationSection()) { }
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

        [Fact]
        public void ControllerThatDoesNotAnswerGivesDMCCommException()
        {
            Machine.GalilResponding = false;
            Assert.Throws<DMCCommException>(() => motion.InitController());

            Machine.GalilResponding = true;
            motion.InitController();
            Machine.GalilResponding = false;
            Assert.Throws<DMCCommException>(() => motion.Send("MG _TPZ"));
            Assert.Throws<DMCCommException>(() => motion.ResetController());
        }

        /// <summary>The scripts, run on the UI thread every 100 ms after start-up while no box is open.</summary>
        public static class Scripts
        {
            static int stage, mark;
            static string log;

            static bool Logged(IrisGUI gui, string text)
            {
                log = ((RichTextBox)IrisProgram.Field(gui, "status_RichTextBox")).Text;
                return log.Contains(text);
            }

            static int Count(string text)
            {
                return log.Split(new[] { text }, StringSplitOptions.None).Length - 1;
            }

            /// <summary>Waits for the wait dialogs and for every axis to stop.</summary>
            static bool Still(IrisGUI gui)
            {
                foreach (Form f in Application.OpenForms)
                    if (f != gui && f.Visible) return false;
                return !Machine.CarriageAxis.Moving && !Machine.GantryXAxis.Moving && !Machine.GantryYAxis.Moving
                    && ((Control)IrisProgram.Field(gui, "sendCarriageAbsolute_Button")).Enabled && ((Control)IrisProgram.Field(gui, "sendGantryAbsolute_Button")).Enabled;
            }

            /// <summary>
            /// The carriage motor makes 6100 steps an inch, not the 5900 the controller starts
            /// with. Park before homing is refused; Home Carriage, Calibrate Carriage, Move
            /// Carriage to 30 in, Park Carriage; Home Gantry, Move Gantry to 12.5 in, Park Gantry.
            /// </summary>
            public static string MotionTab(IrisGUI gui, int tick)
            {
                if (tick > 550) return "stage " + stage + "\n" + log;
                if (stage > 0 && !Still(gui)) return null;
                switch (stage)
                {
                    case 0:
                        // As if the carriage's motor had been changed while the machine was off.
                        Machine.CarriageAxis.MotorCountsPerInch = 6100;
                        Machine.CarriageAxis.MotorOffset = -Machine.CarriageAxis.Inches * 6100;
                        IrisProgram.Post(gui, "parkCarriage_Button_Click");
                        break;
                    case 1:
                        IrisProgram.Post(gui, "homeCarriage_Button_Click");
                        break;
                    case 2:
                        if (!Logged(gui, "Carriage homed")) return null;
                        IrisProgram.Post(gui, "calibrateCarriage_Button_Click");
                        break;
                    case 3:
                        if (!Logged(gui, "Carriage calibrated:  6100.00 motor steps per inch.")) return null;
                        IrisProgram.Enter((NumericTextBox)IrisProgram.Field(gui, "sendCarriageAbsolute_MetricEnglishConversionTextBox"), "30");
                        IrisProgram.Post(gui, "sendCarriageAbsolute_Button_Click");
                        mark = tick;
                        break;
                    case 4:
                        if (tick < mark + 5) return null;
                        IrisProgram.Running.Seen["carriage"] = Machine.CarriageLinearEncoderCounts.ToString();
                        IrisProgram.Post(gui, "parkCarriage_Button_Click");
                        mark = tick;
                        break;
                    case 5:
                        if (tick < mark + 5) return null;
                        IrisProgram.Running.Seen["parked"] = ((IrisDMCMotion)IrisProgram.Field(gui, "motionControl")).CarriageIsHome.ToString();
                        IrisProgram.Post(gui, "homeGantry_Button_Click");
                        break;
                    case 6:
                        if (!((IrisDMCMotion)IrisProgram.Field(gui, "motionControl")).GantryHasHomed) return null;
                        IrisProgram.Enter((NumericTextBox)IrisProgram.Field(gui, "sendGantryAbsolute_MetricEnglishConversionTextBox"), "12.5");
                        IrisProgram.Post(gui, "sendGantryAbsolute_Button_Click");
                        mark = tick;
                        break;
                    case 7:
                        if (tick < mark + 5) return null;
                        IrisProgram.Running.Seen["gantry"] = Machine.GantryXAxis.LinearCounts + " " + Machine.GantryYAxis.LinearCounts;
                        IrisProgram.Post(gui, "parkGantry_Button_Click");
                        mark = tick;
                        break;
                    default:
                        if (tick < mark + 5) return null;
                        IrisProgram.Running.Seen["gantryParked"] = Machine.GantryXAxis.LinearCounts + " " + Machine.GantryYAxis.LinearCounts;
                        return IrisProgram.FileExit(gui, "moved");
                }
                stage++;
                return null;
            }

            /// <summary>
            /// Update Galil Firmware with a file that is no DMC program (refused), then with the
            /// printer's program: the controller restarts it, so the carriage must be homed again,
            /// which the new program does.
            /// </summary>
            public static string FirmwareUpdate(IrisGUI gui, int tick)
            {
                if (tick > 400) return "stage " + stage + "\n" + log;
                string folder = IrisGlobalConfigObject.executableFolderPath;
                switch (stage)
                {
                    case 0:
                        if (!Logged(gui, "Carriage homed") || !Still(gui)) return null;
                        File.WriteAllBytes(folder + "other.dmc", new byte[] { 0x7F, 0x45, 0x4C, 0x46, 0, 1 });
                        File.WriteAllText(folder + "printer.dmc", DMCController.FactoryProgram);
                        IrisProgram.Post(gui, "updateGalilFirmware_Button_Click");
                        break;
                    case 1:
                        if (!IrisProgram.ChooseFile(folder + "other.dmc")) return null;
                        break;
                    case 2:
                        if (!Still(gui)) return null;
                        IrisProgram.Post(gui, "updateGalilFirmware_Button_Click");
                        break;
                    case 3:
                        if (!IrisProgram.ChooseFile(folder + "printer.dmc")) return null;
                        break;
                    case 4:
                        if (!Still(gui)) return null;
                        IrisProgram.Post(gui, "parkCarriage_Button_Click");
                        break;
                    case 5:
                        if (!Still(gui)) return null;
                        IrisProgram.Post(gui, "homeCarriage_Button_Click");
                        break;
                    default:
                        if (!Logged(gui, "Carriage homed") || Count("Carriage homed") < 2 || !Still(gui)) return null;
                        return IrisProgram.FileExit(gui, "updated");
                }
                stage++;
                return null;
            }

            /// <summary>
            /// Profile Gantry once the gantry is home, with the dialog's step widened to an inch so
            /// the 50 ms settle checks per point stay short: profile.xml is replaced (the old one
            /// kept as a backup) and loads back.
            /// </summary>
            public static string ProfileGantry(IrisGUI gui, int tick)
            {
                if (tick > 500) return "stage " + stage + "\n" + log;
                string folder = IrisGlobalConfigObject.executableFolderPath;
                switch (stage)
                {
                    case 0:
                        if (!((IrisDMCMotion)IrisProgram.Field(gui, "motionControl")).GantryHasHomed || !Still(gui)) return null;
                        IrisProgram.Running.Seen["old"] = File.ReadAllText(folder + "profile.xml");
                        GantryProfilingDialog.MicronMoveDistance = 25400;
                        IrisProgram.Post(gui, "profileGantry_Button_Click");
                        mark = tick;
                        break;
                    default:
                        if (tick < mark + 10 || !Still(gui) || !gui.Enabled) return null;
                        List<IrisGantryProfilePosition> profile = ((IrisGlobalConfigObject)IrisProgram.Field(gui, "configObject")).LoadGantryProfile(IrisGlobalConfigObject.ProfilePath);
                        IrisProgram.Running.Seen["profile"] = string.Join(";", profile.Select(p => p.EncoderPositionX + "," + p.EncoderPositionY + "," + p.XMotorCounts + "," + p.YMotorCounts));
                        return IrisProgram.FileExit(gui, "profiled");
                }
                stage++;
                return null;
            }
        }

        [Fact]
        public void MotionTabHomesCalibratesMovesAndParksCarriageAndGantry()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "MotionTab", 90,
                f => IrisProgram.Edit(f, "constants.config", "gantryHomePositionInches=\"0.0\"", "gantryHomePositionInches=\"2.0\""), "Clear Table");

            Assert.True(outcome.Result == "moved", outcome.Result + outcome.Log);
            Assert.Equal("Park Carriage", outcome.Boxes.Except(new[] { "Home Carriage?", "Home Gantry?", "Clear Table" }).Single());
            Assert.Equal((30 * 25400).ToString(), outcome.Seen["carriage"]);
            Assert.Equal("True", outcome.Seen["parked"]);
            Assert.Equal("317500 317500", outcome.Seen["gantry"]);
            Assert.Equal("50800 50800", outcome.Seen["gantryParked"]);
        }

        [Fact]
        public void FirmwareUpdateInstallsADmcProgramThatTheControllerRestartsAndRefusesOtherFiles()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "FirmwareUpdate", 60, null, "Home Carriage?", "Clear Table");

            Assert.True(outcome.Result == "updated", outcome.Result + outcome.Log);
            Assert.Contains("ERROR:  Downloading for Galil motion controller firmware failed", outcome.Log);
            Assert.Equal(new[] { "Home Carriage?", "Home Gantry?", "Downloading Firmware Error!", "Update Galil Firmware", "Park Carriage", "Clear Table" }, outcome.Boxes);
        }

        [Fact]
        public void GantryProfileReplacesProfileXmlAndLoadsBack()
        {
            string folder = null;
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "ProfileGantry", 60, f => folder = f, "Home Gantry?");

            Assert.True(outcome.Result == "profiled", outcome.Result + outcome.Log);
            string backup = Assert.Single(Directory.GetFiles(folder, "profileBackup*.xml"));
            Assert.Equal(outcome.Seen["old"], File.ReadAllText(backup));
            Assert.False(File.Exists(Path.Combine(folder, "tempprofile.xml")));
            // 3.4, 4.4 ... 60.4 inches on the linear encoders (zero at home), 0.8 motor counts a micron.
            Assert.Equal(string.Join(";", Enumerable.Range(0, 58).Select(i => 86360 + i * 25400).Select(e => e + "," + e + "," + e * 4 / 5 + "," + e * 4 / 5)),
                outcome.Seen["profile"]);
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
