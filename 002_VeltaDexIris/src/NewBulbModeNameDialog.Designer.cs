namespace VeltaDex.Iris {
    partial class NewBulbModeNameDialog {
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.modeName_TextBox = new System.Windows.Forms.TextBox();
            this.done_Button = new System.Windows.Forms.Button();
            this.cancel_Button = new System.Windows.Forms.Button();
            this.modeNameExists_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter a name for the mode.";
            // 
            // modeName_TextBox
            // 
            this.modeName_TextBox.Location = new System.Drawing.Point(12, 57);
            this.modeName_TextBox.Name = "modeName_TextBox";
            this.modeName_TextBox.Size = new System.Drawing.Size(198, 20);
            this.modeName_TextBox.TabIndex = 1;
            this.modeName_TextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.modeName_TextBox_KeyPress);
            // 
            // done_Button
            // 
            this.done_Button.Enabled = false;
            this.done_Button.Location = new System.Drawing.Point(12, 109);
            this.done_Button.Name = "done_Button";
            this.done_Button.Size = new System.Drawing.Size(75, 23);
            this.done_Button.TabIndex = 2;
            this.done_Button.Text = "Done";
            this.done_Button.UseVisualStyleBackColor = true;
            this.done_Button.Click += new System.EventHandler(this.done_Button_Click);
            // 
            // cancel_Button
            // 
            this.cancel_Button.Location = new System.Drawing.Point(135, 109);
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new System.Drawing.Size(75, 23);
            this.cancel_Button.TabIndex = 3;
            this.cancel_Button.Text = "Cancel";
            this.cancel_Button.UseVisualStyleBackColor = true;
            this.cancel_Button.Click += new System.EventHandler(this.cancel_Button_Click);
            // 
            // NewBulbModeNameDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(222, 144);
            this.ControlBox = false;
            this.Controls.Add(this.cancel_Button);
            this.Controls.Add(this.done_Button);
            this.Controls.Add(this.modeName_TextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "NewBulbModeNameDialog";
            this.Text = "New Bulb Mode Name?";
            this.Load += new System.EventHandler(this.NewBulbModeNameDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox modeName_TextBox;
        private System.Windows.Forms.Button done_Button;
        private System.Windows.Forms.Button cancel_Button;
        private System.Windows.Forms.ToolTip modeNameExists_ToolTip;
    }
}
