namespace VeltaDex.Iris
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using VeltaDex.GUIControls;
    using VeltaDex.Iris.Properties;

    /// <summary>
    /// Modal dialog shown while printing: the file, the passes done as a progress bar, the time
    /// since the print started, and a Stop button. The print code hides it when the print ends.
    /// Every member can be called from any thread.
    /// </summary>
    public class IrisModalPrintDialog : Form
    {
        private readonly Label fileName_Label;
        private readonly Label passes_Label;
        private readonly Label elapsed_Label;
        private readonly ProgressBar passes_ProgressBar;
        private readonly Button stop_Button;
        private readonly Timer elapsed_Timer;

        private string fileName = "";
        private int maxPasses;
        private int passesDone;
        private DateTime startTime;
        private bool ticking;

        /// <summary>
        /// Raised when the operator presses Stop.
        /// </summary>
        public event EventHandler StopButtonClickEvent;

        /// <summary>
        /// Builds the dialog on the thread that will show it.
        /// </summary>
        public IrisModalPrintDialog()
        {
            this.fileName_Label = new Label();
            this.fileName_Label.AutoEllipsis = true;
            this.fileName_Label.Location = new Point(12, 12);
            this.fileName_Label.Size = new Size(356, 20);

            this.passes_ProgressBar = new ProgressBar();
            this.passes_ProgressBar.Location = new Point(12, 38);
            this.passes_ProgressBar.Size = new Size(356, 23);
            this.passes_ProgressBar.Step = 1;

            this.passes_Label = new Label();
            this.passes_Label.Location = new Point(12, 70);
            this.passes_Label.Size = new Size(170, 20);

            this.elapsed_Label = new Label();
            this.elapsed_Label.Location = new Point(188, 70);
            this.elapsed_Label.Size = new Size(180, 20);
            this.elapsed_Label.TextAlign = ContentAlignment.TopRight;

            this.stop_Button = new Button();
            this.stop_Button.Location = new Point(152, 98);
            this.stop_Button.Size = new Size(75, 23);
            this.stop_Button.Text = "Stop";
            this.stop_Button.UseVisualStyleBackColor = true;
            this.stop_Button.Click += new EventHandler(this.stop_Button_Click);

            this.elapsed_Timer = new Timer();
            this.elapsed_Timer.Interval = 1000;
            this.elapsed_Timer.Tick += new EventHandler(this.elapsed_Timer_Tick);

            this.ClientSize = new Size(380, 133);
            this.ControlBox = false;
            this.Controls.Add(this.fileName_Label);
            this.Controls.Add(this.passes_ProgressBar);
            this.Controls.Add(this.passes_Label);
            this.Controls.Add(this.elapsed_Label);
            this.Controls.Add(this.stop_Button);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Printing...";
            this.Icon = Resources.T660_Icon_32x32_3;
            this.VisibleChanged += new EventHandler(this.IrisModalPrintDialog_VisibleChanged);

            this.ShowProgress();
        }

        /// <summary>
        /// The name of the file being printed.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
                this.Change(delegate { this.fileName_Label.Text = value; });
            }
        }

        /// <summary>
        /// The number of passes the print takes: the end of the progress bar.
        /// </summary>
        public int MaxPasses
        {
            get
            {
                return this.maxPasses;
            }
            set
            {
                this.maxPasses = value;
                this.ShowProgress();
            }
        }

        /// <summary>
        /// Counts one more pass done.
        /// </summary>
        public void IncrementProgressBar()
        {
            this.passesDone++;
            this.ShowProgress();
        }

        /// <summary>
        /// Starts counting the elapsed time from now.
        /// </summary>
        public void StartTick()
        {
            this.startTime = DateTime.Now;
            this.ticking = true;
            this.ShowElapsed();
        }

        /// <summary>
        /// Empties the dialog for the next print: no passes done, no elapsed time.
        /// </summary>
        public void Clear()
        {
            this.passesDone = 0;
            this.ticking = false;
            this.ShowProgress();
            this.ShowElapsed();
        }

        private void ShowProgress()
        {
            int max = Math.Max(this.maxPasses, 1);
            int value = Math.Min(this.passesDone, max);
            this.Change(delegate
            {
                this.passes_ProgressBar.Maximum = max;
                this.passes_ProgressBar.Value = value;
                this.passes_Label.Text = string.Format("Pass {0} of {1}", this.passesDone, this.maxPasses);
            });
        }

        private void ShowElapsed()
        {
            TimeSpan elapsed = this.ticking ? DateTime.Now - this.startTime : TimeSpan.Zero;
            this.Change(delegate
            {
                this.elapsed_Label.Text = string.Format("Elapsed: {0:00}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
            });
        }

        /// <summary>
        /// Runs the change on the UI thread while the dialog has a window. Under Mono the window is
        /// destroyed when the modal dialog is hidden, so between prints the change is made directly
        /// and shows when the dialog is opened again.
        /// </summary>
        private void Change(MethodInvoker change)
        {
            if (this.IsHandleCreated)
                GUITools.ControlSetProperty(this, this, change);
            else
                change();
        }

        private void elapsed_Timer_Tick(object sender, EventArgs e)
        {
            this.ShowElapsed();
            // Under Mono the lamp and temperature wait dialogs shown modally over this one disable
            // it and, being closed with Hide, never enable it again, which would leave Stop dead
            // for the rest of the print; it is enabled again once no other dialog is shown.
            if (!this.Enabled && !this.OtherDialogShown())
                this.Enabled = true;
        }

        private bool OtherDialogShown()
        {
            foreach (Form form in Application.OpenForms)
                if (form != this && form.Modal && form.Visible)
                    return true;
            return false;
        }

        private void IrisModalPrintDialog_VisibleChanged(object sender, EventArgs e)
        {
            this.elapsed_Timer.Enabled = this.Visible;
            // The lamp and temperature wait dialogs are shown modally over this one and can leave
            // it disabled under Mono; ShowDialog refuses a disabled form, so it is enabled again
            // once hidden, ready for the next print.
            if (!this.Visible)
                this.Enabled = true;
        }

        private void stop_Button_Click(object sender, EventArgs e)
        {
            EventHandler handler = this.StopButtonClickEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
