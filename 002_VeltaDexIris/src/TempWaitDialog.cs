/*
 * Shows a wait message while temperatures settle. The caller hides it through TempsAreGood, or the
 * user's Cancel hides it and sets Cancelled, which the caller can read afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaDex.Iris {
    public partial class TempWaitDialog : Form {
        public bool Cancelled;
        public TempWaitDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread, Hide is marshalled with Invoke.
        /// </summary>
        public void TempsAreGood() {
            if (this.InvokeRequired) {
                this.Invoke(new MethodInvoker(this.Hide));
            } else {
                this.Hide();
            }
        }

        private void cancel_Button_Click(object sender, EventArgs e) {
            this.Cancelled = true;
            if (this.InvokeRequired) {
                this.Invoke(new MethodInvoker(this.Hide));
            } else {
                this.Hide();
            }
        }

        private void TempWaitDialog_Load(object sender, EventArgs e) {
            Icon = global::VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
        }
    }
}
