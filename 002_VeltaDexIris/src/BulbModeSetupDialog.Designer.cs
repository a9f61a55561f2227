namespace VeltaDex.Iris
{
    partial class BulbModeSetupDialog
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
            this.components = new System.ComponentModel.Container();
            this.unidirectional_RadioButton = new System.Windows.Forms.RadioButton();
            this.bidirectional_RadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.leadingForwardPower_ComboBox = new System.Windows.Forms.ComboBox();
            this.leadingReversePower_ComboBox = new System.Windows.Forms.ComboBox();
            this.leadingOn_CheckBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.trailingOn_CheckBox = new System.Windows.Forms.CheckBox();
            this.trailingForwardPower_ComboBox = new System.Windows.Forms.ComboBox();
            this.trailingReversePower_ComboBox = new System.Windows.Forms.ComboBox();
            this.save_Button = new System.Windows.Forms.Button();
            this.done_Button = new System.Windows.Forms.Button();
            this.bulbModeError_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.bulbMode_ComboBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.createNewBulbMode_Button = new System.Windows.Forms.Button();
            this.deleteMode_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // unidirectional_RadioButton
            // 
            this.unidirectional_RadioButton.AutoSize = true;
            this.unidirectional_RadioButton.Location = new System.Drawing.Point(12, 12);
            this.unidirectional_RadioButton.Name = "unidirectional_RadioButton";
            this.unidirectional_RadioButton.Size = new System.Drawing.Size(89, 17);
            this.unidirectional_RadioButton.TabIndex = 0;
            this.unidirectional_RadioButton.TabStop = true;
            this.unidirectional_RadioButton.Text = "Unidirectional";
            this.unidirectional_RadioButton.UseVisualStyleBackColor = true;
            this.unidirectional_RadioButton.CheckedChanged += new System.EventHandler(this.unidirectional_RadioButton_CheckedChanged);
            // 
            // bidirectional_RadioButton
            // 
            this.bidirectional_RadioButton.AutoSize = true;
            this.bidirectional_RadioButton.Location = new System.Drawing.Point(12, 35);
            this.bidirectional_RadioButton.Name = "bidirectional_RadioButton";
            this.bidirectional_RadioButton.Size = new System.Drawing.Size(82, 17);
            this.bidirectional_RadioButton.TabIndex = 1;
            this.bidirectional_RadioButton.TabStop = true;
            this.bidirectional_RadioButton.Text = "Bidirectional";
            this.bidirectional_RadioButton.UseVisualStyleBackColor = true;
            this.bidirectional_RadioButton.CheckedChanged += new System.EventHandler(this.bidirectional_RadioButton_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 129);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Leading Lamp";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(196, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Forward";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(298, 110);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Reverse";
            // 
            // leadingForwardPower_ComboBox
            // 
            this.leadingForwardPower_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.leadingForwardPower_ComboBox.FormattingEnabled = true;
            this.leadingForwardPower_ComboBox.Items.AddRange(new object[] {
            "Shutter Closed",
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100"});
            this.leadingForwardPower_ComboBox.Location = new System.Drawing.Point(171, 126);
            this.leadingForwardPower_ComboBox.MaxDropDownItems = 14;
            this.leadingForwardPower_ComboBox.Name = "leadingForwardPower_ComboBox";
            this.leadingForwardPower_ComboBox.Size = new System.Drawing.Size(97, 21);
            this.leadingForwardPower_ComboBox.TabIndex = 5;
            // 
            // leadingReversePower_ComboBox
            // 
            this.leadingReversePower_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.leadingReversePower_ComboBox.FormattingEnabled = true;
            this.leadingReversePower_ComboBox.Items.AddRange(new object[] {
            "Shutter Closed",
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100"});
            this.leadingReversePower_ComboBox.Location = new System.Drawing.Point(274, 126);
            this.leadingReversePower_ComboBox.MaxDropDownItems = 14;
            this.leadingReversePower_ComboBox.Name = "leadingReversePower_ComboBox";
            this.leadingReversePower_ComboBox.Size = new System.Drawing.Size(97, 21);
            this.leadingReversePower_ComboBox.TabIndex = 6;
            // 
            // leadingOn_CheckBox
            // 
            this.leadingOn_CheckBox.AutoSize = true;
            this.leadingOn_CheckBox.Checked = true;
            this.leadingOn_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.leadingOn_CheckBox.Location = new System.Drawing.Point(125, 128);
            this.leadingOn_CheckBox.Name = "leadingOn_CheckBox";
            this.leadingOn_CheckBox.Size = new System.Drawing.Size(40, 17);
            this.leadingOn_CheckBox.TabIndex = 7;
            this.leadingOn_CheckBox.Text = "On";
            this.leadingOn_CheckBox.UseVisualStyleBackColor = true;
            this.leadingOn_CheckBox.CheckedChanged += new System.EventHandler(this.leadingOn_CheckBox_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(31, 156);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Trailing Lamp";
            // 
            // trailingOn_CheckBox
            // 
            this.trailingOn_CheckBox.AutoSize = true;
            this.trailingOn_CheckBox.Checked = true;
            this.trailingOn_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.trailingOn_CheckBox.Location = new System.Drawing.Point(125, 155);
            this.trailingOn_CheckBox.Name = "trailingOn_CheckBox";
            this.trailingOn_CheckBox.Size = new System.Drawing.Size(40, 17);
            this.trailingOn_CheckBox.TabIndex = 9;
            this.trailingOn_CheckBox.Text = "On";
            this.trailingOn_CheckBox.UseVisualStyleBackColor = true;
            this.trailingOn_CheckBox.CheckedChanged += new System.EventHandler(this.trailingOn_CheckBox_CheckedChanged);
            // 
            // trailingForwardPower_ComboBox
            // 
            this.trailingForwardPower_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.trailingForwardPower_ComboBox.FormattingEnabled = true;
            this.trailingForwardPower_ComboBox.Items.AddRange(new object[] {
            "Shutter Closed",
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100"});
            this.trailingForwardPower_ComboBox.Location = new System.Drawing.Point(171, 153);
            this.trailingForwardPower_ComboBox.MaxDropDownItems = 14;
            this.trailingForwardPower_ComboBox.Name = "trailingForwardPower_ComboBox";
            this.trailingForwardPower_ComboBox.Size = new System.Drawing.Size(97, 21);
            this.trailingForwardPower_ComboBox.TabIndex = 10;
            // 
            // trailingReversePower_ComboBox
            // 
            this.trailingReversePower_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.trailingReversePower_ComboBox.FormattingEnabled = true;
            this.trailingReversePower_ComboBox.Items.AddRange(new object[] {
            "Shutter Closed",
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100"});
            this.trailingReversePower_ComboBox.Location = new System.Drawing.Point(274, 153);
            this.trailingReversePower_ComboBox.MaxDropDownItems = 14;
            this.trailingReversePower_ComboBox.Name = "trailingReversePower_ComboBox";
            this.trailingReversePower_ComboBox.Size = new System.Drawing.Size(97, 21);
            this.trailingReversePower_ComboBox.TabIndex = 11;
            // 
            // save_Button
            // 
            this.save_Button.Location = new System.Drawing.Point(82, 211);
            this.save_Button.Name = "save_Button";
            this.save_Button.Size = new System.Drawing.Size(75, 23);
            this.save_Button.TabIndex = 12;
            this.save_Button.Text = "Save";
            this.save_Button.UseVisualStyleBackColor = true;
            this.save_Button.Click += new System.EventHandler(this.save_Button_Click);
            // 
            // done_Button
            // 
            this.done_Button.Location = new System.Drawing.Point(242, 211);
            this.done_Button.Name = "done_Button";
            this.done_Button.Size = new System.Drawing.Size(75, 23);
            this.done_Button.TabIndex = 14;
            this.done_Button.Text = "Done";
            this.done_Button.UseVisualStyleBackColor = true;
            this.done_Button.Click += new System.EventHandler(this.done_Button_Click);
            // 
            // bulbMode_ComboBox
            // 
            this.bulbMode_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.bulbMode_ComboBox.FormattingEnabled = true;
            this.bulbMode_ComboBox.Location = new System.Drawing.Point(129, 72);
            this.bulbMode_ComboBox.MaxDropDownItems = 16;
            this.bulbMode_ComboBox.Name = "bulbMode_ComboBox";
            this.bulbMode_ComboBox.Size = new System.Drawing.Size(146, 21);
            this.bulbMode_ComboBox.TabIndex = 17;
            this.bulbMode_ComboBox.SelectedIndexChanged += new System.EventHandler(this.bulbMode_ComboBox_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(62, 75);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(61, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Bulb Mode:";
            // 
            // createNewBulbMode_Button
            // 
            this.createNewBulbMode_Button.Location = new System.Drawing.Point(281, 70);
            this.createNewBulbMode_Button.Name = "createNewBulbMode_Button";
            this.createNewBulbMode_Button.Size = new System.Drawing.Size(78, 23);
            this.createNewBulbMode_Button.TabIndex = 19;
            this.createNewBulbMode_Button.Text = "New";
            this.createNewBulbMode_Button.UseVisualStyleBackColor = true;
            this.createNewBulbMode_Button.Click += new System.EventHandler(this.createNewBulbMode_Button_Click);
            // 
            // deleteMode_Button
            // 
            this.deleteMode_Button.Location = new System.Drawing.Point(161, 211);
            this.deleteMode_Button.Name = "deleteMode_Button";
            this.deleteMode_Button.Size = new System.Drawing.Size(75, 23);
            this.deleteMode_Button.TabIndex = 20;
            this.deleteMode_Button.Text = "Delete";
            this.deleteMode_Button.UseVisualStyleBackColor = true;
            this.deleteMode_Button.Click += new System.EventHandler(this.deleteMode_Button_Click);
            // 
            // BulbModeSetupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 246);
            this.ControlBox = false;
            this.Controls.Add(this.deleteMode_Button);
            this.Controls.Add(this.createNewBulbMode_Button);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.bulbMode_ComboBox);
            this.Controls.Add(this.done_Button);
            this.Controls.Add(this.save_Button);
            this.Controls.Add(this.trailingReversePower_ComboBox);
            this.Controls.Add(this.trailingForwardPower_ComboBox);
            this.Controls.Add(this.trailingOn_CheckBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.leadingOn_CheckBox);
            this.Controls.Add(this.leadingReversePower_ComboBox);
            this.Controls.Add(this.leadingForwardPower_ComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bidirectional_RadioButton);
            this.Controls.Add(this.unidirectional_RadioButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulbModeSetupDialog";
            this.Text = "Bulb Mode Setup";
            this.Load += new System.EventHandler(this.BulbModeSetupDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton unidirectional_RadioButton;
        private System.Windows.Forms.RadioButton bidirectional_RadioButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox leadingForwardPower_ComboBox;
        private System.Windows.Forms.ComboBox leadingReversePower_ComboBox;
        private System.Windows.Forms.CheckBox leadingOn_CheckBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox trailingOn_CheckBox;
        private System.Windows.Forms.ComboBox trailingForwardPower_ComboBox;
        private System.Windows.Forms.ComboBox trailingReversePower_ComboBox;
        private System.Windows.Forms.Button save_Button;
        private System.Windows.Forms.Button done_Button;
        private System.Windows.Forms.ToolTip bulbModeError_ToolTip;
        private System.Windows.Forms.ComboBox bulbMode_ComboBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button createNewBulbMode_Button;
        private System.Windows.Forms.Button deleteMode_Button;
    }
}
