/*
 * Drives the program through its Setup and Help menu jobs in a single run, then checks what the
 * run recorded. The Session fixture calls IrisProgram.Run once with the Scripts type and the
 * script name "Setup", and captures the folder the run used. On each call, Scripts.Setup hands a
 * static stage number to Step. Step opens a menu job by posting its handler, waits until the
 * expected form is visible or closed, drives the form's controls by field name, and writes results
 * into the shared Seen dictionary. The facts then read those results, plus two files kept from the
 * run, through the outcome.
 */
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
    /// The Setup and Help menu jobs, run once through the program itself (IrisProgram): Align Heads, Bulb Modes,
    /// Bulb Mode delete, Options, About and the print-setup copy, then Align Heads with printAlignments.xml gone.
    /// Each test checks one job in that session.
    /// </summary>
    public class SetupJobsTests : IClassFixture<SetupJobsTests.Session>
    {
        /// <summary>Runs the session once for all tests of the class.</summary>
        public class Session : IDisposable
        {
            /// <summary>
            /// Shared by every fact; Alignments stays empty when the .kept copy was never made, so
            /// the alignment fact then fails on its search for the resolution.
            /// </summary>
            public readonly IrisProgram.Outcome Outcome;
            public readonly string Folder, Alignments, Constants;

            public Session()
            {
                string folder = null;
                // The callback stores the run folder in the local, which is used once Run returns;
                // if it never ran, folder is null and Path.Combine throws ArgumentNullException.
                Outcome = IrisProgram.Run(typeof(Scripts), "Setup", 60, f => folder = f);
                Folder = folder;
                // Stage 2 writes this copy before stage 10 deletes printAlignments.xml, so the
                // saved alignments can still be checked afterwards.
                string kept = Path.Combine(folder, "printAlignments.xml.kept");
                Alignments = File.Exists(kept) ? File.ReadAllText(kept) : "";
                // Read after the run, so it holds what the Options job saved: the metric flag and
                // the 7.5 minute timeout the options fact looks for.
                Constants = File.ReadAllText(Path.Combine(folder, "constants.config"));
            }

            public void Dispose()
            {
                // The session ran from that folder; leave it before it goes.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                // Removes the parent of the run folder and everything under it, not only the run
                // folder.
                Directory.Delete(Path.GetDirectoryName(Folder), true);
            }
        }

        /// <summary>
        /// Gives the first visible open form of type T, or null; the script treats null as "not
        /// open yet" or "now closed".
        /// </summary>
        static T Open<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T && f.Visible) return (T)f;
            return null;
        }

        /// <summary>The script, run on the UI thread every 100 ms after start-up while no box is open.</summary>
        public static class Scripts
        {
            /// <summary>
            /// Static so progress survives from one call to the next; the tick count passed to
            /// Setup is not used.
            /// </summary>
            static int stage;

            public static string Setup(IrisGUI gui, int tick)
            {
                // The data files (alignments, bulb modes, configs) are looked for in the directory
                // above executableFolderPath.
                stage = Step(gui, stage, Path.GetDirectoryName(IrisGlobalConfigObject.executableFolderPath), IrisProgram.Running.Seen);
                return null;
            }

            /// <summary>One step of the script on the UI thread; returns the next stage.</summary>
            static int Step(IrisGUI gui, int stage, string folder, Dictionary<string, string> seen)
            {
                // Each case does one job and returns the next stage; a case still waiting for a
                // form returns its own stage, so the same case runs again on the next call. Stages
                // run 0, 1, 2, 22, 23, 3 to 6, 20, 21, 7 to 10, then 11, which has no case and so
                // stays put.
                switch (stage)
                {
                    case 0:
                        // Post names the menu handler; the form it opens is looked for from the
                        // next call on.
                        IrisProgram.Post(gui, "alignHeadsToolStripMenuItem_Click");
                        return 1;
                    case 1:
                    {
                        IrisHeadAlignmentForm form = Open<IrisHeadAlignmentForm>();
                        if (form == null) return stage;
                        // Copy Alignments before a resolution is chosen does nothing.
                        try { ((Button)IrisProgram.Field(form, "copyAlignments_Button")).PerformClick(); }
                        catch (Exception e) { seen["copyFailed"] = e.ToString(); }
                        // Selects the resolution by its shown text; the later values are then
                        // entered for that resolution.
                        ChooseResolution(form, "302.381 x 601.183");
                        // Half head forward of the first colour: 1.5 dots, as typed into the grid.
                        DataGridView grid = (DataGridView)IrisProgram.Field(form, "colorAlignment_DataGridView");
                        // Cell 1 of the first row is the half-head value; going through BeginEdit,
                        // the editing control and EndEdit puts the text in the way typing would.
                        grid.CurrentCell = grid.Rows[0].Cells[1];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = "1.5";
                        grid.EndEdit();
                        // Cell 0 names the colour of that row; the test expects cyan.
                        seen["color"] = (string)grid.Rows[0].Cells[0].Value;
                        ((VeltaDex.GUIControls.NumericTextBox)IrisProgram.Field(form, "leftRightAdjustment_NumericTextBox")).Value = 3;
                        ((Button)IrisProgram.Field(form, "okay_Button")).PerformClick();
                        return 2;
                    }
                    case 2:
                        if (Open<IrisHeadAlignmentForm>() != null) return stage;
                        // File.Copy throws if the .kept file already exists, so this relies on a
                        // fresh run folder.
                        File.Copy(Path.Combine(folder, "printAlignments.xml"), Path.Combine(folder, "printAlignments.xml.kept"));
                        IrisProgram.Post(gui, "alignHeadsToolStripMenuItem_Click");
                        return 22;
                    case 22:
                    {
                        // A left/right offset typed and then cancelled.
                        IrisHeadAlignmentForm form = Open<IrisHeadAlignmentForm>();
                        if (form == null) return stage;
                        ChooseResolution(form, "302.381 x 601.183");
                        ((VeltaDex.GUIControls.NumericTextBox)IrisProgram.Field(form, "leftRightAdjustment_NumericTextBox")).Value = 9;
                        ((Button)IrisProgram.Field(form, "cancel_Button")).PerformClick();
                        return 23;
                    }
                    case 23:
                        if (Open<IrisHeadAlignmentForm>() != null) return stage;
                        // Stored offsets are in inches, so multiplying back by HResolution gives
                        // dots: 3 / 302.380952 × 302.380952 rounds to "3", the value saved by OK,
                        // not the cancelled 9. Find returns null if no entry matches, and reading
                        // kept then throws.
                        PrintAlignment kept = ((IrisGlobalConfigObject)IrisProgram.Field(gui, "configObject")).PrintAlignments.Find(a => Math.Round(a.HResolution, 3) == 302.381 && Math.Round(a.VResolution, 3) == 601.183);
                        seen["cancelledOffset"] = Math.Round(kept.LeftRightAdjustment * kept.HResolution, 3).ToString();
                        IrisProgram.Post(gui, "setupBulbModesToolStripMenuItem_Click");
                        return 3;
                    case 3:
                    {
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        if (dialog == null) return stage;
                        IrisProgram.Post(dialog, "createNewBulbMode_Button_Click");
                        return 4;
                    }
                    case 4:
                    {
                        NewBulbModeNameDialog name = Open<NewBulbModeNameDialog>();
                        if (name == null) return stage;
                        TextBox text = (TextBox)IrisProgram.Field(name, "modeName_TextBox");
                        // A name already in the file (in other case) is refused; the dialog stays.
                        text.Text = "uni lamps off";
                        // The handler is called directly with the dialog as sender; "refused" is
                        // True only if the dialog stayed visible with no DialogResult set.
                        IrisProgram.Call(name, "done_Button_Click", name, EventArgs.Empty);
                        seen["refused"] = (name.Visible && name.DialogResult == DialogResult.None).ToString();
                        // A new name; this second call is expected to close the dialog, which
                        // stage 5 waits for.
                        text.Text = "Uni J4";
                        IrisProgram.Call(name, "done_Button_Click", name, EventArgs.Empty);
                        return 5;
                    }
                    case 5:
                    {
                        if (Open<NewBulbModeNameDialog>() != null) return stage;
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        ((CheckBox)IrisProgram.Field(dialog, "trailingOn_CheckBox")).Checked = true;
                        ((ComboBox)IrisProgram.Field(dialog, "trailingForwardPower_ComboBox")).SelectedItem = "70";
                        ((CheckBox)IrisProgram.Field(dialog, "leadingOn_CheckBox")).Checked = true;
                        ((ComboBox)IrisProgram.Field(dialog, "leadingReversePower_ComboBox")).SelectedItem = "30";
                        ((ComboBox)IrisProgram.Field(dialog, "trailingReversePower_ComboBox")).SelectedItem = "50";
                        // Per the bulb mode fact, trailing maps to the left bulb (forward 70,
                        // reverse 50) and leading to the right bulb (reverse 30, forward left
                        // closed at 0).
                        IrisProgram.Call(dialog, "save_Button_Click", dialog, EventArgs.Empty);
                        ((Button)IrisProgram.Field(dialog, "done_Button")).PerformClick();
                        return 6;
                    }
                    case 6:
                    {
                        if (Open<BulbModeSetupDialog>() != null) return stage;
                        // The main window's uni lamp list is read after the dialog closes; the
                        // fact expects Uni J4 added after the two shipped uni modes.
                        seen["uniModes"] = string.Join(",", Names((ComboBox)IrisProgram.Field(gui, "uniLampMode_ComboBox")));
                        seen["bulbModes"] = File.ReadAllText(Path.Combine(folder, "bulbModes.xml"));
                        IrisProgram.Post(gui, "setupBulbModesToolStripMenuItem_Click");
                        return 20;
                    }
                    case 20:
                    {
                        // Delete, first on a shipped (read-only) mode, then on the mode saved above.
                        BulbModeSetupDialog dialog = Open<BulbModeSetupDialog>();
                        if (dialog == null) return stage;
                        ComboBox modes = (ComboBox)IrisProgram.Field(dialog, "bulbMode_ComboBox");
                        // Index 0 is a shipped mode; the delete on it must leave it in
                        // bulbModes.xml.
                        modes.SelectedIndex = 0;
                        IrisProgram.Call(dialog, "deleteMode_Button_Click", dialog, EventArgs.Empty);
                        // The last item is taken to be Uni J4, saved in stage 5; deleteEnabled is
                        // read after this selection.
                        modes.SelectedIndex = modes.Items.Count - 1;
                        seen["deleteEnabled"] = ((Button)IrisProgram.Field(dialog, "deleteMode_Button")).Enabled.ToString();
                        IrisProgram.Call(dialog, "deleteMode_Button_Click", dialog, EventArgs.Empty);
                        // The file is read straight after the delete call, before the dialog
                        // closes.
                        seen["afterDelete"] = File.ReadAllText(Path.Combine(folder, "bulbModes.xml"));
                        seen["dialogModes"] = string.Join(",", Names(modes));
                        ((Button)IrisProgram.Field(dialog, "done_Button")).PerformClick();
                        return 21;
                    }
                    case 21:
                    {
                        if (Open<BulbModeSetupDialog>() != null) return stage;
                        // Read once the dialog is gone, to show that the main list dropped the
                        // deleted mode too.
                        seen["uniModesAfterDelete"] = string.Join(",", Names((ComboBox)IrisProgram.Field(gui, "uniLampMode_ComboBox")));
                        IrisProgram.Post(gui, "optionsToolStripMenuItem_Click");
                        return 7;
                    }
                    case 7:
                    {
                        MiscellaneousSetupDialog dialog = Open<MiscellaneousSetupDialog>();
                        if (dialog == null) return stage;
                        // Only the dialog's direct child controls are visited. Every such checkbox
                        // is checked; an up-down with one decimal place gets 7.5, any other gets
                        // 123. The fact expects 7.5 to show as 00:07:30 on both bulbs and 123 as
                        // the orthogonality.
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
                        // These values are read from the main window after the dialog closes, to
                        // show the options were applied and not only saved.
                        seen["orthogonality"] = ((IrisPrintControl)IrisProgram.Field(gui, "printControl")).GantryOrthagonalityMicronAdjustment.ToString();
                        seen["bulbOnTimeout"] = ((GuiBulb)IrisProgram.Field(gui, "leftBulb")).BulbOnStateTimeout.ToString() + " " + ((GuiBulb)IrisProgram.Field(gui, "rightBulb")).BulbOnStateTimeout.ToString();
                        seen["units"] = ((VeltaDex.GUIControls.MetricEnglishConversionTextBox)IrisProgram.Field(gui, "leftMediaEdge_MetricEnglishConversionTextBox")).Units.ToString();
                        IrisProgram.Post(gui, "aboutToolStripMenuItem_Click");
                        return 9;
                    }
                    case 9:
                    {
                        VeltaDex.Iris.Dialogs.AboutDialog about = Open<VeltaDex.Iris.Dialogs.AboutDialog>();
                        if (about == null) return stage;
                        DataGridView rows = (DataGridView)IrisProgram.Field(about, "about_DataGridView");
                        seen["about"] = (string)rows.Rows[0].Cells[0].Value + " " + (string)rows.Rows[0].Cells[1].Value;
                        // What the window's close box does.
                        about.Close();
                        return 10;
                    }
                    case 10:
                    {
                        if (Open<VeltaDex.Iris.Dialogs.AboutDialog>() != null) return stage;
                        // Checks that the main window is enabled again once the About box closes.
                        seen["aboutClosed"] = gui.Enabled.ToString();
                        // Save print setup: the handler's SaveFileDialog returns this name.
                        string copy = Path.Combine(folder, "setup copy.config");
                        ((IrisGlobalConfigObject)IrisProgram.Field(gui, "configObject")).SavePrintConfig(copy);
                        // SavePrintConfig is called directly with the path the save dialog would
                        // return; the copy must match headdefs.config text for text.
                        seen["setupCopy"] = (File.ReadAllText(copy) == File.ReadAllText(Path.Combine(folder, "headdefs.config"))).ToString();
                        // Align heads with the alignments file gone.
                        File.Delete(Path.Combine(folder, "printAlignments.xml"));
                        // With printAlignments.xml deleted, this job is expected to end the
                        // program with an error box. Stage 11 has no case, so the script only
                        // waits.
                        IrisProgram.Post(gui, "alignHeadsToolStripMenuItem_Click");
                        return 11;
                    }
                }
                // Reached by waiting cases that fall out of the switch and by stage 11.
                return stage;
            }

            /// <summary>
            /// Matches on each item's ToString; if none matches, the selection stays as it was.
            /// </summary>
            static void ChooseResolution(IrisHeadAlignmentForm form, string resolution)
            {
                ComboBox box = (ComboBox)IrisProgram.Field(form, "resolutionSelect_ComboBox");
                foreach (object item in box.Items)
                    if (item.ToString() == resolution) box.SelectedItem = item;
            }

            static List<string> Names(ComboBox box)
            {
                List<string> names = new List<string>();
                foreach (object item in box.Items) names.Add(item.ToString());
                return names;
            }
        }

        readonly IrisProgram.Outcome outcome;
        readonly Session session;

        /// <summary>
        /// xUnit passes the one Session instance shared by every fact in the class.
        /// </summary>
        public SetupJobsTests(Session session)
        {
            this.session = session;
            outcome = session.Outcome;
        }

        string Seen(string key)
        {
            string value;
            // When a key is missing, the text returned lists the message boxes and the log, which
            // shows where the script stopped; it also fails any equality check against it.
            return outcome.Seen.TryGetValue(key, out value) ? value : "(not reached) " + string.Join(", ", outcome.Boxes) + "\n" + outcome.Log;
        }

        [Fact]
        public void AlignHeadsSavesTheEditedAlignmentsForTheResolution()
        {
            Assert.False(outcome.Seen.ContainsKey("copyFailed"), Seen("copyFailed"));
            Assert.Equal("cyan", Seen("color"));
            // The file stores the resolution as 302.380952, where the form shows 302.381; the text
            // from that entry onwards is searched below.
            int at = session.Alignments.IndexOf("HResolution=\"302.380952\"");
            Assert.True(at >= 0, session.Alignments);
            string entry = session.Alignments.Substring(at);
            // The first cyan entry at or after that resolution.
            string cyan = entry.Substring(entry.IndexOf("ColorName=\"cyan\""));
            // Shown values are dots; stored values are inches (dots / horizontal resolution).
            Assert.Contains("<HalfheadAlignmentAdjustment>" + (1.5 / 302.380952).ToString("R"), cyan);
            // Values are typed in dots but stored in inches: 1.5 dots becomes 1.5 / 302.380952,
            // about 0.00496, and the offset 3 becomes 3 / 302.380952, both formatted with "R".
            Assert.Contains("<LeftRightAdjustment>" + (3 / 302.380952).ToString("R"), entry);
            // Cancel leaves the program's alignments as they were.
            Assert.Equal("3", Seen("cancelledOffset"));
        }

        [Fact]
        public void BulbModesRefuseAKnownNameSaveANewOneAndRefillThePrintTab()
        {
            // Set by stage 4 after trying "uni lamps off", which differs from the shipped name
            // only in case.
            Assert.Equal("True", Seen("refused"));
            Assert.Contains("<BulbMode name=\"Uni J4\" editable=\"true\" direction=\"Unidirectional\">", Seen("bulbModes"));
            // The trailing lamp is the left one, the leading lamp the right one.
            Assert.Contains("<LeftBulb lampOn=\"true\" forwardShutter=\"Open\" forwardPower=\"70\" reverseShutter=\"Open\" reversePower=\"50\"", Seen("bulbModes"));
            Assert.Contains("<RightBulb lampOn=\"true\" forwardShutter=\"Closed\" forwardPower=\"0\" reverseShutter=\"Open\" reversePower=\"30\"", Seen("bulbModes"));
            // The main list shows uni modes only, with the new mode last.
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp,Uni J4", Seen("uniModes"));
        }

        [Fact]
        public void BulbModeDeleteRemovesASavedModeButNotAShippedOne()
        {
            Assert.Equal("True", Seen("deleteEnabled"));
            Assert.DoesNotContain("Uni J4", Seen("afterDelete"));
            Assert.Contains("<BulbMode name=\"Uni Lamps Off\" editable=\"false\"", Seen("afterDelete"));
            // The dialog keeps both shipped uni modes and Bi Both Lamps; only Uni J4 is gone.
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp,Bi Both Lamps", Seen("dialogModes"));
            Assert.Equal("Uni Lamps Off,Uni Trailing Lamp", Seen("uniModesAfterDelete"));
        }

        [Fact]
        public void OptionsAreSavedAndApplied()
        {
            Assert.Equal("123", Seen("orthogonality"));
            // 7.5 minutes as a TimeSpan string, the same on the left and right bulbs.
            Assert.Equal("00:07:30 00:07:30", Seen("bulbOnTimeout"));
            Assert.Equal("Millimeters", Seen("units"));
            // Lower-cased so the attribute's case in the file does not matter.
            Assert.Contains("metricmachine=\"true\"", session.Constants.ToLower());
            Assert.Contains("00:07:30", session.Constants);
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
            // The run must have ended by itself, after the final Align Heads job.
            Assert.True(outcome.Ended);
            Assert.Contains("ERROR:  printAlignments.xml could not be loaded/saved.  The program must shut down.", outcome.Log);
            Assert.Contains("Corrupt Installation!", outcome.Boxes);
        }
    }
}
