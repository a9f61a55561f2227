namespace VeltaDex.Iris
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using VeltaDex.Iris.Properties;

    /// <summary>
    /// Modal dialog "Homing the carriage..." / "Homing the gantry..." that stays up until the
    /// motion controller reports the axis homed and at rest.
    /// </summary>
    public class MotionHomeWaitDialog : Form
    {
        private readonly IrisDMCMotion motion;
        private readonly Label message_Label;
        private readonly Timer poll_Timer;
        private bool waitForGantry;
        private Exception pollException;

        /// <summary>
        /// Creates the dialog for the given motion controller.
        /// </summary>
        public MotionHomeWaitDialog(IrisDMCMotion motion)
        {
            this.motion = motion;

            this.message_Label = new Label();
            this.message_Label.AutoSize = true;
            this.message_Label.Location = new Point(40, 40);
            this.poll_Timer = new Timer();
            this.poll_Timer.Interval = 250;
            this.poll_Timer.Tick += new EventHandler(this.poll_Timer_Tick);

            this.ClientSize = new Size(290, 100);
            this.Controls.Add(this.message_Label);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Icon = Resources.T660_Icon_32x32_3;
        }

        /// <summary>
        /// Blocks, with the dialog shown, until homing of the carriage (gantry false) or the
        /// gantry (gantry true) has ended. A motion controller error met while waiting closes the
        /// dialog and is thrown from here. Closing the dialog stops the wait.
        /// </summary>
        public void Wait(bool gantry)
        {
            this.waitForGantry = gantry;
            this.pollException = null;
            this.Text = gantry ? "Homing Gantry" : "Homing Carriage";
            this.message_Label.Text = gantry ? "Homing the gantry, please wait..." : "Homing the carriage, please wait...";

            if (!this.HomingHasEnded())
            {
                this.poll_Timer.Start();
                this.ShowDialog();
                this.poll_Timer.Stop();
            }

            if (this.pollException != null)
                throw this.pollException;
        }

        /// <summary>
        /// True once the axis has homed and stands still.
        /// </summary>
        private bool HomingHasEnded()
        {
            if (this.waitForGantry)
                return this.motion.GantryHasHomed && !this.motion.GantryIsMoving();
            return this.motion.CarriageHasHomed && !this.motion.CarriageIsMoving();
        }

        private void poll_Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!this.HomingHasEnded())
                    return;
            }
            catch (Exception exc)
            {
                this.pollException = exc;
            }
            this.poll_Timer.Stop();
            this.DialogResult = DialogResult.OK;
        }
    }
}
