namespace VeltaDex.Iris
{
    using System;

    using System.Drawing;
    using System.Windows.Forms;

    using VeltaDex.Iris.Properties;

    /// <summary>
    /// Displays a modal dialog that has a cancel button and the label
    /// "Waiting for the bulbs to warm..." while the bulbs are warming.
    /// </summary>
    public partial class BulbOnWaitDialog : Form
    {
        /// <summary>
        /// A boolean flag filled in by the Cancel button.
        /// </summary>
        public bool Cancelled;

        /// <summary>
        /// Create a form that has the Cancel button and the bulb warming label.
        /// </summary>
        public BulbOnWaitDialog()
        {
            // Cancelled is cleared only at construction, so an instance shown again keeps a cancel
            // from an earlier showing.
            this.InitializeComponent();

            // Initialize the cancelled flag
            this.Cancelled = false;
        }

        /// <summary>
        /// Hides the modal dialog. Can be called from any thread.
        /// </summary>
        public void BulbsAreOn()
        {
            // Hide has to run on the thread that owns the form. Invoke blocks the calling thread
            // until that call has finished.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.Hide));
            }
            else
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Sets the Cancelled flag to true, then hides the dialog.
        /// </summary>
        /// <param name="sender">The cancel button.</param>
        /// <param name="e">The event arguments.</param>
        private void cancelBulbWaiting_Button_Click(object sender, EventArgs e)
        {
            // The flag is set before hiding, so code that resumes once the dialog hides reads the
            // cancel.
            this.Cancelled = true;

            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.Hide));
            }
            else
            {
                this.Hide();
            }
        }

        private void BulbOnWaitDialog_Load(object sender, EventArgs e)
        {
            this.Icon = Resources.T660_Icon_32x32_3;
        }
    }
}
