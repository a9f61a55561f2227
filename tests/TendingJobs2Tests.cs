using System;
using System.IO;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// Tending and Maintenance jobs and automatic jobs, run through the program itself
    /// (IrisProgram): values are typed into the program's own boxes (text, then Return) and the
    /// boards' stand-ins are watched.
    /// </summary>
    public class TendingJobs2Tests
    {
        /// <summary>The scripts, run on the UI thread every 100 ms after start-up.</summary>
        public static class Scripts
        {
            /// <summary>
            /// Shared by every script. stage picks the step a script is in. mark holds the tick (in
            /// IdleSpit, a byte count) that a later wait is measured from. Both start at zero and
            /// nothing here resets them.
            /// </summary>
            static int stage, mark;

            /// <summary>
            /// Reads a private control or member of the GUI by name through IrisProgram.Field and
            /// casts it to T, so naming the wrong type throws InvalidCastException.
            /// </summary>
            static T Box<T>(IrisGUI gui, string name)
            {
                return (T)IrisProgram.Field(gui, name);
            }

            /// <summary>Colour 5 and white 8 inches of water; then 25, beyond the box's 20, is refused.</summary>
            public static string VacuumTargets(IrisGUI gui, int tick)
            {
                // vac0 and vac1 are the colour and white setting boxes; read0 and read1 are the
                // readings shown for them.
                MetricEnglishConversionTextBox vac0 = Box<MetricEnglishConversionTextBox>(gui, "vac0Setting_MetricEnglishConversionTextBox");
                MetricEnglishConversionTextBox vac1 = Box<MetricEnglishConversionTextBox>(gui, "vac1Setting_MetricEnglishConversionTextBox");
                MetricEnglishConversionTextBox read0 = Box<MetricEnglishConversionTextBox>(gui, "vac0Reading_MetricEnglishConversionTextBox");
                MetricEnglishConversionTextBox read1 = Box<MetricEnglishConversionTextBox>(gui, "vac1Reading_MetricEnglishConversionTextBox");
                VacuumBoard board = Machine.Board<VacuumBoard>();
                // The first tick types both targets and checks the board straight away, so Enter
                // must carry a value through to the board before it returns.
                if (tick == 0)
                {
                    IrisProgram.Enter(vac0, "5");
                    IrisProgram.Enter(vac1, "8");
                    // 5 inches is the low calibration point (142 counts); 8 lies above it.
                    if (board.TargetCounts(0) != 142 || board.TargetCounts(1) <= 142)
                        return "targets " + board.TargetCounts(0) + " " + board.TargetCounts(1);
                    return null;
                }
                // Later ticks wait for both readings to come within 0.2 inches of 5 and 8. After
                // tick 150 the wait ends as a failure that reports the readings.
                if (Math.Abs(read0.Value - 5) > 0.2 || Math.Abs(read1.Value - 8) > 0.2)
                    return tick < 150 ? null : "readings " + read0.Value + " " + read1.Value;
                // White's counts are saved so the refused entry can be shown to leave channel 1
                // alone as well as channel 0.
                short white = board.TargetCounts(1);
                IrisProgram.Enter(vac0, "25");
                // 25 must be refused outright: the box keeps 5 and neither target count moves.
                if (vac0.Value != 5 || board.TargetCounts(0) != 142 || board.TargetCounts(1) != white)
                    return "25 taken: " + vac0.Value + " " + board.TargetCounts(0);
                // "set" is the result the test expects once the program is asked to leave through
                // File > Exit.
                return IrisProgram.FileExit(gui, "set");
            }

            /// <summary>Colour heads 50, white 42: the water loops and the heads on them follow; 62 and 20 are refused.</summary>
            public static string HeadTemperatureTargets(IrisGUI gui, int tick)
            {
                HeaterBoard heater = Machine.Board<HeaterBoard>();
                if (tick == 0)
                {
                    heater.TimeConstantSeconds = 0.5;
                    IrisProgram.Enter(Box<NumericTextBox>(gui, "headTemp0Setting_NumericTextBox"), "50");
                    IrisProgram.Enter(Box<NumericTextBox>(gui, "headTemp1Setting_NumericTextBox"), "42");
                    // Tending takes 25 to 60 degrees; the box refuses the rest and keeps 50.
                    NumericTextBox colour = Box<NumericTextBox>(gui, "headTemp0Setting_NumericTextBox");
                    IrisProgram.Enter(colour, "62");
                    IrisProgram.Enter(colour, "20");
                    // The box must still read 50, and the board's water set points must match
                    // DegreesToCounts of 50 and 42. This shows the refused 62 and 20 never reached
                    // the board.
                    if (colour.Value != 50 || heater.WaterSetPointCounts(0) != HeaterBoard.DegreesToCounts(50) || heater.WaterSetPointCounts(1) != HeaterBoard.DegreesToCounts(42))
                        return "set points " + colour.Value + " " + heater.WaterSetPointCounts(0) + " " + heater.WaterSetPointCounts(1);
                    return null;
                }
                // Reads the GUI's tendingManager member, whose head statistics give the
                // temperatures the heads actually reached.
                ZenlaVoTending tending = Box<ZenlaVoTending>(gui, "tendingManager");
                string seen = "";
                bool following = true;
                // Scans addresses 0 to 15 and skips those with no head. A head whose name contains
                // "white", in any case, must be within 0.5 degrees of 42; every other head must be
                // within 0.5 of 50. For example, a colour head at 49.6 passes and one at 49.4
                // keeps the script waiting. seen collects every name and temperature for the
                // failure message.
                for (int address = 0; address < 16; address++)
                {
                    ZenlaVoHeadStats head = tending.GetHeadStatsAtAddress(address);
                    if (head == null) continue;
                    seen += head.Name + " " + head.HeadTemp + "; ";
                    following &= Math.Abs(head.HeadTemp - (head.Name.ToLower().Contains("white") ? 42 : 50)) < 0.5;
                }
                if (!following)
                    return tick < 150 ? null : seen;
                return IrisProgram.FileExit(gui, "followed");
            }

            /// <summary>
            /// Cyan's float reads low: auto-fill pulses its pump; full: no more pulses. Low for
            /// longer than the ink-out interval: the ink-out warning, auto-fill off.
            /// </summary>
            public static string AutoFill(IrisGUI gui, int tick)
            {
                HeaterBoard heater = Machine.Board<HeaterBoard>();
                VacuumBoard vacuum = Machine.Board<VacuumBoard>();
                CheckBox autoFill = Box<CheckBox>(gui, "enableAutoFill_CheckBox");
                switch (stage)
                {
                    case 0:
                        if (!autoFill.Checked) return "auto-fill off at start";
                        // Setting bit 0 makes the float read low, which the summary calls cyan's,
                        // so auto-fill should start pump 0.
                        heater.FloatBits = 0x0001;
                        stage++;
                        break;
                    case 1:
                        // As soon as pump 0 runs, the float is cleared to read full and mark
                        // records the tick. If no pump starts by tick 100, the script fails.
                        if (vacuum.PumpRunning(0)) { heater.FloatBits = 0; mark = tick; stage++; }
                        else if (tick > 100) return "no fill";
                        break;
                    case 2:
                        // The pump gets 10 ticks to stop after the float reads full; running
                        // beyond that counts as filling a full tank. After 40 ticks the float goes
                        // low again and is never cleared.
                        if (vacuum.PumpRunning(0) && tick > mark + 10) return "filled a full tank";
                        if (tick < mark + 40) break;
                        heater.FloatBits = 0x0001;
                        stage++;
                        break;
                    case 3:
                        // The test cuts inkOutInterval to 5 seconds, which is about 50 ticks at
                        // 100 ms. The program must untick auto-fill within 200 ticks of mark.
                        if (autoFill.Checked) return tick < mark + 200 ? null : "no ink-out";
                        mark = tick;
                        stage++;
                        break;
                    default:
                        // With auto-fill off, pump 0 must stop within 10 ticks and stay off until
                        // tick mark + 30.
                        if (vacuum.PumpRunning(0) && tick > mark + 10) return "filled after ink-out";
                        if (tick < mark + 30) break;
                        return IrisProgram.FileExit(gui, "ink out");
                }
                return null;
            }

            /// <summary>Once the carriage is home and the heads warm, the rest-jet timer spits image data through the heads.</summary>
            public static string IdleSpit(IrisGUI gui, int tick)
            {
                RichTextBox log = Box<RichTextBox>(gui, "status_RichTextBox");
                if (tick == 0)
                    Machine.Board<HeaterBoard>().TimeConstantSeconds = 0.5;
                // mark stays zero until the log shows the carriage homed. It then becomes the
                // bytes received so far plus one, so one further byte passes. For example, 0 bytes
                // at homing gives mark 1. The plus one also keeps mark non-zero, so this block
                // runs once.
                if (mark == 0)
                {
                    if (!log.Text.Contains("Carriage homed")) return null;
                    mark = (int)Machine.Carriage.ImageBytesReceived + 1;
                }
                // A voltage error during the idle spit ends the run at once instead of waiting out
                // the 200 ticks.
                if (log.Text.Contains("error setting voltages for idle spit")) return "voltages";
                if (Machine.Carriage.ImageBytesReceived < mark)
                    return tick < 200 ? null : "no spit";
                return IrisProgram.FileExit(gui, "spat");
            }

            /// <summary>
            /// Run Pump with white1 chosen and 1500 ms: white1's fill pump runs for that long. An
            /// empty box, or 0, runs nothing.
            /// </summary>
            public static string RunPump(IrisGUI gui, int tick)
            {
                VacuumBoard board = Machine.Board<VacuumBoard>();
                IntegerTextBox time = Box<IntegerTextBox>(gui, "runPump_IntegerTextBox");
                Button run = Box<Button>(gui, "runPump_Button");
                switch (stage)
                {
                    case 0:
                        // Chooses white1, types 1500 ms and calls the click handler directly, with
                        // the button as sender.
                        Box<ComboBox>(gui, "inkManagementTank_ComboBox").SelectedItem = "white1";
                        IrisProgram.Enter(time, "1500");
                        IrisProgram.Call(gui, "runPump_Button_Click", run, EventArgs.Empty);
                        mark = tick;
                        stage++;
                        break;
                    case 1:
                        // Pump 4, the one the summary gives white1, must start within 10 ticks,
                        // and none of the other 11 pumps may run.
                        if (!board.PumpRunning(4))
                            return tick < mark + 10 ? null : "no pump";
                        for (int pump = 0; pump < 12; pump++)
                            if (pump != 4 && board.PumpRunning(pump)) return "pump " + pump;
                        stage++;
                        break;
                    case 2:
                        // 1500 ms is 15 ticks at 100 ms. The pump must be off by 25 ticks after
                        // mark, and being already off before 12 fails as too short.
                        if (board.PumpRunning(4))
                            return tick < mark + 25 ? null : "pump runs on";
                        if (tick < mark + 12) return "stopped after " + (tick - mark) + " ticks";
                        // Clicks once with an empty box and once with "0". For 10 ticks after
                        // that, pump 4 must not run.
                        time.Text = "";
                        IrisProgram.Call(gui, "runPump_Button_Click", run, EventArgs.Empty);
                        time.Text = "0";
                        IrisProgram.Call(gui, "runPump_Button_Click", run, EventArgs.Empty);
                        mark = tick;
                        stage++;
                        break;
                    default:
                        if (board.PumpRunning(4)) return "ran with an empty box or 0";
                        if (tick < mark + 10) break;
                        return IrisProgram.FileExit(gui, "pumped");
                }
                return null;
            }

            /// <summary>
            /// The recirculation timer with its box off opens nothing; on, both white recirculation
            /// valves open for the recirculation time (cut to 1 s before start-up uses it).
            /// </summary>
            public static string Recirculation(IrisGUI gui, int tick)
            {
                VacuumBoard board = Machine.Board<VacuumBoard>();
                CheckBox enable = Box<CheckBox>(gui, "enableRecirculation_CheckBox");
                switch (stage)
                {
                    case 0:
                        // Writes the private recirculateDuration through reflection on the first
                        // tick, so the 1-second time applies when start-up recirculates.
                        typeof(IrisGUI).GetField("recirculateDuration", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .SetValue(gui, TimeSpan.FromSeconds(1));
                        stage++;
                        break;
                    case 1:
                        // Start-up's recirculation (after the homing questions) opens, then ends.
                        if (board.ValveOpen(0) && board.ValveOpen(1)) stage++;
                        else if (tick > 100) return "no start-up recirculation";
                        break;
                    case 2:
                        // Once both valves have closed, which must happen by tick 150, the box is
                        // unticked and the timer handler is fired by hand.
                        if (board.ValveOpen(0) || board.ValveOpen(1))
                            return tick < 150 ? null : "start-up recirculation runs on";
                        enable.Checked = false;
                        IrisProgram.Call(gui, "RecirculateTimer_Tick", gui, EventArgs.Empty);
                        mark = tick;
                        stage++;
                        break;
                    case 3:
                        // With the box off, both valves must stay shut for 10 ticks.
                        if (board.ValveOpen(0) || board.ValveOpen(1)) return "recirculated with the box off";
                        if (tick < mark + 10) break;
                        enable.Checked = true;
                        IrisProgram.Call(gui, "RecirculateTimer_Tick", gui, EventArgs.Empty);
                        // With the box on, the handler must open both valves before it returns.
                        if (!board.ValveOpen(0) || !board.ValveOpen(1)) return "valves shut";
                        mark = tick;
                        stage++;
                        break;
                    default:
                        if (board.ValveOpen(0) || board.ValveOpen(1))
                            return tick < mark + 40 ? null : "valves left open";
                        // The valves must close within 40 ticks, but not before 8, which brackets
                        // the 1-second (10-tick) duration.
                        if (tick < mark + 8) return "closed after " + (tick - mark) + " ticks";
                        return IrisProgram.FileExit(gui, "recirculated");
                }
                return null;
            }

            /// <summary>The start-up log: the saved uni lamp mode is unknown, an error line is written.</summary>
            public static string StatusLog(IrisGUI gui, int tick)
            {
                RichTextBox log = Box<RichTextBox>(gui, "status_RichTextBox");
                string colours = "";
                // Finds the first occurrence of each line, selects it and compares its
                // SelectionColor with red and black by ARGB value; any other colour is reported by
                // name. The test expects "red black": the error in red, the info line in black.
                foreach (string line in new[] { "ERROR:  Could not select the saved unidirectional bulb mode.", "INFO:  Printer initialization complete." })
                {
                    int at = log.Text.IndexOf(line);
                    if (at < 0) return "missing " + line;
                    log.Select(at, line.Length);
                    colours += (log.SelectionColor.ToArgb() == System.Drawing.Color.Red.ToArgb() ? "red" : log.SelectionColor.ToArgb() == System.Drawing.Color.Black.ToArgb() ? "black" : log.SelectionColor.ToString()) + " ";
                }
                return IrisProgram.FileExit(gui, colours.Trim());
            }

            /// <summary>Left idle: heads and tanks cool to their sleep temperatures, then the water pumps and the vacuum blower go off.</summary>
            public static string Idle(IrisGUI gui, int tick)
            {
                // Idle passes when the heater's pumps and table vacuum 0 are off and the
                // footswitch is enabled. Until then it waits, up to tick 150.
                HeaterBoard heater = Machine.Board<HeaterBoard>();
                MotionIOBoard io = Machine.Board<MotionIOBoard>();
                // The post-print timeout is held to at least 30 minutes at start (CheckEntries); shorten the timer itself.
                if (tick == 0)
                    ((System.Timers.Timer)IrisProgram.Field(gui, "postPrintTimeoutTimer")).Interval = 2000;
                // System.Timers.Timer takes Interval in milliseconds, so the post-print timeout
                // fires after 2 seconds.
                if (heater.PumpOn || io.TableVacuum0 || !io.FootswitchEnabled)
                    return tick < 150 ? null : string.Format("still on: pumps {0} vacuum {1} footswitch {2}", heater.PumpOn, io.TableVacuum0, io.FootswitchEnabled);
                return IrisProgram.FileExit(gui, "idle");
            }
        }

        [Fact]
        public void VacuumTargetsReachTheVacuumBoardAndTheReadingsFollow()
        {
            // The folder is kept so the run's constants.config can be read after the program has
            // exited.
            string folder = null;
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "VacuumTargets", 60, f => folder = f);

            Assert.True(outcome.Result == "set", outcome.Result + outcome.Log);
            // The typed targets must have been written back to the settings file, not just sent to
            // the board.
            string constants = File.ReadAllText(Path.Combine(folder, "constants.config"));
            Assert.Contains("vacuumTargetInches=\"5\"", constants);
            Assert.Contains("whiteVacuumTargetInches=\"8\"", constants);
        }

        [Fact]
        public void AutoFillFollowsTheFloatAndWarnsWhenTheInkRunsOut()
        {
            // Cuts the ink-out interval from five minutes to five seconds so the warning comes
            // within the script's wait.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "AutoFill", 60,
                f => IrisProgram.Edit(f, "constants.config", "inkOutInterval=\"00:05:00\"", "inkOutInterval=\"00:00:05\""));

            Assert.True(outcome.Result == "ink out", outcome.Result + outcome.Log);
            // The ink-out warning must have been shown as a box titled "Ink Bottle Empty".
            Assert.Contains("Ink Bottle Empty", outcome.Boxes);
        }

        /// <summary>
        /// The waveform files waveformmaps.xml names, in the install folder: three text values,
        /// then a 36-byte record per head.
        /// </summary>
        static void WriteWaveforms(string exeFolder)
        {
            // The waveforms folder is made in the parent of the given folder, not inside it.
            string folder = Path.Combine(Path.GetDirectoryName(exeFolder), "waveforms");
            Directory.CreateDirectory(folder);
            // Twelve 36-byte records, filled with the printable byte values 32 to 121 repeating
            // every 90 bytes. For example, byte 90 is 32 again.
            byte[] records = new byte[12 * 36];
            for (int i = 0; i < records.Length; i++)
                records[i] = (byte)(32 + i % 90);
            foreach (string name in new[] { "T1000_600.wfm", "T1000_300.wfm" })
                using (FileStream file = File.Create(Path.Combine(folder, name)))
                {
                    // The three text values are "1.0", "0.0" and "0.0", each ending in a newline.
                    // Both files get the same header and records.
                    byte[] text = System.Text.Encoding.ASCII.GetBytes("1.0\n0.0\n0.0\n");
                    file.Write(text, 0, text.Length);
                    file.Write(records, 0, records.Length);
                }
        }

        [Fact]
        public void IdleSpitFiresTheHeadsAtHome()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "IdleSpit", 60, f =>
            {
                // A 2-second rest-jet interval lets the spit come soon after homing, and
                // WriteWaveforms supplies waveform files for the heads.
                IrisProgram.Edit(f, "constants.config", "restJetInterval=\"00:05:00\"", "restJetInterval=\"00:00:02\"");
                WriteWaveforms(f);
            }, "Home Carriage?");

            Assert.True(outcome.Result == "spat", outcome.Result + outcome.Log);
        }

        [Fact]
        public void IdleTimersCoolTheHeadsAndTanksAndTurnThePumpsAndBlowerOff()
        {
            // Shortens both head cooling timeouts and the tank cooling timeout to one or two
            // seconds.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "Idle", 60, f =>
                IrisProgram.Edit(f, "constants.config", "headCoolingTimeout=\"01:00:00\" headCoolingActiveTimeout=\"00:10:00\" tankCoolingTimeout=\"02:00:00\"",
                    "headCoolingTimeout=\"00:00:02\" headCoolingActiveTimeout=\"00:00:01\" tankCoolingTimeout=\"00:00:02\""));

            Assert.True(outcome.Result == "idle", outcome.Result + outcome.Log);
            Assert.Contains("Cooling heads.", outcome.Log);
            Assert.Contains("Cooling tanks.", outcome.Log);
            Assert.Contains("Heads cooled.  Turning off water pumps.", outcome.Log);
            Assert.Contains("Turning off vacuum blower.", outcome.Log);
        }

        [Fact]
        public void HeadTemperatureTargetsReachTheHeaterBoardAndTheHeadsFollow()
        {
            string folder = null;
            // The folder is kept so heaterSettings.config can be checked for both saved targets.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "HeadTemperatureTargets", 60, f => folder = f);

            Assert.True(outcome.Result == "followed", outcome.Result + outcome.Log);
            string heaters = File.ReadAllText(Path.Combine(folder, "heaterSettings.config"));
            Assert.Contains("targetDegrees=\"50\"", heaters);
            Assert.Contains("targetDegrees=\"42\"", heaters);
        }

        [Fact]
        public void RunPumpRunsTheChosenTanksFillPumpForTheTimeGiven()
        {
            // No setup lambda: the pump run uses the constants as they stand.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "RunPump", 60);

            Assert.True(outcome.Result == "pumped", outcome.Result + outcome.Log);
        }

        [Fact]
        public void RecirculationTimerOpensTheWhiteValvesOnlyWithItsBoxOn()
        {
            // No setup lambda: the script itself shortens the recirculation time through
            // reflection.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "Recirculation", 60);

            Assert.True(outcome.Result == "recirculated", outcome.Result + outcome.Log);
        }

        [Fact]
        public void StatusLogShowsErrorsInRedAndWritesThemToTheEventLog()
        {
            string folder = null;
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "StatusLog", 60, f =>
            {
                folder = f;
                // An unknown saved mode makes start-up write the error line that the script looks
                // for in red.
                IrisProgram.Edit(f, "constants.config", "uniBulbMode=\"Uni Lamps Off\"", "uniBulbMode=\"No Such Mode\"");
            });

            Assert.True(outcome.Result == "red black", outcome.Result + outcome.Log);
            // Searches every .log file under eventlog, including subfolders, for the error line,
            // then checks that the matching file holds "EntryType: 1".
            string entry = Array.Find(Directory.GetFiles(Path.Combine(folder, "eventlog"), "*.log", SearchOption.AllDirectories),
                file => File.ReadAllText(file).Contains("ERROR:  Could not select the saved unidirectional bulb mode."));
            Assert.NotNull(entry);
            Assert.Contains("EntryType: 1", File.ReadAllText(entry));
        }
    }
}
