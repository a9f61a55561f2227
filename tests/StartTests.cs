using System;
using System.Windows.Forms;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The program's start against the stand-ins and File > Exit, run through the program itself
    /// (IrisProgram).
    /// </summary>
    public class StartTests
    {
        /// <summary>The scripts, run on the UI thread every 100 ms after start-up.</summary>
        public static class Scripts
        {
            static int stage;

            /// <summary>
            /// Once the carriage is home, Bulbs On; once both lamps are on, File > Exit. The
            /// "Cooling Lamps..." box is left for the program to close.
            /// </summary>
            public static string ExitWithTheLampsOn(IrisGUI gui, int tick)
            {
                RichTextBox log = (RichTextBox)IrisProgram.Field(gui, "status_RichTextBox");
                switch (stage)
                {
                    case 0:
                        if (!log.Text.Contains("Carriage homed")) break;
                        IrisProgram.Call(gui, "enableUVBulb_Button_Click", gui, EventArgs.Empty);
                        stage++;
                        break;
                    default:
                        string lamps = ((TextBox)IrisProgram.Field(gui, "leftLampStatus_TextBox")).Text + "|" + ((TextBox)IrisProgram.Field(gui, "rightLampStatus_TextBox")).Text;
                        if (lamps != "On|On")
                            return tick < 150 ? null : "lamps " + lamps;
                        IrisProgram.LeaveOpen.Add("Cooling Lamps...");
                        gui.BeginInvoke((MethodInvoker)(() => IrisProgram.Call(gui, "exitToolStripMenuItem1_Click", gui, EventArgs.Empty)));
                        return "exit";
                }
                return null;
            }
        }

        [Fact]
        public void ProgramStartsAgainstTheStandInsAndExitsThroughFileExitOnceTheLampsHaveCooled()
        {
            // Lamps ignite and warm in a second and cool for five; the no-ignition interval stays long.
            IrisProgram.Outcome outcome = IrisProgram.Run(typeof(Scripts), "ExitWithTheLampsOn", 60, f =>
                IrisProgram.Edit(f, "constants.config", "bulbIgnitionInterval=\"00:00:10\" bulbWarmingInterval=\"00:01:00\" bulbFanCoolingInterval=\"00:02:00\"",
                    "bulbIgnitionInterval=\"00:00:01\" bulbWarmingInterval=\"00:00:01\" bulbFanCoolingInterval=\"00:00:05\""), "Home Carriage?");

            Assert.True(outcome.Result == "exit", outcome.Result + outcome.Log);
            Assert.Contains("Motion subsystem started", outcome.Log);
            Assert.Contains("Tending subsystem started", outcome.Log);
            Assert.Equal(new[] { "Home Carriage?", "Home Gantry?", "Cooling Lamps..." }, outcome.Boxes);
            TendingJobsTests.AssertShutDown(outcome);
            Assert.False(outcome.HeatersOn);
        }
    }
}
