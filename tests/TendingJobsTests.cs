/*
 * Drives the running program through scripts that IrisProgram.Run calls by name on the UI thread,
 * then checks the outcome it returns. A script returns null to be called again on the next tick,
 * or a string to finish, and that string becomes Outcome.Result. Purge is a small state machine
 * keyed on the static stage field that waits on the status log and the simulated boards. The
 * shut-down tests only flip a board flag once, and AssertShutDown checks the state the program
 * leaves behind.
 */
using System;
using System.Windows.Forms;
using VeltaDex.Hosts;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The purge job and the automatic shut-downs, run through the program itself (IrisProgram).
    /// </summary>
    public class TendingJobsTests
    {
        /// <summary>The scripts, run on the UI thread every 100 ms after start-up.</summary>
        public static class Scripts
        {
            /// <summary>
            /// Purge keeps its step here between ticks; nothing in this class resets it. After step
            /// 4 it holds the tick of the last click rather than a step number.
            /// </summary>
            static int stage;

            /// <summary>Purge white and colour once the carriage is home, then exit.</summary>
            public static string Purge(IrisGUI gui, int tick)
            {
                // Each step that waits re-reads this log's text on every tick until the message it
                // needs appears.
                RichTextBox log = (RichTextBox)IrisProgram.Field(gui, "status_RichTextBox");
                switch (stage)
                {
                    case 0:
                        // Not yet home: refused with a warning.
                        IrisProgram.Call(gui, "purgeColor_Button_Click", gui, EventArgs.Empty);
                        stage++;
                        break;
                    case 1:
                        // A break without stage++ retries on the next tick; the test answers yes
                        // to "Home Carriage?", and this step waits for the homing message.
                        if (!log.Text.Contains("Carriage homed")) break;
                        IrisProgram.Call(gui, "purgeWhite_Button_Click", gui, EventArgs.Empty);
                        IrisProgram.Call(gui, "purgeColor_Button_Click", gui, EventArgs.Empty);
                        stage++;
                        break;
                    case 2:
                        VacuumBoard board = Machine.Board<VacuumBoard>();
                        // Waits until both purge groups report running; the default case treats
                        // group 1 as the white one.
                        if (board.PurgeRunning(0) && board.PurgeRunning(1)) stage++;
                        break;
                    case 3:
                        // Split yields one more piece than there are matches, e.g. one "Finished
                        // purging" gives 2 pieces, so this waits for two finished messages.
                        if (log.Text.Split(new[] { "Finished purging" }, StringSplitOptions.None).Length < 3) break;
                        // A dry white float blocks the white purge.
                        Machine.Board<HeaterBoard>().FloatBits = 0xFFF0;
                        stage++;
                        break;
                    case 4:
                        ZenlaVoTending tending = (ZenlaVoTending)IrisProgram.Field(gui, "tendingManager");
                        // Waits until tending has read the new float bits and reports white1 LOW,
                        // so the next click meets a dry tank.
                        if (tending.TankModules["white1"].InkLevelStatus != DoubleBoardLib.HeaterDoubleBoard.FloatStatus.LOW) break;
                        IrisProgram.Call(gui, "purgeWhite_Button_Click", gui, EventArgs.Empty);
                        // Later ticks fall to default as long as this tick is above 4.
                        stage = tick;
                        break;
                    default:
                        // Any tick on which group 1 runs ends the run with this failure text.
                        if (Machine.Board<VacuumBoard>().PurgeRunning(1)) return "white purged with a dry float";
                        // Waits 10 ticks after the click, e.g. a click at tick 80 can exit no
                        // earlier than tick 90.
                        if (tick < stage + 10) break;
                        return IrisProgram.FileExit(gui, "purged");
                }
                return null;
            }

            /// <summary>
            /// Returning a string on the first tick ends the script, so the shut-down that follows
            /// is the program's own.
            /// </summary>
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

            /// <summary>
            /// Three short carriage-board dropouts: 1.2 s off the bus (one or two failed tending reads
            /// in a row), then 3 s back on it (good reads in between); then exit.
            /// </summary>
            public static string CarriageDropouts(IrisGUI gui, int tick)
            {
                // The board is off while tick % 42 is 0–11 and on for 12–41, e.g. off at ticks
                // 42–53 and on at 54–83.
                Machine.Carriage.Plugged = tick % 42 >= 12;
                // 3 * 42 + 20 = 146, so the script exits at tick 146 with the board plugged in.
                return tick < 3 * 42 + 20 ? null : IrisProgram.FileExit(gui, "dropped out three times");
            }
        }

        internal static void AssertShutDown(IrisProgram.Outcome outcome)
        {
            // Folds every checked field, the message boxes and the log into one message, so any
            // failing assert shows the whole end state.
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
            // The script is named by method within the Scripts class.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "PressEStop");

            AssertShutDown(outcome);
            Assert.Contains("The emergency stop is enabled.  The program must shut down.", outcome.Log);
            Assert.Contains("Emergency Stop Detected!", outcome.Boxes);
        }

        [Fact]
        public void UnpluggedHeaterBoardShutsThePrinterDown()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "UnplugHeaterBoard");

            AssertShutDown(outcome);
            Assert.Contains("Heater module has been absent for 3 cycles", outcome.Log);
            Assert.Contains("Heater Module Absent!", outcome.Boxes);
        }

        [Fact]
        public void ShortCarriageDropoutsLeaveTendingRunning()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "CarriageDropouts");

            // The log is added to the message so a wrong result shows what the program printed.
            Assert.True(outcome.Result == "dropped out three times", outcome.Result + outcome.Log);
            // Short dropouts must not reach the absence message that the heater-board test sees
            // end in a shut-down.
            Assert.DoesNotContain("Carriage module has been absent", outcome.Log);
        }

        [Fact]
        public void PurgeRunsThePurgeGroupsOnlyWithTheCarriageHomeAndInkInTheTanks()
        {
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "Purge", answerYes: "Home Carriage?");

            Assert.True(outcome.Result == "purged", outcome.Result + outcome.Log);
            Assert.Contains("The carriage must be at home before heads can be purged.", outcome.Log);
        }
    }
}
