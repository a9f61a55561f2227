namespace VeltaDex.Iris
{
    partial class BulbOnWaitDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.cancelBulbWaiting_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(69, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(153, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Waiting for the bulbs to warm...";
            // 
            // cancelBulbWaiting_Button
            // 
            this.cancelBulbWaiting_Button.Location = new System.Drawing.Point(109, 83);
            this.cancelBulbWaiting_Button.Name = "cancelBulbWaiting_Button";
            this.cancelBulbWaiting_Button.Size = new System.Drawing.Size(75, 23);
            this.cancelBulbWaiting_Button.TabIndex = 1;
            this.cancelBulbWaiting_Button.Text = "Cancel";
            this.cancelBulbWaiting_Button.UseVisualStyleBackColor = true;
            this.cancelBulbWaiting_Button.Click += new System.EventHandler(this.cancelBulbWaiting_Button_Click);
            // 
            // BulbOnWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 142);
            this.ControlBox = false;
            this.Controls.Add(this.cancelBulbWaiting_Button);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "BulbOnWaitDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Bulbs warming...";
            this.Load += new System.EventHandler(this.BulbOnWaitDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancelBulbWaiting_Button;
    }
}
