/*
 * Builds an options form entirely in code. The constructor loads three controls from the shared
 * configuration object, and only the OK handler copies them back, so Cancel, Escape or closing the
 * window leaves the configuration as it was. The object is held by reference, so OK changes the
 * very instance the caller passed in.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using VeltaDex.Iris.Properties;

    /// <summary>
    /// Setup > Options: the machine's units, the gantry orthogonality measurement and the lamp on
    /// timeout. OK writes the values into the configuration; the main form saves it and applies
    /// them when the dialog has closed.
    /// </summary>
    public class MiscellaneousSetupDialog : Form
    {
        /// <summary>
        /// The caller's configuration object; edits reach whoever holds this same instance.
        /// </summary>
        private readonly IrisGlobalConfigObject config;
        private readonly CheckBox metricMachine_CheckBox;
        private readonly NumericUpDown gantryOrthagonality_NumericUpDown;
        private readonly NumericUpDown bulbOnTimeout_NumericUpDown;

        /// <summary>
        /// Creates the dialog showing the current values of the given configuration.
        /// </summary>
        public MiscellaneousSetupDialog(IrisGlobalConfigObject config)
        {
            this.config = config;

            this.metricMachine_CheckBox = new CheckBox();
            this.metricMachine_CheckBox.AutoSize = true;
            this.metricMachine_CheckBox.Location = new Point(12, 12);
            this.metricMachine_CheckBox.Text = "Metric machine";
            // The check box starts at the stored setting, so OK with no change writes the same
            // value back.
            this.metricMachine_CheckBox.Checked = config.GuiSettings.MetricMachine;

            Label gantryOrthagonality_Label = new Label();
            gantryOrthagonality_Label.AutoSize = true;
            gantryOrthagonality_Label.Location = new Point(12, 44);
            gantryOrthagonality_Label.Text = "Gantry orthogonality measurement (microns):";
            this.gantryOrthagonality_NumericUpDown = new NumericUpDown();
            this.gantryOrthagonality_NumericUpDown.Location = new Point(260, 42);
            this.gantryOrthagonality_NumericUpDown.Size = new Size(80, 20);
            // Minimum and Maximum are set before Value because assigning a Value outside the range
            // throws. Spanning the whole int range lets any stored measurement fit, negative ones
            // included, and keeps the int cast on OK from overflowing.
            this.gantryOrthagonality_NumericUpDown.Minimum = int.MinValue;
            this.gantryOrthagonality_NumericUpDown.Maximum = int.MaxValue;
            this.gantryOrthagonality_NumericUpDown.Value = config.MotionSettings.GantryOrthagonalityMeasurementMicrons;

            Label bulbOnTimeout_Label = new Label();
            bulbOnTimeout_Label.AutoSize = true;
            bulbOnTimeout_Label.Location = new Point(12, 74);
            bulbOnTimeout_Label.Text = "Lamp on timeout (minutes):";
            this.bulbOnTimeout_NumericUpDown = new NumericUpDown();
            this.bulbOnTimeout_NumericUpDown.Location = new Point(260, 72);
            this.bulbOnTimeout_NumericUpDown.Size = new Size(80, 20);
            this.bulbOnTimeout_NumericUpDown.DecimalPlaces = 1;
            // Minimum stays at the control's default of 0, so negative timeouts cannot be entered.
            // Raising Maximum first matters because the default bound of 100 would reject a two
            // hour timeout (120 minutes).
            this.bulbOnTimeout_NumericUpDown.Maximum = 100000;
            // Rounding to one place matches DecimalPlaces. For example, 1 hour 20 s is 60.333
            // minutes and shows as 60.3. OK then writes back 60.3 minutes, which is 60 min 18 s.
            this.bulbOnTimeout_NumericUpDown.Value = (decimal)Math.Round(config.GuiSettings.BulbOnTimeout.TotalMinutes, 1);

            Button ok_Button = new Button();
            ok_Button.Location = new Point(184, 110);
            ok_Button.Size = new Size(75, 23);
            ok_Button.Text = "OK";
            // OK has no DialogResult of its own; its handler sets one after writing the values.
            ok_Button.Click += new EventHandler(this.ok_Button_Click);
            Button cancel_Button = new Button();
            cancel_Button.Location = new Point(265, 110);
            cancel_Button.Size = new Size(75, 23);
            cancel_Button.Text = "Cancel";
            // Cancel only sets DialogResult, so the form closes without running ok_Button_Click
            // and nothing is written.
            cancel_Button.DialogResult = DialogResult.Cancel;

            // Enter clicks OK and runs the same handler; Escape acts as Cancel.
            this.AcceptButton = ok_Button;
            this.CancelButton = cancel_Button;
            this.ClientSize = new Size(352, 145);
            this.Controls.Add(this.metricMachine_CheckBox);
            this.Controls.Add(gantryOrthagonality_Label);
            this.Controls.Add(this.gantryOrthagonality_NumericUpDown);
            this.Controls.Add(bulbOnTimeout_Label);
            this.Controls.Add(this.bulbOnTimeout_NumericUpDown);
            this.Controls.Add(ok_Button);
            this.Controls.Add(cancel_Button);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.Icon = Resources.T660_Icon_32x32_3;
        }

        /// <summary>
        /// Writes the edited values into the configuration.
        /// </summary>
        private void ok_Button_Click(object sender, EventArgs e)
        {
            this.config.GuiSettings.MetricMachine = this.metricMachine_CheckBox.Checked;
            // The decimal Value is truncated toward zero by the cast; the int range bounds keep it
            // from overflowing.
            this.config.MotionSettings.GantryOrthagonalityMeasurementMicrons = (int)this.gantryOrthagonality_NumericUpDown.Value;
            // The minute count becomes a TimeSpan: 2.5 gives 2 min 30 s, and 0 gives
            // TimeSpan.Zero.
            this.config.GuiSettings.BulbOnTimeout = TimeSpan.FromMinutes((double)this.bulbOnTimeout_NumericUpDown.Value);
            // Closes only after the values are written: Mono closes a dialog (FormClosed) as soon
            // as its DialogResult is set, before the button's Click handlers run.
            this.DialogResult = DialogResult.OK;
        }
    }
}
