namespace VeltaDex.GUIControls
{
    partial class USBXpressDeviceList
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.refreshListButton = new System.Windows.Forms.Button();
            this.updateProgressbar = new System.Windows.Forms.ProgressBar();
            this.updateFirmewareButton = new System.Windows.Forms.Button();
            this.firmwareTextbox = new System.Windows.Forms.TextBox();
            this.resetDeviceButton = new System.Windows.Forms.Button();
            this.jumpToBootloaderButton = new System.Windows.Forms.Button();
            this.browseFirmwareButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.deviceID = new System.Windows.Forms.ColumnHeader();
            this.bootloaderVersion = new System.Windows.Forms.ColumnHeader();
            this.appVersion = new System.Windows.Forms.ColumnHeader();
            this.libraryVersion = new System.Windows.Forms.ColumnHeader();
            this.deviceListview = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.randomIDTextbox = new System.Windows.Forms.TextBox();
            this.setRandomIDButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // refreshListButton
            // 
            this.refreshListButton.Location = new System.Drawing.Point(4, 352);
            this.refreshListButton.Name = "refreshListButton";
            this.refreshListButton.Size = new System.Drawing.Size(119, 50);
            this.refreshListButton.TabIndex = 16;
            this.refreshListButton.Text = "Refresh Devices";
            this.refreshListButton.UseVisualStyleBackColor = true;
            this.refreshListButton.Click += new System.EventHandler(this.refreshListButton_Click);
            // 
            // updateProgressbar
            // 
            this.updateProgressbar.Location = new System.Drawing.Point(289, 384);
            this.updateProgressbar.Name = "updateProgressbar";
            this.updateProgressbar.Size = new System.Drawing.Size(238, 13);
            this.updateProgressbar.TabIndex = 14;
            this.updateProgressbar.Visible = false;
            // 
            // updateFirmewareButton
            // 
            this.updateFirmewareButton.Location = new System.Drawing.Point(169, 379);
            this.updateFirmewareButton.Name = "updateFirmewareButton";
            this.updateFirmewareButton.Size = new System.Drawing.Size(114, 23);
            this.updateFirmewareButton.TabIndex = 13;
            this.updateFirmewareButton.Text = "Update Firmware";
            this.updateFirmewareButton.UseVisualStyleBackColor = true;
            this.updateFirmewareButton.Click += new System.EventHandler(this.updateFirmewareButton_Click);
            // 
            // firmwareTextbox
            // 
            this.firmwareTextbox.Location = new System.Drawing.Point(289, 381);
            this.firmwareTextbox.Name = "firmwareTextbox";
            this.firmwareTextbox.Size = new System.Drawing.Size(238, 20);
            this.firmwareTextbox.TabIndex = 11;
            // 
            // resetDeviceButton
            // 
            this.resetDeviceButton.Location = new System.Drawing.Point(410, 352);
            this.resetDeviceButton.Name = "resetDeviceButton";
            this.resetDeviceButton.Size = new System.Drawing.Size(97, 23);
            this.resetDeviceButton.TabIndex = 10;
            this.resetDeviceButton.Text = "Application Mode";
            this.resetDeviceButton.UseVisualStyleBackColor = true;
            this.resetDeviceButton.Click += new System.EventHandler(this.resetDeviceButton_Click);
            // 
            // jumpToBootloaderButton
            // 
            this.jumpToBootloaderButton.Location = new System.Drawing.Point(289, 352);
            this.jumpToBootloaderButton.Name = "jumpToBootloaderButton";
            this.jumpToBootloaderButton.Size = new System.Drawing.Size(99, 23);
            this.jumpToBootloaderButton.TabIndex = 9;
            this.jumpToBootloaderButton.Text = "Bootloader Mode";
            this.jumpToBootloaderButton.UseVisualStyleBackColor = true;
            this.jumpToBootloaderButton.Click += new System.EventHandler(this.jumpToBootloaderButton_Click);
            // 
            // browseFirmwareButton
            // 
            this.browseFirmwareButton.Location = new System.Drawing.Point(533, 379);
            this.browseFirmwareButton.Name = "browseFirmwareButton";
            this.browseFirmwareButton.Size = new System.Drawing.Size(24, 23);
            this.browseFirmwareButton.TabIndex = 17;
            this.browseFirmwareButton.Text = "...";
            this.browseFirmwareButton.UseVisualStyleBackColor = true;
            this.browseFirmwareButton.Click += new System.EventHandler(this.browseFirmwareButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(169, 352);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(85, 23);
            this.connectButton.TabIndex = 18;
            this.connectButton.Text = "Connect";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // deviceID
            // 
            this.deviceID.Text = "Serial";
            this.deviceID.Width = 120;
            // 
            // bootloaderVersion
            // 
            this.bootloaderVersion.Text = "Bootloader Version";
            this.bootloaderVersion.Width = 120;
            // 
            // appVersion
            // 
            this.appVersion.Text = "App Version";
            this.appVersion.Width = 100;
            // 
            // libraryVersion
            // 
            this.libraryVersion.Text = "Library Version";
            this.libraryVersion.Width = 100;
            // 
            // deviceListview
            // 
            this.deviceListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceID,
            this.bootloaderVersion,
            this.appVersion,
            this.libraryVersion});
            this.deviceListview.FullRowSelect = true;
            this.deviceListview.HideSelection = false;
            this.deviceListview.Location = new System.Drawing.Point(3, 3);
            this.deviceListview.MultiSelect = false;
            this.deviceListview.Name = "deviceListview";
            this.deviceListview.Size = new System.Drawing.Size(564, 329);
            this.deviceListview.TabIndex = 15;
            this.deviceListview.UseCompatibleStateImageBehavior = false;
            this.deviceListview.View = System.Windows.Forms.View.Details;
            this.deviceListview.SelectedIndexChanged += new System.EventHandler(this.selectedDevice_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(222, 414);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 19;
            this.label1.Text = "RandomID:";
            // 
            // randomIDTextbox
            // 
            this.randomIDTextbox.Location = new System.Drawing.Point(289, 411);
            this.randomIDTextbox.MaxLength = 4;
            this.randomIDTextbox.Name = "randomIDTextbox";
            this.randomIDTextbox.Size = new System.Drawing.Size(100, 20);
            this.randomIDTextbox.TabIndex = 20;
            // 
            // setRandomIDButton
            // 
            this.setRandomIDButton.Location = new System.Drawing.Point(410, 409);
            this.setRandomIDButton.Name = "setRandomIDButton";
            this.setRandomIDButton.Size = new System.Drawing.Size(64, 23);
            this.setRandomIDButton.TabIndex = 21;
            this.setRandomIDButton.Text = "Set";
            this.setRandomIDButton.UseVisualStyleBackColor = true;
            this.setRandomIDButton.Click += new System.EventHandler(this.setRandomIDButton_Click);
            // 
            // USBXpressDeviceList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.setRandomIDButton);
            this.Controls.Add(this.randomIDTextbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.browseFirmwareButton);
            this.Controls.Add(this.refreshListButton);
            this.Controls.Add(this.deviceListview);
            this.Controls.Add(this.updateProgressbar);
            this.Controls.Add(this.updateFirmewareButton);
            this.Controls.Add(this.firmwareTextbox);
            this.Controls.Add(this.resetDeviceButton);
            this.Controls.Add(this.jumpToBootloaderButton);
            this.Name = "USBXpressDeviceList";
            this.Size = new System.Drawing.Size(570, 437);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

		private System.Windows.Forms.Button refreshListButton;
		private System.Windows.Forms.ProgressBar updateProgressbar;
		private System.Windows.Forms.Button updateFirmewareButton;
		private System.Windows.Forms.TextBox firmwareTextbox;
		private System.Windows.Forms.Button resetDeviceButton;
		private System.Windows.Forms.Button jumpToBootloaderButton;
		private System.Windows.Forms.Button browseFirmwareButton;
		private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.ColumnHeader deviceID;
        private System.Windows.Forms.ColumnHeader bootloaderVersion;
        private System.Windows.Forms.ColumnHeader appVersion;
        private System.Windows.Forms.ColumnHeader libraryVersion;
        private System.Windows.Forms.ListView deviceListview;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox randomIDTextbox;
        private System.Windows.Forms.Button setRandomIDButton;
    }
}
