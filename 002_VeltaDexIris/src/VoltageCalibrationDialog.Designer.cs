namespace VeltaDex.Iris {
    partial class VoltageCalibrationDialog {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent () {
            this.calibrationInfo_Label = new System.Windows.Forms.Label();
            this.calibrationProgress_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.cancelCalibration_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // calibrationInfo_Label
            // 
            this.calibrationInfo_Label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.calibrationInfo_Label.AutoSize = true;
            this.calibrationInfo_Label.Location = new System.Drawing.Point(252, 54);
            this.calibrationInfo_Label.Name = "calibrationInfo_Label";
            this.calibrationInfo_Label.Size = new System.Drawing.Size(141, 13);
            this.calibrationInfo_Label.TabIndex = 0;
            this.calibrationInfo_Label.Text = "Starting voltage calibration...";
            this.calibrationInfo_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // calibrationProgress_ProgressBar
            // 
            this.calibrationProgress_ProgressBar.Location = new System.Drawing.Point(12, 88);
            this.calibrationProgress_ProgressBar.Name = "calibrationProgress_ProgressBar";
            this.calibrationProgress_ProgressBar.Size = new System.Drawing.Size(625, 23);
            this.calibrationProgress_ProgressBar.Step = 1;
            this.calibrationProgress_ProgressBar.TabIndex = 1;
            // 
            // cancelCalibration_Button
            // 
            this.cancelCalibration_Button.Location = new System.Drawing.Point(285, 133);
            this.cancelCalibration_Button.Name = "cancelCalibration_Button";
            this.cancelCalibration_Button.Size = new System.Drawing.Size(75, 23);
            this.cancelCalibration_Button.TabIndex = 2;
            this.cancelCalibration_Button.Text = "Cancel";
            this.cancelCalibration_Button.UseVisualStyleBackColor = true;
            this.cancelCalibration_Button.Click += new System.EventHandler(this.cancelCalibration_Button_Click);
            // 
            // VoltageCalibrationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(649, 181);
            this.ControlBox = false;
            this.Controls.Add(this.cancelCalibration_Button);
            this.Controls.Add(this.calibrationProgress_ProgressBar);
            this.Controls.Add(this.calibrationInfo_Label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VoltageCalibrationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calibrating Voltage...";
            this.Load += new System.EventHandler(this.VoltageCalibrationDialog_Load);
            this.Shown += new System.EventHandler(this.VoltageCalibrationDialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label calibrationInfo_Label;
        private System.Windows.Forms.ProgressBar calibrationProgress_ProgressBar;
        private System.Windows.Forms.Button cancelCalibration_Button;
    }
}
