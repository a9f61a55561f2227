namespace VeltaDex.Iris {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	
    public partial class IrisGUI {
        /// <summary>
        /// Create the form.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
			this.gui_TabControl = new System.Windows.Forms.TabControl();
			this.printQueue_TabPage = new System.Windows.Forms.TabPage();
			this.verticalCopyGap_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.horizontalCopyGap_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.leftMediaEdge_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.topMediaEdge_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.preview_TabControl = new System.Windows.Forms.TabControl();
			this.preview_TabPage = new System.Windows.Forms.TabPage();
			this.preview_PictureBox = new System.Windows.Forms.PictureBox();
			this.layout_TabPage = new System.Windows.Forms.TabPage();
			this.layout_PictureBox = new System.Windows.Forms.PictureBox();
			this.printDirection_ComboBox = new System.Windows.Forms.ComboBox();
			this.label22 = new System.Windows.Forms.Label();
			this.imageInfo_TextBox = new System.Windows.Forms.TextBox();
			this.printQuality_Label = new System.Windows.Forms.Label();
			this.printQuality_ComboBox = new System.Windows.Forms.ComboBox();
			this.vCopyGap_Label = new System.Windows.Forms.Label();
			this.hCopyGap_Label = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.verticalCopies_NumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.purgeColor_Button = new System.Windows.Forms.Button();
			this.label31 = new System.Windows.Forms.Label();
			this.label35 = new System.Windows.Forms.Label();
			this.purgeWhite_Button = new System.Windows.Forms.Button();
			this.topEdge_Label = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.horizontalCopies_NumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.label32 = new System.Windows.Forms.Label();
			this.biLampMode_ComboBox = new System.Windows.Forms.ComboBox();
			this.enableUVBulb_Button = new System.Windows.Forms.Button();
			this.leftEdge_Label = new System.Windows.Forms.Label();
			this.disableUVBulb_Button = new System.Windows.Forms.Button();
			this.label27 = new System.Windows.Forms.Label();
			this.leftLampStatus_TextBox = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.rightLampStatus_TextBox = new System.Windows.Forms.TextBox();
			this.uniLampMode_ComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.jetIDFront_Button = new System.Windows.Forms.Button();
			this.imagePath_TextBox = new System.Windows.Forms.TextBox();
			this.label26 = new System.Windows.Forms.Label();
			this.browseImage_Button = new System.Windows.Forms.Button();
			this.startPrint_Button = new System.Windows.Forms.Button();
			this.tending_TabPage = new System.Windows.Forms.TabPage();
			this.vacuum1_GroupBox = new System.Windows.Forms.GroupBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.vac1Reading_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.vac1_Label = new System.Windows.Forms.Label();
			this.vac1Setting_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.headTemp1Setting_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.water1Temp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.water1OutTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label38 = new System.Windows.Forms.Label();
			this.water1InTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label36 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.vacuum0_GroupBox = new System.Windows.Forms.GroupBox();
			this.label17 = new System.Windows.Forms.Label();
			this.water0Temp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.water0InTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.vac0Reading_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.water0OutTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.vac0Setting_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label30 = new System.Windows.Forms.Label();
			this.label34 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.vac0_Label = new System.Windows.Forms.Label();
			this.label37 = new System.Windows.Forms.Label();
			this.headTemp0Setting_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label29 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tankData_DataGridView = new System.Windows.Forms.DataGridView();
			this.tankColor_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tankTemp_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tankTempSetting_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.inkLevel_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.label1 = new System.Windows.Forms.Label();
			this.rightLampStatusTending_TextBox = new System.Windows.Forms.TextBox();
			this.leftLampStatusTending_TextBox = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.headData_DataGridView = new System.Windows.Forms.DataGridView();
			this.headNum_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headName_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headTempReading_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headTempSetting_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fireVoltageReading_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fireVoltageAdjustment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.targetVoltage_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.v39Reading_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.option_TabPage = new System.Windows.Forms.TabPage();
			this.motion_TabPage = new System.Windows.Forms.TabPage();
			this.sendGantryAbsolute_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.gantryMove_Label = new System.Windows.Forms.Label();
			this.carriageMove_Label = new System.Windows.Forms.Label();
			this.parkGantry_Button = new System.Windows.Forms.Button();
			this.homeGantry_Button = new System.Windows.Forms.Button();
			this.homeCarriage_Button = new System.Windows.Forms.Button();
			this.sendGantryAbsolute_Button = new System.Windows.Forms.Button();
			this.parkCarriage_Button = new System.Windows.Forms.Button();
			this.sendCarriageAbsolute_Button = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.velvovoFile_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.maskFile_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.savePrintSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.setupMenu_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.alignHeadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setupBulbModesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.velvoVoSupportWebsiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.printSetup_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.printSetup_SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.status_RichTextBox = new System.Windows.Forms.RichTextBox();
			this.waveform_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.printModeFilter_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.vacuum0_GroupBox.SuspendLayout();
			this.vacuum1_GroupBox.SuspendLayout();
			this.tending_TabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headData_DataGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tankData_DataGridView)).BeginInit();
			this.gui_TabControl.SuspendLayout();
			this.printQueue_TabPage.SuspendLayout();
			this.preview_TabControl.SuspendLayout();
			this.preview_TabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.preview_PictureBox)).BeginInit();
			this.layout_TabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.layout_PictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.verticalCopies_NumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.horizontalCopies_NumericUpDown)).BeginInit();
			this.diagnostic_TabPage = new System.Windows.Forms.TabPage();
			this.bleedPurgeWhite_Button = new System.Windows.Forms.Button();
			this.bleedPurgeColor_Button = new System.Windows.Forms.Button();
			this.inkManagement_GroupBox = new System.Windows.Forms.GroupBox();
			this.runPump_IntegerTextBox = new VeltaDex.GUIControls.IntegerTextBox();
			this.enableRecirculation_CheckBox = new System.Windows.Forms.CheckBox();
			this.cancelEmptyingWhite_Button = new System.Windows.Forms.Button();
			this.startEmptyingWhite_Button = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.inkManagementTank_ComboBox = new System.Windows.Forms.ComboBox();
			this.enableAutoFill_CheckBox = new System.Windows.Forms.CheckBox();
			this.runPump_Button = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.firePrinthead_Button = new System.Windows.Forms.Button();
			this.enableCarriageYaw_CheckBox = new System.Windows.Forms.CheckBox();

			this.enableGantryOrthagonality_CheckBox = new System.Windows.Forms.CheckBox();
			this.updateGalilFirmware_Button = new System.Windows.Forms.Button();
			this.simulateGantryPrint_Button = new System.Windows.Forms.Button();
			this.getScrewPitchData_Button = new System.Windows.Forms.Button();
			this.profileGantry_Button = new System.Windows.Forms.Button();
			this.calibrateCarriage_Button = new System.Windows.Forms.Button();
			this.profileVoltages_Button = new System.Windows.Forms.Button();
			this.simulateCarriageMovement_Button = new System.Windows.Forms.Button();
			this.stopCarriageSimulation_Button = new System.Windows.Forms.Button();
			this.resetHeaterBoard_Button = new System.Windows.Forms.Button();
			this.option_TabPage.SuspendLayout();
			this.diagnostic_TabPage.SuspendLayout();
			this.inkManagement_GroupBox.SuspendLayout();
			this.motion_TabPage.SuspendLayout();
			this.menuStrip1.SuspendLayout();

			this.SuspendLayout();

			//			
			// velvovoFile_OpenFileDialog
			// 
			this.velvovoFile_OpenFileDialog.Filter = "VELVOVO, ISM Files|*.velvovo;*.ism|All Files|*.*";
			this.velvovoFile_OpenFileDialog.RestoreDirectory = true;
			this.velvovoFile_OpenFileDialog.SupportMultiDottedExtensions = true;
			// 
			// tending_TabPage
			// 
			this.tending_TabPage.Controls.Add(this.vacuum1_GroupBox);
			this.tending_TabPage.Controls.Add(this.vacuum0_GroupBox);
			this.tending_TabPage.Controls.Add(this.label29);
			this.tending_TabPage.Controls.Add(this.label25);
			this.tending_TabPage.Controls.Add(this.label5);
			this.tending_TabPage.Controls.Add(this.tankData_DataGridView);
			this.tending_TabPage.Controls.Add(this.label1);
			this.tending_TabPage.Controls.Add(this.rightLampStatusTending_TextBox);
			this.tending_TabPage.Controls.Add(this.leftLampStatusTending_TextBox);
			this.tending_TabPage.Controls.Add(this.label15);
			this.tending_TabPage.Controls.Add(this.label13);
			this.tending_TabPage.Controls.Add(this.headData_DataGridView);
			this.tending_TabPage.Controls.Add(this.v39Reading_NumericTextBox);
			this.tending_TabPage.Location = new System.Drawing.Point(4, 22);
			this.tending_TabPage.Name = "tending_TabPage";
			this.tending_TabPage.Size = new System.Drawing.Size(1143, 570);
			this.tending_TabPage.TabIndex = 4;
			this.tending_TabPage.Text = "Tending";
			this.tending_TabPage.UseVisualStyleBackColor = true;
			// 
			// vacuum1_GroupBox
			// 
			this.vacuum1_GroupBox.Controls.Add(this.label8);
			this.vacuum1_GroupBox.Controls.Add(this.label7);
			this.vacuum1_GroupBox.Controls.Add(this.vac1Reading_MetricEnglishConversionTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.vac1_Label);
			this.vacuum1_GroupBox.Controls.Add(this.vac1Setting_MetricEnglishConversionTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.headTemp1Setting_NumericTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.water1Temp_NumericTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.label16);
			this.vacuum1_GroupBox.Controls.Add(this.water1OutTemp_NumericTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.label38);
			this.vacuum1_GroupBox.Controls.Add(this.water1InTemp_NumericTextBox);
			this.vacuum1_GroupBox.Controls.Add(this.label36);
			this.vacuum1_GroupBox.Controls.Add(this.label21);
			this.vacuum1_GroupBox.Location = new System.Drawing.Point(515, 7);
			this.vacuum1_GroupBox.Name = "vacuum1_GroupBox";
			this.vacuum1_GroupBox.Size = new System.Drawing.Size(425, 139);
			this.vacuum1_GroupBox.TabIndex = 93;
			this.vacuum1_GroupBox.TabStop = false;
			this.vacuum1_GroupBox.Text = "White";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(30, 26);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(68, 13);
			this.label8.TabIndex = 78;
			this.label8.Text = "Vacuum Set:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(214, 26);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(50, 13);
			this.label7.TabIndex = 66;
			this.label7.Text = "Reading:";
			// 
			// vac1Reading_MetricEnglishConversionTextBox
			// 
			this.vac1Reading_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.vac1Reading_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(270, 23);
			this.vac1Reading_MetricEnglishConversionTextBox.Maximum = 100D;
			this.vac1Reading_MetricEnglishConversionTextBox.Minimum = -100D;
			this.vac1Reading_MetricEnglishConversionTextBox.Name = "vac1Reading_MetricEnglishConversionTextBox";
			this.vac1Reading_MetricEnglishConversionTextBox.RawValue = 0D;
			this.vac1Reading_MetricEnglishConversionTextBox.ReadOnly = true;
			this.vac1Reading_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(58, 20);
			this.vac1Reading_MetricEnglishConversionTextBox.TabIndex = 91;
			this.vac1Reading_MetricEnglishConversionTextBox.Text = "0";
			this.vac1Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.vac1Reading_MetricEnglishConversionTextBox.Value = 0D;
			// 
			// vac1_Label
			// 
			this.vac1_Label.AutoSize = true;
			this.vac1_Label.Location = new System.Drawing.Point(334, 26);
			this.vac1_Label.Name = "vac1_Label";
			this.vac1_Label.Size = new System.Drawing.Size(75, 13);
			this.vac1_Label.TabIndex = 77;
			this.vac1_Label.Text = "inches of H2O";
			// 
			// vac1Setting_MetricEnglishConversionTextBox
			// 
			this.vac1Setting_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.vac1Setting_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(104, 23);
			this.vac1Setting_MetricEnglishConversionTextBox.Maximum = 22D;
			this.vac1Setting_MetricEnglishConversionTextBox.Minimum = 0D;
			this.vac1Setting_MetricEnglishConversionTextBox.Name = "vac1Setting_MetricEnglishConversionTextBox";
			this.vac1Setting_MetricEnglishConversionTextBox.RawValue = 0D;
			this.vac1Setting_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(58, 20);
			this.vac1Setting_MetricEnglishConversionTextBox.TabIndex = 90;
			this.vac1Setting_MetricEnglishConversionTextBox.Text = "0";
			this.vac1Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.vac1Setting_MetricEnglishConversionTextBox.Value = 0D;
			this.vac1Setting_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.vac1Setting_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// headTemp1Setting_NumericTextBox
			// 
			this.headTemp1Setting_NumericTextBox.Location = new System.Drawing.Point(104, 49);
			this.headTemp1Setting_NumericTextBox.Maximum = 60D;
			this.headTemp1Setting_NumericTextBox.Minimum = 25D;
			this.headTemp1Setting_NumericTextBox.Name = "headTemp1Setting_NumericTextBox";
			this.headTemp1Setting_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.headTemp1Setting_NumericTextBox.TabIndex = 80;
			this.headTemp1Setting_NumericTextBox.Text = "0";
			this.headTemp1Setting_NumericTextBox.Value = 25D;
			this.headTemp1Setting_NumericTextBox.ValueChanged += new System.EventHandler(this.headTempSetting_NumericTextBoxes_ValueChanged);
			// 
			// water1Temp_NumericTextBox
			// 
			this.water1Temp_NumericTextBox.Location = new System.Drawing.Point(270, 101);
			this.water1Temp_NumericTextBox.Maximum = 10000D;
			this.water1Temp_NumericTextBox.Minimum = -10000D;
			this.water1Temp_NumericTextBox.Name = "water1Temp_NumericTextBox";
			this.water1Temp_NumericTextBox.ReadOnly = true;
			this.water1Temp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water1Temp_NumericTextBox.TabIndex = 87;
			this.water1Temp_NumericTextBox.Text = "0";
			this.water1Temp_NumericTextBox.Value = 0D;
			this.water1Temp_NumericTextBox.Visible = false;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(13, 52);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(85, 13);
			this.label16.TabIndex = 81;
			this.label16.Text = "Head Temp Set:";
			// 
			// water1OutTemp_NumericTextBox
			// 
			this.water1OutTemp_NumericTextBox.Location = new System.Drawing.Point(270, 75);
			this.water1OutTemp_NumericTextBox.Maximum = 100D;
			this.water1OutTemp_NumericTextBox.Minimum = 0D;
			this.water1OutTemp_NumericTextBox.Name = "water1OutTemp_NumericTextBox";
			this.water1OutTemp_NumericTextBox.ReadOnly = true;
			this.water1OutTemp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water1OutTemp_NumericTextBox.TabIndex = 86;
			this.water1OutTemp_NumericTextBox.Text = "0";
			this.water1OutTemp_NumericTextBox.Value = 0D;
			// 
			// label38
			// 
			this.label38.AutoSize = true;
			this.label38.Location = new System.Drawing.Point(195, 104);
			this.label38.Name = "label38";
			this.label38.Size = new System.Drawing.Size(69, 13);
			this.label38.TabIndex = 82;
			this.label38.Text = "Water Temp:";
			this.label38.Visible = false;
			// 
			// water1InTemp_NumericTextBox
			// 
			this.water1InTemp_NumericTextBox.Location = new System.Drawing.Point(270, 49);
			this.water1InTemp_NumericTextBox.Maximum = 100D;
			this.water1InTemp_NumericTextBox.Minimum = 0D;
			this.water1InTemp_NumericTextBox.Name = "water1InTemp_NumericTextBox";
			this.water1InTemp_NumericTextBox.ReadOnly = true;
			this.water1InTemp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water1InTemp_NumericTextBox.TabIndex = 85;
			this.water1InTemp_NumericTextBox.Text = "0";
			this.water1InTemp_NumericTextBox.Value = 0D;
			// 
			// label36
			// 
			this.label36.AutoSize = true;
			this.label36.Location = new System.Drawing.Point(183, 52);
			this.label36.Name = "label36";
			this.label36.Size = new System.Drawing.Size(81, 13);
			this.label36.TabIndex = 83;
			this.label36.Text = "Water In Temp:";
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(175, 78);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(89, 13);
			this.label21.TabIndex = 84;
			this.label21.Text = "Water Out Temp:";
			// 
			// vacuum0_GroupBox
			// 
			this.vacuum0_GroupBox.Controls.Add(this.label17);
			this.vacuum0_GroupBox.Controls.Add(this.water0Temp_NumericTextBox);
			this.vacuum0_GroupBox.Controls.Add(this.water0InTemp_NumericTextBox);
			this.vacuum0_GroupBox.Controls.Add(this.vac0Reading_MetricEnglishConversionTextBox);
			this.vacuum0_GroupBox.Controls.Add(this.water0OutTemp_NumericTextBox);
			this.vacuum0_GroupBox.Controls.Add(this.vac0Setting_MetricEnglishConversionTextBox);
			this.vacuum0_GroupBox.Controls.Add(this.label12);
			this.vacuum0_GroupBox.Controls.Add(this.label30);
			this.vacuum0_GroupBox.Controls.Add(this.label34);
			this.vacuum0_GroupBox.Controls.Add(this.label24);
			this.vacuum0_GroupBox.Controls.Add(this.vac0_Label);
			this.vacuum0_GroupBox.Controls.Add(this.label37);
			this.vacuum0_GroupBox.Controls.Add(this.headTemp0Setting_NumericTextBox);
			this.vacuum0_GroupBox.Location = new System.Drawing.Point(8, 7);
			this.vacuum0_GroupBox.Name = "vacuum0_GroupBox";
			this.vacuum0_GroupBox.Size = new System.Drawing.Size(425, 139);
			this.vacuum0_GroupBox.TabIndex = 92;
			this.vacuum0_GroupBox.TabStop = false;
			this.vacuum0_GroupBox.Text = "Color";
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(27, 26);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(68, 13);
			this.label17.TabIndex = 0;
			this.label17.Text = "Vacuum Set:";
			// 
			// water0Temp_NumericTextBox
			// 
			this.water0Temp_NumericTextBox.Location = new System.Drawing.Point(266, 101);
			this.water0Temp_NumericTextBox.Maximum = 10000D;
			this.water0Temp_NumericTextBox.Minimum = -10000D;
			this.water0Temp_NumericTextBox.Name = "water0Temp_NumericTextBox";
			this.water0Temp_NumericTextBox.ReadOnly = true;
			this.water0Temp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water0Temp_NumericTextBox.TabIndex = 61;
			this.water0Temp_NumericTextBox.Text = "0";
			this.water0Temp_NumericTextBox.Value = 0D;
			this.water0Temp_NumericTextBox.Visible = false;
			// 
			// water0InTemp_NumericTextBox
			// 
			this.water0InTemp_NumericTextBox.Location = new System.Drawing.Point(266, 49);
			this.water0InTemp_NumericTextBox.Maximum = 100D;
			this.water0InTemp_NumericTextBox.Minimum = 0D;
			this.water0InTemp_NumericTextBox.Name = "water0InTemp_NumericTextBox";
			this.water0InTemp_NumericTextBox.ReadOnly = true;
			this.water0InTemp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water0InTemp_NumericTextBox.TabIndex = 69;
			this.water0InTemp_NumericTextBox.Text = "0";
			this.water0InTemp_NumericTextBox.Value = 0D;
			// 
			// vac0Reading_MetricEnglishConversionTextBox
			// 
			this.vac0Reading_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.vac0Reading_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(266, 23);
			this.vac0Reading_MetricEnglishConversionTextBox.Maximum = 100D;
			this.vac0Reading_MetricEnglishConversionTextBox.Minimum = -100D;
			this.vac0Reading_MetricEnglishConversionTextBox.Name = "vac0Reading_MetricEnglishConversionTextBox";
			this.vac0Reading_MetricEnglishConversionTextBox.RawValue = 0D;
			this.vac0Reading_MetricEnglishConversionTextBox.ReadOnly = true;
			this.vac0Reading_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(58, 20);
			this.vac0Reading_MetricEnglishConversionTextBox.TabIndex = 89;
			this.vac0Reading_MetricEnglishConversionTextBox.Text = "0";
			this.vac0Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.vac0Reading_MetricEnglishConversionTextBox.Value = 0D;
			// 
			// water0OutTemp_NumericTextBox
			// 
			this.water0OutTemp_NumericTextBox.Location = new System.Drawing.Point(266, 75);
			this.water0OutTemp_NumericTextBox.Maximum = 100D;
			this.water0OutTemp_NumericTextBox.Minimum = 0D;
			this.water0OutTemp_NumericTextBox.Name = "water0OutTemp_NumericTextBox";
			this.water0OutTemp_NumericTextBox.ReadOnly = true;
			this.water0OutTemp_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.water0OutTemp_NumericTextBox.TabIndex = 71;
			this.water0OutTemp_NumericTextBox.Text = "0";
			this.water0OutTemp_NumericTextBox.Value = 0D;
			// 
			// vac0Setting_MetricEnglishConversionTextBox
			// 
			this.vac0Setting_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.vac0Setting_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(101, 23);
			this.vac0Setting_MetricEnglishConversionTextBox.Maximum = 22D;
			this.vac0Setting_MetricEnglishConversionTextBox.Minimum = 0D;
			this.vac0Setting_MetricEnglishConversionTextBox.Name = "vac0Setting_MetricEnglishConversionTextBox";
			this.vac0Setting_MetricEnglishConversionTextBox.RawValue = 0D;
			this.vac0Setting_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(58, 20);
			this.vac0Setting_MetricEnglishConversionTextBox.TabIndex = 88;
			this.vac0Setting_MetricEnglishConversionTextBox.Text = "0";
			this.vac0Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.vac0Setting_MetricEnglishConversionTextBox.Value = 0D;
			this.vac0Setting_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.vac0Setting_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(191, 104);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(69, 13);
			this.label12.TabIndex = 59;
			this.label12.Text = "Water Temp:";
			this.label12.Visible = false;
			// 
			// label30
			// 
			this.label30.AutoSize = true;
			this.label30.Location = new System.Drawing.Point(179, 52);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(81, 13);
			this.label30.TabIndex = 68;
			this.label30.Text = "Water In Temp:";
			// 
			// label34
			// 
			this.label34.AutoSize = true;
			this.label34.Location = new System.Drawing.Point(171, 78);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(89, 13);
			this.label34.TabIndex = 70;
			this.label34.Text = "Water Out Temp:";
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(210, 26);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(50, 13);
			this.label24.TabIndex = 1;
			this.label24.Text = "Reading:";
			// 
			// vac0_Label
			// 
			this.vac0_Label.AutoSize = true;
			this.vac0_Label.Location = new System.Drawing.Point(330, 26);
			this.vac0_Label.Name = "vac0_Label";
			this.vac0_Label.Size = new System.Drawing.Size(75, 13);
			this.vac0_Label.TabIndex = 4;
			this.vac0_Label.Text = "inches of H2O";
			// 
			// label37
			// 
			this.label37.AutoSize = true;
			this.label37.Location = new System.Drawing.Point(10, 52);
			this.label37.Name = "label37";
			this.label37.Size = new System.Drawing.Size(85, 13);
			this.label37.TabIndex = 74;
			this.label37.Text = "Head Temp Set:";
			// 
			// headTemp0Setting_NumericTextBox
			// 
			this.headTemp0Setting_NumericTextBox.Location = new System.Drawing.Point(101, 49);
			this.headTemp0Setting_NumericTextBox.Maximum = 60D;
			this.headTemp0Setting_NumericTextBox.Minimum = 25D;
			this.headTemp0Setting_NumericTextBox.Name = "headTemp0Setting_NumericTextBox";
			this.headTemp0Setting_NumericTextBox.Size = new System.Drawing.Size(58, 20);
			this.headTemp0Setting_NumericTextBox.TabIndex = 75;
			this.headTemp0Setting_NumericTextBox.Text = "0";
			this.headTemp0Setting_NumericTextBox.Value = 25D;
			this.headTemp0Setting_NumericTextBox.ValueChanged += new System.EventHandler(this.headTempSetting_NumericTextBoxes_ValueChanged);
			// 
			// label29
			// 
			this.label29.AutoSize = true;
			this.label29.Location = new System.Drawing.Point(14, 539);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(75, 13);
			this.label29.TabIndex = 64;
			this.label29.Text = "39 volt supply:";
			// 
			// label25
			// 
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(221, 539);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(29, 13);
			this.label25.TabIndex = 63;
			this.label25.Text = "volts";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(512, 169);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(53, 13);
			this.label5.TabIndex = 58;
			this.label5.Text = "Tank Info";
			// 
			// tankData_DataGridView
			// 
			this.tankData_DataGridView.AllowUserToAddRows = false;
			this.tankData_DataGridView.AllowUserToDeleteRows = false;
			this.tankData_DataGridView.AllowUserToResizeRows = false;
			this.tankData_DataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.tankData_DataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.tankData_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tankData_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.tankColor_DataGridViewColumn,
            this.tankTemp_DataGridViewColumn,
            this.tankTempSetting_DataGridViewColumn,
            this.inkLevel_DataGridViewColumn});
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.tankData_DataGridView.DefaultCellStyle = dataGridViewCellStyle2;
			this.tankData_DataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.tankData_DataGridView.Location = new System.Drawing.Point(515, 185);
			this.tankData_DataGridView.Name = "tankData_DataGridView";
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.tankData_DataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.tankData_DataGridView.RowHeadersVisible = false;
			this.tankData_DataGridView.RowTemplate.Height = 44;
			this.tankData_DataGridView.Size = new System.Drawing.Size(294, 307);
			this.tankData_DataGridView.TabIndex = 57;
			this.tankData_DataGridView.VirtualMode = true;
			this.tankData_DataGridView.CancelRowEdit += new System.Windows.Forms.QuestionEventHandler(this.tankData_DataGridView_CancelRowEdit);
			this.tankData_DataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.tankData_DataGridView_CellValueNeeded);
			this.tankData_DataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.tankData_DataGridView_CellValidating);
			this.tankData_DataGridView.RowDirtyStateNeeded += new System.Windows.Forms.QuestionEventHandler(this.tankData_DataGridView_RowDirtyStateNeeded);
			this.tankData_DataGridView.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.tankData_DataGridView_NewRowNeeded);
			// 
			// tankColor_DataGridViewColumn
			// 
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tankColor_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle4;
			this.tankColor_DataGridViewColumn.HeaderText = "Tank Color";
			this.tankColor_DataGridViewColumn.Name = "tankColor_DataGridViewColumn";
			this.tankColor_DataGridViewColumn.ReadOnly = true;
			this.tankColor_DataGridViewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.tankColor_DataGridViewColumn.Width = 90;
			// 
			// tankTemp_DataGridViewColumn
			// 
			dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tankTemp_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle5;
			this.tankTemp_DataGridViewColumn.HeaderText = "Tank Temperature";
			this.tankTemp_DataGridViewColumn.Name = "tankTemp_DataGridViewColumn";
			this.tankTemp_DataGridViewColumn.ReadOnly = true;
			this.tankTemp_DataGridViewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.tankTemp_DataGridViewColumn.Width = 120;
			// 
			// tankTempSetting_DataGridViewColumn
			// 
			this.tankTempSetting_DataGridViewColumn.HeaderText = "Tank Temp Setting";
			this.tankTempSetting_DataGridViewColumn.Name = "tankTempSetting_DataGridViewColumn";
			this.tankTempSetting_DataGridViewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.tankTempSetting_DataGridViewColumn.Visible = false;
			// 
			// inkLevel_DataGridViewColumn
			// 
			this.inkLevel_DataGridViewColumn.HeaderText = "Ink Level";
			this.inkLevel_DataGridViewColumn.Name = "inkLevel_DataGridViewColumn";
			this.inkLevel_DataGridViewColumn.ReadOnly = true;
			this.inkLevel_DataGridViewColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.inkLevel_DataGridViewColumn.Width = 80;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 169);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(54, 13);
			this.label1.TabIndex = 56;
			this.label1.Text = "Head Info";
			// 
			// rightLampStatusTending_TextBox
			// 
			this.rightLampStatusTending_TextBox.Location = new System.Drawing.Point(912, 536);
			this.rightLampStatusTending_TextBox.Name = "rightLampStatusTending_TextBox";
			this.rightLampStatusTending_TextBox.ReadOnly = true;
			this.rightLampStatusTending_TextBox.Size = new System.Drawing.Size(213, 20);
			this.rightLampStatusTending_TextBox.TabIndex = 55;
			// 
			// leftLampStatusTending_TextBox
			// 
			this.leftLampStatusTending_TextBox.Location = new System.Drawing.Point(912, 510);
			this.leftLampStatusTending_TextBox.Name = "leftLampStatusTending_TextBox";
			this.leftLampStatusTending_TextBox.ReadOnly = true;
			this.leftLampStatusTending_TextBox.Size = new System.Drawing.Size(213, 20);
			this.leftLampStatusTending_TextBox.TabIndex = 54;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(809, 539);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(97, 13);
			this.label15.TabIndex = 53;
			this.label15.Text = "Right Lamp Status:";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(816, 513);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(90, 13);
			this.label13.TabIndex = 52;
			this.label13.Text = "Left Lamp Status:";
			// 
			// headData_DataGridView
			// 
			this.headData_DataGridView.AllowUserToAddRows = false;
			this.headData_DataGridView.AllowUserToDeleteRows = false;
			this.headData_DataGridView.AllowUserToResizeRows = false;
			this.headData_DataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.headData_DataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle6;
			this.headData_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.headData_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.headNum_DataGridViewColumn,
            this.headName_DataGridViewColumn,
            this.headTempReading_DataGridViewColumn,
            this.headTempSetting_DataGridViewColumn,
            this.fireVoltageReading_DataGridViewColumn,
            this.fireVoltageAdjustment_DataGridViewColumn,
            this.targetVoltage_DataGridViewColumn});
			dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle7.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.headData_DataGridView.DefaultCellStyle = dataGridViewCellStyle7;
			this.headData_DataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.headData_DataGridView.Location = new System.Drawing.Point(8, 185);
			this.headData_DataGridView.Name = "headData_DataGridView";
			dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle8.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle8.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle8.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle8.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.headData_DataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle8;
			this.headData_DataGridView.RowHeadersVisible = false;
			this.headData_DataGridView.Size = new System.Drawing.Size(434, 307);
			this.headData_DataGridView.TabIndex = 0;
			this.headData_DataGridView.VirtualMode = true;
			this.headData_DataGridView.CancelRowEdit += new System.Windows.Forms.QuestionEventHandler(this.headData_DataGridView_CancelRowEdit);
			this.headData_DataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.headData_DataGridView_CellValueNeeded);
			this.headData_DataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.headData_DataGridView_CellValidating);
			this.headData_DataGridView.RowDirtyStateNeeded += new System.Windows.Forms.QuestionEventHandler(this.headData_DataGridView_RowDirtyStateNeeded);
			this.headData_DataGridView.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.headData_DataGridView_NewRowNeeded);
			// 
			// headNum_DataGridViewColumn
			// 
			this.headNum_DataGridViewColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			dataGridViewCellStyle9.BackColor = System.Drawing.SystemColors.ControlLight;
			this.headNum_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle9;
			this.headNum_DataGridViewColumn.HeaderText = "Head#";
			this.headNum_DataGridViewColumn.Name = "headNum_DataGridViewColumn";
			this.headNum_DataGridViewColumn.ReadOnly = true;
			this.headNum_DataGridViewColumn.Width = 65;
			// 
			// headName_DataGridViewColumn
			// 
			this.headName_DataGridViewColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			dataGridViewCellStyle10.BackColor = System.Drawing.SystemColors.ControlLight;
			this.headName_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle10;
			this.headName_DataGridViewColumn.HeaderText = "Head Name";
			this.headName_DataGridViewColumn.Name = "headName_DataGridViewColumn";
			this.headName_DataGridViewColumn.ReadOnly = true;
			this.headName_DataGridViewColumn.Width = 89;
			// 
			// headTempReading_DataGridViewColumn
			// 
			this.headTempReading_DataGridViewColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			dataGridViewCellStyle11.BackColor = System.Drawing.SystemColors.ControlLight;
			this.headTempReading_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle11;
			this.headTempReading_DataGridViewColumn.HeaderText = "Head Temp";
			this.headTempReading_DataGridViewColumn.Name = "headTempReading_DataGridViewColumn";
			this.headTempReading_DataGridViewColumn.ReadOnly = true;
			this.headTempReading_DataGridViewColumn.Width = 88;
			// 
			// headTempSetting_DataGridViewColumn
			// 
			this.headTempSetting_DataGridViewColumn.HeaderText = "Head Temp Setting";
			this.headTempSetting_DataGridViewColumn.Name = "headTempSetting_DataGridViewColumn";
			this.headTempSetting_DataGridViewColumn.Visible = false;
			// 
			// fireVoltageReading_DataGridViewColumn
			// 
			this.fireVoltageReading_DataGridViewColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			dataGridViewCellStyle12.BackColor = System.Drawing.SystemColors.Control;
			this.fireVoltageReading_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle12;
			this.fireVoltageReading_DataGridViewColumn.HeaderText = "Fire Voltage";
			this.fireVoltageReading_DataGridViewColumn.Name = "fireVoltageReading_DataGridViewColumn";
			this.fireVoltageReading_DataGridViewColumn.ReadOnly = true;
			this.fireVoltageReading_DataGridViewColumn.Width = 88;
			// 
			// fireVoltageAdjustment_DataGridViewColumn
			// 
			this.fireVoltageAdjustment_DataGridViewColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.fireVoltageAdjustment_DataGridViewColumn.HeaderText = "Fire Voltage Adjustment";
			this.fireVoltageAdjustment_DataGridViewColumn.Name = "fireVoltageAdjustment_DataGridViewColumn";
			this.fireVoltageAdjustment_DataGridViewColumn.Visible = false;
			// 
			// targetVoltage_DataGridViewColumn
			// 
			dataGridViewCellStyle13.BackColor = System.Drawing.SystemColors.ControlLight;
			this.targetVoltage_DataGridViewColumn.DefaultCellStyle = dataGridViewCellStyle13;
			this.targetVoltage_DataGridViewColumn.HeaderText = "Target Voltage";
			this.targetVoltage_DataGridViewColumn.Name = "targetVoltage_DataGridViewColumn";
			this.targetVoltage_DataGridViewColumn.ReadOnly = true;
			// 
			// v39Reading_NumericTextBox
			// 
			this.v39Reading_NumericTextBox.Location = new System.Drawing.Point(95, 536);
			this.v39Reading_NumericTextBox.Maximum = 100D;
			this.v39Reading_NumericTextBox.Minimum = 0D;
			this.v39Reading_NumericTextBox.Name = "v39Reading_NumericTextBox";
			this.v39Reading_NumericTextBox.ReadOnly = true;
			this.v39Reading_NumericTextBox.Size = new System.Drawing.Size(120, 20);
			this.v39Reading_NumericTextBox.TabIndex = 62;
			this.v39Reading_NumericTextBox.Text = "0";
			this.v39Reading_NumericTextBox.Value = 0D;
			// 
			// option_TabPage
			// 
			this.option_TabPage.Controls.Add(this.resetHeaterBoard_Button);
			this.option_TabPage.Controls.Add(this.stopCarriageSimulation_Button);
			this.option_TabPage.Controls.Add(this.simulateCarriageMovement_Button);
			this.option_TabPage.Controls.Add(this.profileVoltages_Button);
			this.option_TabPage.Controls.Add(this.calibrateCarriage_Button);
			this.option_TabPage.Controls.Add(this.profileGantry_Button);
			this.option_TabPage.Controls.Add(this.getScrewPitchData_Button);
			this.option_TabPage.Controls.Add(this.updateGalilFirmware_Button);
			this.option_TabPage.Controls.Add(this.simulateGantryPrint_Button);
			this.option_TabPage.Controls.Add(this.enableGantryOrthagonality_CheckBox);
			this.option_TabPage.Location = new System.Drawing.Point(4, 22);
			this.option_TabPage.Name = "option_TabPage";
			this.option_TabPage.Size = new System.Drawing.Size(1143, 570);
			this.option_TabPage.TabIndex = 2;
			this.option_TabPage.Text = "Service";
			this.option_TabPage.UseVisualStyleBackColor = true;
			// 
			// resetHeaterBoard_Button
			// 
			this.resetHeaterBoard_Button.Location = new System.Drawing.Point(119, 71);
			this.resetHeaterBoard_Button.Name = "resetHeaterBoard_Button";
			this.resetHeaterBoard_Button.Size = new System.Drawing.Size(105, 50);
			this.resetHeaterBoard_Button.TabIndex = 70;
			this.resetHeaterBoard_Button.Text = "Reset Heater Board";
			this.resetHeaterBoard_Button.UseVisualStyleBackColor = true;
			this.resetHeaterBoard_Button.Visible = false;
			this.resetHeaterBoard_Button.Click += new System.EventHandler(this.resetHeaterBoard_Button_Click);
			// 
			// stopCarriageSimulation_Button
			// 
			this.stopCarriageSimulation_Button.Location = new System.Drawing.Point(230, 206);
			this.stopCarriageSimulation_Button.Name = "stopCarriageSimulation_Button";
			this.stopCarriageSimulation_Button.Size = new System.Drawing.Size(103, 52);
			this.stopCarriageSimulation_Button.TabIndex = 69;
			this.stopCarriageSimulation_Button.Text = "Stop Carriage Simulation";
			this.stopCarriageSimulation_Button.UseVisualStyleBackColor = true;
			this.stopCarriageSimulation_Button.Visible = false;
			this.stopCarriageSimulation_Button.Click += new System.EventHandler(this.stopCarriageSimulation_Button_Click);
			// 
			// simulateCarriageMovement_Button
			// 
			this.simulateCarriageMovement_Button.Location = new System.Drawing.Point(119, 206);
			this.simulateCarriageMovement_Button.Name = "simulateCarriageMovement_Button";
			this.simulateCarriageMovement_Button.Size = new System.Drawing.Size(105, 52);
			this.simulateCarriageMovement_Button.TabIndex = 68;
			this.simulateCarriageMovement_Button.Text = "Simulate Carriage Movement";
			this.simulateCarriageMovement_Button.UseVisualStyleBackColor = true;
			this.simulateCarriageMovement_Button.Visible = false;
			this.simulateCarriageMovement_Button.Click += new System.EventHandler(this.simulateCarriageMovement_Button_Click);
			// 
			// profileVoltages_Button
			// 
			this.profileVoltages_Button.Location = new System.Drawing.Point(119, 15);
			this.profileVoltages_Button.Name = "profileVoltages_Button";
			this.profileVoltages_Button.Size = new System.Drawing.Size(105, 50);
			this.profileVoltages_Button.TabIndex = 67;
			this.profileVoltages_Button.Text = "Profile Carriage Controller Voltages";
			this.profileVoltages_Button.UseVisualStyleBackColor = true;
			this.profileVoltages_Button.Click += new System.EventHandler(this.profileVoltages_Button_Click);
			// 
			// calibrateCarriage_Button
			// 
			this.calibrateCarriage_Button.Location = new System.Drawing.Point(8, 71);
			this.calibrateCarriage_Button.Name = "calibrateCarriage_Button";
			this.calibrateCarriage_Button.Size = new System.Drawing.Size(105, 52);
			this.calibrateCarriage_Button.TabIndex = 66;
			this.calibrateCarriage_Button.Text = "Calibrate Carriage";
			this.calibrateCarriage_Button.UseVisualStyleBackColor = true;
			this.calibrateCarriage_Button.Click += new System.EventHandler(this.calibrateCarriage_Button_Click);
			// 
			// profileGantry_Button
			// 
			this.profileGantry_Button.Location = new System.Drawing.Point(8, 15);
			this.profileGantry_Button.Name = "profileGantry_Button";
			this.profileGantry_Button.Size = new System.Drawing.Size(105, 50);
			this.profileGantry_Button.TabIndex = 63;
			this.profileGantry_Button.Text = "Profile Gantry";
			this.profileGantry_Button.UseVisualStyleBackColor = true;
			this.profileGantry_Button.Click += new System.EventHandler(this.profileGantry_Button_Click);
			// 
			// getScrewPitchData_Button
			// 
			this.getScrewPitchData_Button.Location = new System.Drawing.Point(8, 148);
			this.getScrewPitchData_Button.Name = "getScrewPitchData_Button";
			this.getScrewPitchData_Button.Size = new System.Drawing.Size(105, 52);
			this.getScrewPitchData_Button.TabIndex = 62;
			this.getScrewPitchData_Button.Text = "Get Screw Pitch Data";
			this.getScrewPitchData_Button.UseVisualStyleBackColor = true;
			this.getScrewPitchData_Button.Visible = false;
			this.getScrewPitchData_Button.Click += new System.EventHandler(this.getScrewPitchData_Button_Click);
			// 
			// updateGalilFirmware_Button
			// 
			this.updateGalilFirmware_Button.Location = new System.Drawing.Point(8, 277);
			this.updateGalilFirmware_Button.Name = "updateGalilFirmware_Button";
			this.updateGalilFirmware_Button.Size = new System.Drawing.Size(105, 50);
			this.updateGalilFirmware_Button.TabIndex = 61;
			this.updateGalilFirmware_Button.Text = "Update Motion Controller Firmware";
			this.updateGalilFirmware_Button.UseVisualStyleBackColor = true;
			this.updateGalilFirmware_Button.Click += new System.EventHandler(this.updateGalilFirmware_Button_Click);
			// 
			// simulateGantryPrint_Button
			// 
			this.simulateGantryPrint_Button.Location = new System.Drawing.Point(8, 206);
			this.simulateGantryPrint_Button.Name = "simulateGantryPrint_Button";
			this.simulateGantryPrint_Button.Size = new System.Drawing.Size(105, 52);
			this.simulateGantryPrint_Button.TabIndex = 60;
			this.simulateGantryPrint_Button.Text = "Simulate Gantry Print Movement";
			this.simulateGantryPrint_Button.UseVisualStyleBackColor = true;
			this.simulateGantryPrint_Button.Visible = false;
			this.simulateGantryPrint_Button.Click += new System.EventHandler(this.simulateGantryPrint_Button_Click);
			// 
			// enableGantryOrthagonality_CheckBox
			// 
			this.enableGantryOrthagonality_CheckBox.AutoSize = true;
			this.enableGantryOrthagonality_CheckBox.Checked = true;
			this.enableGantryOrthagonality_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enableGantryOrthagonality_CheckBox.Location = new System.Drawing.Point(8, 386);
			this.enableGantryOrthagonality_CheckBox.Name = "enableGantryOrthagonality_CheckBox";
			this.enableGantryOrthagonality_CheckBox.Size = new System.Drawing.Size(195, 17);
			this.enableGantryOrthagonality_CheckBox.TabIndex = 59;
			this.enableGantryOrthagonality_CheckBox.Text = "Use Gantry Orthogonality Correction";
			this.enableGantryOrthagonality_CheckBox.UseVisualStyleBackColor = true;
			this.enableGantryOrthagonality_CheckBox.Visible = false;
			// 
			// diagnostic_TabPage
			// 
			this.diagnostic_TabPage.Controls.Add(this.bleedPurgeWhite_Button);
			this.diagnostic_TabPage.Controls.Add(this.bleedPurgeColor_Button);
			this.diagnostic_TabPage.Controls.Add(this.inkManagement_GroupBox);
			this.diagnostic_TabPage.Controls.Add(this.enableCarriageYaw_CheckBox);
			this.diagnostic_TabPage.Location = new System.Drawing.Point(4, 22);
			this.diagnostic_TabPage.Name = "diagnostic_TabPage";
			this.diagnostic_TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.diagnostic_TabPage.Size = new System.Drawing.Size(1143, 570);
			this.diagnostic_TabPage.TabIndex = 1;
			this.diagnostic_TabPage.Text = "Maintenance";
			this.diagnostic_TabPage.UseVisualStyleBackColor = true;
			// 
			// bleedPurgeWhite_Button
			// 
			this.bleedPurgeWhite_Button.Location = new System.Drawing.Point(113, 197);
			this.bleedPurgeWhite_Button.Name = "bleedPurgeWhite_Button";
			this.bleedPurgeWhite_Button.Size = new System.Drawing.Size(95, 46);
			this.bleedPurgeWhite_Button.TabIndex = 68;
			this.bleedPurgeWhite_Button.Text = "Bleed Purge White";
			this.bleedPurgeWhite_Button.UseVisualStyleBackColor = true;
			this.bleedPurgeWhite_Button.Click += new System.EventHandler(this.bleedPurgeWhite_Button_Click);
			// 
			// bleedPurgeColor_Button
			// 
			this.bleedPurgeColor_Button.Location = new System.Drawing.Point(15, 197);
			this.bleedPurgeColor_Button.Name = "bleedPurgeColor_Button";
			this.bleedPurgeColor_Button.Size = new System.Drawing.Size(95, 46);
			this.bleedPurgeColor_Button.TabIndex = 67;
			this.bleedPurgeColor_Button.Text = "Bleed Purge Color";
			this.bleedPurgeColor_Button.UseVisualStyleBackColor = true;
			this.bleedPurgeColor_Button.Click += new System.EventHandler(this.bleedPurgeColor_Button_Click);
			// 
			// inkManagement_GroupBox
			// 
			this.inkManagement_GroupBox.Controls.Add(this.runPump_IntegerTextBox);
			this.inkManagement_GroupBox.Controls.Add(this.enableRecirculation_CheckBox);
			this.inkManagement_GroupBox.Controls.Add(this.cancelEmptyingWhite_Button);
			this.inkManagement_GroupBox.Controls.Add(this.startEmptyingWhite_Button);
			this.inkManagement_GroupBox.Controls.Add(this.label2);
			this.inkManagement_GroupBox.Controls.Add(this.inkManagementTank_ComboBox);
			this.inkManagement_GroupBox.Controls.Add(this.enableAutoFill_CheckBox);
			this.inkManagement_GroupBox.Controls.Add(this.runPump_Button);
			this.inkManagement_GroupBox.Controls.Add(this.label6);
			this.inkManagement_GroupBox.Controls.Add(this.firePrinthead_Button);
			this.inkManagement_GroupBox.Location = new System.Drawing.Point(15, 10);
			this.inkManagement_GroupBox.Name = "inkManagement_GroupBox";
			this.inkManagement_GroupBox.Size = new System.Drawing.Size(390, 181);
			this.inkManagement_GroupBox.TabIndex = 66;
			this.inkManagement_GroupBox.TabStop = false;
			this.inkManagement_GroupBox.Text = "Ink Management";
			// 
			// runPump_IntegerTextBox
			// 
			this.runPump_IntegerTextBox.Location = new System.Drawing.Point(137, 46);
			this.runPump_IntegerTextBox.Maximum = 25300D;
			this.runPump_IntegerTextBox.Minimum = 0D;
			this.runPump_IntegerTextBox.Name = "runPump_IntegerTextBox";
			this.runPump_IntegerTextBox.Size = new System.Drawing.Size(141, 20);
			this.runPump_IntegerTextBox.TabIndex = 60;
			this.runPump_IntegerTextBox.Text = "0";
			this.runPump_IntegerTextBox.Value = 0;
			// 
			// enableRecirculation_CheckBox
			// 
			this.enableRecirculation_CheckBox.AutoSize = true;
			this.enableRecirculation_CheckBox.Checked = true;
			this.enableRecirculation_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enableRecirculation_CheckBox.Location = new System.Drawing.Point(6, 128);
			this.enableRecirculation_CheckBox.Name = "enableRecirculation_CheckBox";
			this.enableRecirculation_CheckBox.Size = new System.Drawing.Size(124, 17);
			this.enableRecirculation_CheckBox.TabIndex = 48;
			this.enableRecirculation_CheckBox.Text = "Enable Recirculation";
			this.enableRecirculation_CheckBox.UseVisualStyleBackColor = true;
			// 
			// cancelEmptyingWhite_Button
			// 
			this.cancelEmptyingWhite_Button.Location = new System.Drawing.Point(137, 99);
			this.cancelEmptyingWhite_Button.Name = "cancelEmptyingWhite_Button";
			this.cancelEmptyingWhite_Button.Size = new System.Drawing.Size(141, 23);
			this.cancelEmptyingWhite_Button.TabIndex = 47;
			this.cancelEmptyingWhite_Button.Text = "Cancel Emptying White";
			this.cancelEmptyingWhite_Button.UseVisualStyleBackColor = true;
			this.cancelEmptyingWhite_Button.Visible = false;
			this.cancelEmptyingWhite_Button.Click += new System.EventHandler(this.cancelEmptyingWhite_Button_Click);
			// 
			// startEmptyingWhite_Button
			// 
			this.startEmptyingWhite_Button.Location = new System.Drawing.Point(137, 72);
			this.startEmptyingWhite_Button.Name = "startEmptyingWhite_Button";
			this.startEmptyingWhite_Button.Size = new System.Drawing.Size(141, 23);
			this.startEmptyingWhite_Button.TabIndex = 46;
			this.startEmptyingWhite_Button.Text = "Start Emptying White";
			this.startEmptyingWhite_Button.UseVisualStyleBackColor = true;
			this.startEmptyingWhite_Button.Visible = false;
			this.startEmptyingWhite_Button.Click += new System.EventHandler(this.startEmptyingWhite_Button_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(95, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 13);
			this.label2.TabIndex = 45;
			this.label2.Text = "Tank:";
			// 
			// inkManagementTank_ComboBox
			// 
			this.inkManagementTank_ComboBox.FormattingEnabled = true;
			this.inkManagementTank_ComboBox.Location = new System.Drawing.Point(137, 19);
			this.inkManagementTank_ComboBox.Name = "inkManagementTank_ComboBox";
			this.inkManagementTank_ComboBox.Size = new System.Drawing.Size(141, 21);
			this.inkManagementTank_ComboBox.TabIndex = 44;
			// 
			// enableAutoFill_CheckBox
			// 
			this.enableAutoFill_CheckBox.AutoSize = true;
			this.enableAutoFill_CheckBox.Location = new System.Drawing.Point(6, 105);
			this.enableAutoFill_CheckBox.Name = "enableAutoFill_CheckBox";
			this.enableAutoFill_CheckBox.Size = new System.Drawing.Size(99, 17);
			this.enableAutoFill_CheckBox.TabIndex = 43;
			this.enableAutoFill_CheckBox.Text = "Autofill Enabled";
			this.enableAutoFill_CheckBox.UseVisualStyleBackColor = true;
			this.enableAutoFill_CheckBox.CheckedChanged += new System.EventHandler(this.enableAutoFill_CheckBox_CheckedChanged);
			// 
			// runPump_Button
			// 
			this.runPump_Button.Location = new System.Drawing.Point(284, 44);
			this.runPump_Button.Name = "runPump_Button";
			this.runPump_Button.Size = new System.Drawing.Size(84, 23);
			this.runPump_Button.TabIndex = 42;
			this.runPump_Button.Text = "Run Pump";
			this.runPump_Button.UseVisualStyleBackColor = true;
			this.runPump_Button.Click += new System.EventHandler(this.runPump_Button_Click);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(39, 49);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(91, 13);
			this.label6.TabIndex = 41;
			this.label6.Text = "Run Pump (msec)";
			// 
			// firePrinthead_Button
			// 
			this.firePrinthead_Button.Location = new System.Drawing.Point(137, 128);
			this.firePrinthead_Button.Name = "firePrinthead_Button";
			this.firePrinthead_Button.Size = new System.Drawing.Size(141, 23);
			this.firePrinthead_Button.TabIndex = 29;
			this.firePrinthead_Button.Text = "Fire Printheads";
			this.firePrinthead_Button.UseVisualStyleBackColor = true;
			this.firePrinthead_Button.Visible = false;
			this.firePrinthead_Button.Click += new System.EventHandler(this.firePrinthead_Button_Click);
			// 
			// enableCarriageYaw_CheckBox
			// 
			this.enableCarriageYaw_CheckBox.AutoSize = true;
			this.enableCarriageYaw_CheckBox.Checked = true;
			this.enableCarriageYaw_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enableCarriageYaw_CheckBox.Location = new System.Drawing.Point(973, 531);
			this.enableCarriageYaw_CheckBox.Name = "enableCarriageYaw_CheckBox";
			this.enableCarriageYaw_CheckBox.Size = new System.Drawing.Size(162, 17);
			this.enableCarriageYaw_CheckBox.TabIndex = 59;
			this.enableCarriageYaw_CheckBox.Text = "Use Carriage Yaw Correction";
			this.enableCarriageYaw_CheckBox.UseVisualStyleBackColor = true;
			this.enableCarriageYaw_CheckBox.Visible = false;
			// 
			// gui_TabControl
			// 
			this.gui_TabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.gui_TabControl.Controls.Add(this.printQueue_TabPage);
			this.gui_TabControl.Controls.Add(this.motion_TabPage);
			this.gui_TabControl.Controls.Add(this.tending_TabPage);
			this.gui_TabControl.Controls.Add(this.diagnostic_TabPage);
			this.gui_TabControl.Controls.Add(this.option_TabPage);
			this.gui_TabControl.Location = new System.Drawing.Point(0, 27);
			this.gui_TabControl.Name = "gui_TabControl";
			this.gui_TabControl.SelectedIndex = 0;
			this.gui_TabControl.Size = new System.Drawing.Size(1151, 596);
			this.gui_TabControl.TabIndex = 0;
			this.gui_TabControl.Resize += new System.EventHandler(this.gui_TabControl_Resize);
			// 
			// printQueue_TabPage
			// 
			this.printQueue_TabPage.AllowDrop = true;
			this.printQueue_TabPage.Controls.Add(this.verticalCopyGap_MetricEnglishConversionTextBox);
			this.printQueue_TabPage.Controls.Add(this.horizontalCopyGap_MetricEnglishConversionTextBox);
			this.printQueue_TabPage.Controls.Add(this.leftMediaEdge_MetricEnglishConversionTextBox);
			this.printQueue_TabPage.Controls.Add(this.topMediaEdge_MetricEnglishConversionTextBox);
			this.printQueue_TabPage.Controls.Add(this.preview_TabControl);
			this.printQueue_TabPage.Controls.Add(this.printDirection_ComboBox);
			this.printQueue_TabPage.Controls.Add(this.label22);
			this.printQueue_TabPage.Controls.Add(this.imageInfo_TextBox);
			this.printQueue_TabPage.Controls.Add(this.printQuality_Label);
			this.printQueue_TabPage.Controls.Add(this.printQuality_ComboBox);
			this.printQueue_TabPage.Controls.Add(this.vCopyGap_Label);
			this.printQueue_TabPage.Controls.Add(this.hCopyGap_Label);
			this.printQueue_TabPage.Controls.Add(this.label33);
			this.printQueue_TabPage.Controls.Add(this.verticalCopies_NumericUpDown);
			this.printQueue_TabPage.Controls.Add(this.purgeColor_Button);
			this.printQueue_TabPage.Controls.Add(this.label31);
			this.printQueue_TabPage.Controls.Add(this.label35);
			this.printQueue_TabPage.Controls.Add(this.purgeWhite_Button);
			this.printQueue_TabPage.Controls.Add(this.topEdge_Label);
			this.printQueue_TabPage.Controls.Add(this.label28);
			this.printQueue_TabPage.Controls.Add(this.horizontalCopies_NumericUpDown);
			this.printQueue_TabPage.Controls.Add(this.label9);
			this.printQueue_TabPage.Controls.Add(this.label32);
			this.printQueue_TabPage.Controls.Add(this.biLampMode_ComboBox);
			this.printQueue_TabPage.Controls.Add(this.enableUVBulb_Button);
			this.printQueue_TabPage.Controls.Add(this.leftEdge_Label);
			this.printQueue_TabPage.Controls.Add(this.disableUVBulb_Button);
			this.printQueue_TabPage.Controls.Add(this.label27);
			this.printQueue_TabPage.Controls.Add(this.leftLampStatus_TextBox);
			this.printQueue_TabPage.Controls.Add(this.label18);
			this.printQueue_TabPage.Controls.Add(this.label10);
			this.printQueue_TabPage.Controls.Add(this.rightLampStatus_TextBox);
			this.printQueue_TabPage.Controls.Add(this.uniLampMode_ComboBox);
			this.printQueue_TabPage.Controls.Add(this.label3);
			this.printQueue_TabPage.Controls.Add(this.jetIDFront_Button);
			this.printQueue_TabPage.Controls.Add(this.imagePath_TextBox);
			this.printQueue_TabPage.Controls.Add(this.label26);
			this.printQueue_TabPage.Controls.Add(this.browseImage_Button);
			this.printQueue_TabPage.Controls.Add(this.startPrint_Button);
			this.printQueue_TabPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.printQueue_TabPage.Location = new System.Drawing.Point(4, 22);
			this.printQueue_TabPage.Name = "printQueue_TabPage";
			this.printQueue_TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.printQueue_TabPage.Size = new System.Drawing.Size(1143, 570);
			this.printQueue_TabPage.TabIndex = 0;
			this.printQueue_TabPage.Text = "Print";
			this.printQueue_TabPage.UseVisualStyleBackColor = true;
			// 
			// verticalCopyGap_MetricEnglishConversionTextBox
			// 
			this.verticalCopyGap_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(21, 481);
			this.verticalCopyGap_MetricEnglishConversionTextBox.Maximum = 100D;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Minimum = 0D;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Name = "verticalCopyGap_MetricEnglishConversionTextBox";
			this.verticalCopyGap_MetricEnglishConversionTextBox.RawValue = 0D;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(78, 20);
			this.verticalCopyGap_MetricEnglishConversionTextBox.TabIndex = 96;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Text = "0";
			this.verticalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.verticalCopyGap_MetricEnglishConversionTextBox.Value = 0D;
			this.verticalCopyGap_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.verticalCopyGap_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// horizontalCopyGap_MetricEnglishConversionTextBox
			// 
			this.horizontalCopyGap_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(609, 166);
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Maximum = 100D;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Minimum = 0D;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Name = "horizontalCopyGap_MetricEnglishConversionTextBox";
			this.horizontalCopyGap_MetricEnglishConversionTextBox.RawValue = 0D;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(78, 20);
			this.horizontalCopyGap_MetricEnglishConversionTextBox.TabIndex = 95;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Text = "0";
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Value = 0D;
			this.horizontalCopyGap_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.horizontalCopyGap_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// leftMediaEdge_MetricEnglishConversionTextBox
			// 
			this.leftMediaEdge_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(153, 166);
			this.leftMediaEdge_MetricEnglishConversionTextBox.Maximum = 100D;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Minimum = 0D;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Name = "leftMediaEdge_MetricEnglishConversionTextBox";
			this.leftMediaEdge_MetricEnglishConversionTextBox.RawValue = 0D;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(78, 20);
			this.leftMediaEdge_MetricEnglishConversionTextBox.TabIndex = 94;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Text = "0";
			this.leftMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.leftMediaEdge_MetricEnglishConversionTextBox.Value = 0D;
			this.leftMediaEdge_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.leftMediaEdge_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// topMediaEdge_MetricEnglishConversionTextBox
			// 
			this.topMediaEdge_MetricEnglishConversionTextBox.DecimalPlaces = 2;
			this.topMediaEdge_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(20, 215);
			this.topMediaEdge_MetricEnglishConversionTextBox.Maximum = 100D;
			this.topMediaEdge_MetricEnglishConversionTextBox.Minimum = 0D;
			this.topMediaEdge_MetricEnglishConversionTextBox.Name = "topMediaEdge_MetricEnglishConversionTextBox";
			this.topMediaEdge_MetricEnglishConversionTextBox.RawValue = 0D;
			this.topMediaEdge_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(79, 20);
			this.topMediaEdge_MetricEnglishConversionTextBox.TabIndex = 93;
			this.topMediaEdge_MetricEnglishConversionTextBox.Text = "0";
			this.topMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.topMediaEdge_MetricEnglishConversionTextBox.Value = 0D;
			this.topMediaEdge_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.topMediaEdge_MetricEnglishConversionTextBox_ValueChanged);
			// 
			// preview_TabControl
			// 
			this.preview_TabControl.Controls.Add(this.preview_TabPage);
			this.preview_TabControl.Controls.Add(this.layout_TabPage);
			this.preview_TabControl.Location = new System.Drawing.Point(149, 215);
			this.preview_TabControl.Name = "preview_TabControl";
			this.preview_TabControl.SelectedIndex = 0;
			this.preview_TabControl.Size = new System.Drawing.Size(590, 339);
			this.preview_TabControl.TabIndex = 92;
			// 
			// preview_TabPage
			// 
			this.preview_TabPage.Controls.Add(this.preview_PictureBox);
			this.preview_TabPage.Location = new System.Drawing.Point(4, 22);
			this.preview_TabPage.Name = "preview_TabPage";
			this.preview_TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.preview_TabPage.Size = new System.Drawing.Size(582, 313);
			this.preview_TabPage.TabIndex = 0;
			this.preview_TabPage.Text = "Image Preview";
			this.preview_TabPage.UseVisualStyleBackColor = true;
			// 
			// preview_PictureBox
			// 
			this.preview_PictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.preview_PictureBox.Location = new System.Drawing.Point(3, 4);
			this.preview_PictureBox.Name = "preview_PictureBox";
			this.preview_PictureBox.Size = new System.Drawing.Size(575, 305);
			this.preview_PictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.preview_PictureBox.TabIndex = 50;
			this.preview_PictureBox.TabStop = false;
			// 
			// layout_TabPage
			// 
			this.layout_TabPage.Controls.Add(this.layout_PictureBox);
			this.layout_TabPage.Location = new System.Drawing.Point(4, 22);
			this.layout_TabPage.Name = "layout_TabPage";
			this.layout_TabPage.Padding = new System.Windows.Forms.Padding(3);
			this.layout_TabPage.Size = new System.Drawing.Size(582, 313);
			this.layout_TabPage.TabIndex = 1;
			this.layout_TabPage.Text = "Layout";
			this.layout_TabPage.UseVisualStyleBackColor = true;
			// 
			// layout_PictureBox
			// 
			this.layout_PictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.layout_PictureBox.Location = new System.Drawing.Point(3, 4);
			this.layout_PictureBox.Name = "layout_PictureBox";
			this.layout_PictureBox.Size = new System.Drawing.Size(575, 305);
			this.layout_PictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.layout_PictureBox.TabIndex = 0;
			this.layout_PictureBox.TabStop = false;
			// 
			// printDirection_ComboBox
			// 
			this.printDirection_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printDirection_ComboBox.FormattingEnabled = true;
			this.printDirection_ComboBox.Items.AddRange(new object[] {
            "Unidirectional",
            "Bidirectional"});
			this.printDirection_ComboBox.Location = new System.Drawing.Point(920, 242);
			this.printDirection_ComboBox.Name = "printDirection_ComboBox";
			this.printDirection_ComboBox.Size = new System.Drawing.Size(210, 21);
			this.printDirection_ComboBox.TabIndex = 91;
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(862, 245);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(52, 13);
			this.label22.TabIndex = 90;
			this.label22.Text = "Direction:";
			// 
			// imageInfo_TextBox
			// 
			this.imageInfo_TextBox.Location = new System.Drawing.Point(53, 48);
			this.imageInfo_TextBox.Multiline = true;
			this.imageInfo_TextBox.Name = "imageInfo_TextBox";
			this.imageInfo_TextBox.ReadOnly = true;
			this.imageInfo_TextBox.Size = new System.Drawing.Size(690, 48);
			this.imageInfo_TextBox.TabIndex = 89;
			// 
			// printQuality_Label
			// 
			this.printQuality_Label.AutoSize = true;
			this.printQuality_Label.Location = new System.Drawing.Point(786, 218);
			this.printQuality_Label.Name = "printQuality_Label";
			this.printQuality_Label.Size = new System.Drawing.Size(130, 13);
			this.printQuality_Label.TabIndex = 86;
			this.printQuality_Label.Text = "Quality / White Coverage:";
			// 
			// printQuality_ComboBox
			// 
			this.printQuality_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printQuality_ComboBox.FormattingEnabled = true;
			this.printQuality_ComboBox.Location = new System.Drawing.Point(920, 215);
			this.printQuality_ComboBox.Name = "printQuality_ComboBox";
			this.printQuality_ComboBox.Size = new System.Drawing.Size(210, 21);
			this.printQuality_ComboBox.TabIndex = 85;
			// 
			// vCopyGap_Label
			// 
			this.vCopyGap_Label.AutoSize = true;
			this.vCopyGap_Label.Location = new System.Drawing.Point(105, 484);
			this.vCopyGap_Label.Name = "vCopyGap_Label";
			this.vCopyGap_Label.Size = new System.Drawing.Size(38, 13);
			this.vCopyGap_Label.TabIndex = 12;
			this.vCopyGap_Label.Text = "inches";
			// 
			// hCopyGap_Label
			// 
			this.hCopyGap_Label.AutoSize = true;
			this.hCopyGap_Label.Location = new System.Drawing.Point(693, 169);
			this.hCopyGap_Label.Name = "hCopyGap_Label";
			this.hCopyGap_Label.Size = new System.Drawing.Size(38, 13);
			this.hCopyGap_Label.TabIndex = 15;
			this.hCopyGap_Label.Text = "inches";
			// 
			// label33
			// 
			this.label33.AutoSize = true;
			this.label33.Location = new System.Drawing.Point(18, 465);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(68, 13);
			this.label33.TabIndex = 10;
			this.label33.Text = "Vertical Gap:";
			// 
			// verticalCopies_NumericUpDown
			// 
			this.verticalCopies_NumericUpDown.Location = new System.Drawing.Point(21, 352);
			this.verticalCopies_NumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.verticalCopies_NumericUpDown.Name = "verticalCopies_NumericUpDown";
			this.verticalCopies_NumericUpDown.Size = new System.Drawing.Size(78, 20);
			this.verticalCopies_NumericUpDown.TabIndex = 8;
			this.verticalCopies_NumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.verticalCopies_NumericUpDown.ValueChanged += new System.EventHandler(this.verticalCopies_NumericUpDown_ValueChanged);
			// 
			// purgeColor_Button
			// 
			this.purgeColor_Button.Location = new System.Drawing.Point(989, 338);
			this.purgeColor_Button.Name = "purgeColor_Button";
			this.purgeColor_Button.Size = new System.Drawing.Size(141, 56);
			this.purgeColor_Button.TabIndex = 84;
			this.purgeColor_Button.Text = "Purge Color";
			this.purgeColor_Button.UseVisualStyleBackColor = true;
			this.purgeColor_Button.Click += new System.EventHandler(this.purgeColor_Button_Click);
			// 
			// label31
			// 
			this.label31.AutoSize = true;
			this.label31.Location = new System.Drawing.Point(18, 336);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(80, 13);
			this.label31.TabIndex = 6;
			this.label31.Text = "Vertical Copies:";
			// 
			// label35
			// 
			this.label35.AutoSize = true;
			this.label35.Location = new System.Drawing.Point(607, 149);
			this.label35.Name = "label35";
			this.label35.Size = new System.Drawing.Size(80, 13);
			this.label35.TabIndex = 13;
			this.label35.Text = "Horizontal Gap:";
			// 
			// purgeWhite_Button
			// 
			this.purgeWhite_Button.Location = new System.Drawing.Point(831, 338);
			this.purgeWhite_Button.Name = "purgeWhite_Button";
			this.purgeWhite_Button.Size = new System.Drawing.Size(141, 56);
			this.purgeWhite_Button.TabIndex = 83;
			this.purgeWhite_Button.Text = "Purge White";
			this.purgeWhite_Button.UseVisualStyleBackColor = true;
			this.purgeWhite_Button.Click += new System.EventHandler(this.purgeWhite_Button_Click);
			// 
			// topEdge_Label
			// 
			this.topEdge_Label.AutoSize = true;
			this.topEdge_Label.Location = new System.Drawing.Point(104, 218);
			this.topEdge_Label.Name = "topEdge_Label";
			this.topEdge_Label.Size = new System.Drawing.Size(38, 13);
			this.topEdge_Label.TabIndex = 5;
			this.topEdge_Label.Text = "inches";
			// 
			// label28
			// 
			this.label28.AutoSize = true;
			this.label28.Location = new System.Drawing.Point(17, 199);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(73, 13);
			this.label28.TabIndex = 1;
			this.label28.Text = "Vertical Offset";
			// 
			// horizontalCopies_NumericUpDown
			// 
			this.horizontalCopies_NumericUpDown.Location = new System.Drawing.Point(388, 167);
			this.horizontalCopies_NumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.horizontalCopies_NumericUpDown.Name = "horizontalCopies_NumericUpDown";
			this.horizontalCopies_NumericUpDown.Size = new System.Drawing.Size(78, 20);
			this.horizontalCopies_NumericUpDown.TabIndex = 9;
			this.horizontalCopies_NumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.horizontalCopies_NumericUpDown.ValueChanged += new System.EventHandler(this.horizontalCopies_NumericUpDown_ValueChanged);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(838, 75);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(78, 13);
			this.label9.TabIndex = 75;
			this.label9.Text = "Bi Lamp Mode:";
			// 
			// label32
			// 
			this.label32.AutoSize = true;
			this.label32.Location = new System.Drawing.Point(385, 149);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(92, 13);
			this.label32.TabIndex = 7;
			this.label32.Text = "Horizontal Copies:";
			// 
			// biLampMode_ComboBox
			// 
			this.biLampMode_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.biLampMode_ComboBox.FormattingEnabled = true;
			this.biLampMode_ComboBox.Location = new System.Drawing.Point(920, 72);
			this.biLampMode_ComboBox.Name = "biLampMode_ComboBox";
			this.biLampMode_ComboBox.Size = new System.Drawing.Size(210, 21);
			this.biLampMode_ComboBox.TabIndex = 74;
			this.biLampMode_ComboBox.SelectedIndexChanged += new System.EventHandler(this.biLampMode_ComboBox_SelectedIndexChanged);
			// 
			// enableUVBulb_Button
			// 
			this.enableUVBulb_Button.Location = new System.Drawing.Point(920, 151);
			this.enableUVBulb_Button.Name = "enableUVBulb_Button";
			this.enableUVBulb_Button.Size = new System.Drawing.Size(102, 23);
			this.enableUVBulb_Button.TabIndex = 70;
			this.enableUVBulb_Button.Text = "Bulbs On";
			this.enableUVBulb_Button.UseVisualStyleBackColor = true;
			this.enableUVBulb_Button.Click += new System.EventHandler(this.enableUVBulb_Button_Click);
			// 
			// leftEdge_Label
			// 
			this.leftEdge_Label.AutoSize = true;
			this.leftEdge_Label.Location = new System.Drawing.Point(237, 169);
			this.leftEdge_Label.Name = "leftEdge_Label";
			this.leftEdge_Label.Size = new System.Drawing.Size(38, 13);
			this.leftEdge_Label.TabIndex = 3;
			this.leftEdge_Label.Text = "inches";
			// 
			// disableUVBulb_Button
			// 
			this.disableUVBulb_Button.Location = new System.Drawing.Point(1029, 151);
			this.disableUVBulb_Button.Name = "disableUVBulb_Button";
			this.disableUVBulb_Button.Size = new System.Drawing.Size(101, 23);
			this.disableUVBulb_Button.TabIndex = 71;
			this.disableUVBulb_Button.Text = "Bulbs Off";
			this.disableUVBulb_Button.UseVisualStyleBackColor = true;
			this.disableUVBulb_Button.Click += new System.EventHandler(this.disableUVBulb_Button_Click);
			// 
			// label27
			// 
			this.label27.AutoSize = true;
			this.label27.Location = new System.Drawing.Point(150, 149);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(85, 13);
			this.label27.TabIndex = 0;
			this.label27.Text = "Horizontal Offset";
			// 
			// leftLampStatus_TextBox
			// 
			this.leftLampStatus_TextBox.Location = new System.Drawing.Point(920, 99);
			this.leftLampStatus_TextBox.Name = "leftLampStatus_TextBox";
			this.leftLampStatus_TextBox.ReadOnly = true;
			this.leftLampStatus_TextBox.Size = new System.Drawing.Size(210, 20);
			this.leftLampStatus_TextBox.TabIndex = 69;
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(825, 102);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(90, 13);
			this.label18.TabIndex = 68;
			this.label18.Text = "Left Lamp Status:";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(818, 128);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(97, 13);
			this.label10.TabIndex = 67;
			this.label10.Text = "Right Lamp Status:";
			// 
			// rightLampStatus_TextBox
			// 
			this.rightLampStatus_TextBox.Location = new System.Drawing.Point(920, 125);
			this.rightLampStatus_TextBox.Name = "rightLampStatus_TextBox";
			this.rightLampStatus_TextBox.ReadOnly = true;
			this.rightLampStatus_TextBox.Size = new System.Drawing.Size(210, 20);
			this.rightLampStatus_TextBox.TabIndex = 66;
			// 
			// uniLampMode_ComboBox
			// 
			this.uniLampMode_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.uniLampMode_ComboBox.FormattingEnabled = true;
			this.uniLampMode_ComboBox.Location = new System.Drawing.Point(920, 45);
			this.uniLampMode_ComboBox.Name = "uniLampMode_ComboBox";
			this.uniLampMode_ComboBox.Size = new System.Drawing.Size(210, 21);
			this.uniLampMode_ComboBox.TabIndex = 65;
			this.uniLampMode_ComboBox.SelectedIndexChanged += new System.EventHandler(this.uniLampMode_ComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(830, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(85, 13);
			this.label3.TabIndex = 64;
			this.label3.Text = "Uni Lamp Mode:";
			// 
			// jetIDFront_Button
			// 
			this.jetIDFront_Button.Location = new System.Drawing.Point(831, 462);
			this.jetIDFront_Button.Name = "jetIDFront_Button";
			this.jetIDFront_Button.Size = new System.Drawing.Size(141, 56);
			this.jetIDFront_Button.TabIndex = 63;
			this.jetIDFront_Button.Text = "Print Nozzle Test";
			this.jetIDFront_Button.UseVisualStyleBackColor = true;
			this.jetIDFront_Button.Click += new System.EventHandler(this.printJetID_Button_Click);
			// 
			// imagePath_TextBox
			// 
			this.imagePath_TextBox.BackColor = System.Drawing.SystemColors.ControlLight;
			this.imagePath_TextBox.Location = new System.Drawing.Point(53, 18);
			this.imagePath_TextBox.Name = "imagePath_TextBox";
			this.imagePath_TextBox.ReadOnly = true;
			this.imagePath_TextBox.Size = new System.Drawing.Size(690, 20);
			this.imagePath_TextBox.TabIndex = 59;
			// 
			// label26
			// 
			this.label26.AutoSize = true;
			this.label26.Location = new System.Drawing.Point(8, 21);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(39, 13);
			this.label26.TabIndex = 58;
			this.label26.Text = "Image:";
			// 
			// browseImage_Button
			// 
			this.browseImage_Button.Location = new System.Drawing.Point(749, 16);
			this.browseImage_Button.Name = "browseImage_Button";
			this.browseImage_Button.Size = new System.Drawing.Size(75, 23);
			this.browseImage_Button.TabIndex = 57;
			this.browseImage_Button.Text = "Browse";
			this.browseImage_Button.UseVisualStyleBackColor = true;
			this.browseImage_Button.Click += new System.EventHandler(this.browseImage_Button_Click);
			// 
			// startPrint_Button
			// 
			this.startPrint_Button.BackColor = System.Drawing.Color.Lime;
			this.startPrint_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.startPrint_Button.Location = new System.Drawing.Point(988, 400);
			this.startPrint_Button.Name = "startPrint_Button";
			this.startPrint_Button.Size = new System.Drawing.Size(142, 118);
			this.startPrint_Button.TabIndex = 3;
			this.startPrint_Button.Text = "Start Print";
			this.startPrint_Button.UseVisualStyleBackColor = false;
			this.startPrint_Button.Click += new System.EventHandler(this.StartPrintButton_Click);
			// 
			// motion_TabPage
			// 
			this.motion_TabPage.Controls.Add(this.sendGantryAbsolute_MetricEnglishConversionTextBox);
			this.motion_TabPage.Controls.Add(this.sendCarriageAbsolute_MetricEnglishConversionTextBox);
			this.motion_TabPage.Controls.Add(this.gantryMove_Label);
			this.motion_TabPage.Controls.Add(this.carriageMove_Label);
			this.motion_TabPage.Controls.Add(this.parkGantry_Button);
			this.motion_TabPage.Controls.Add(this.homeGantry_Button);
			this.motion_TabPage.Controls.Add(this.homeCarriage_Button);
			this.motion_TabPage.Controls.Add(this.sendGantryAbsolute_Button);
			this.motion_TabPage.Controls.Add(this.parkCarriage_Button);
			this.motion_TabPage.Controls.Add(this.sendCarriageAbsolute_Button);
			this.motion_TabPage.Location = new System.Drawing.Point(4, 22);
			this.motion_TabPage.Name = "motion_TabPage";
			this.motion_TabPage.Size = new System.Drawing.Size(1143, 570);
			this.motion_TabPage.TabIndex = 5;
			this.motion_TabPage.Text = "Motion";
			this.motion_TabPage.UseVisualStyleBackColor = true;
			// 
			// sendGantryAbsolute_MetricEnglishConversionTextBox
			// 
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.DecimalPlaces = 1;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(275, 116);
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Maximum = 60D;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Minimum = 4D;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Name = "sendGantryAbsolute_MetricEnglishConversionTextBox";
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.RawValue = 6D;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(130, 20);
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.TabIndex = 75;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Text = "6";
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Value = 6D;
			// 
			// sendCarriageAbsolute_MetricEnglishConversionTextBox
			// 
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.DecimalPlaces = 0;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(275, 54);
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Maximum = 140D;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Minimum = 0D;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Name = "sendCarriageAbsolute_MetricEnglishConversionTextBox";
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.RawValue = 0D;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(130, 20);
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.TabIndex = 74;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Text = "0";
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.inches;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Value = 0D;
			// 
			// gantryMove_Label
			// 
			this.gantryMove_Label.AutoSize = true;
			this.gantryMove_Label.Location = new System.Drawing.Point(411, 119);
			this.gantryMove_Label.Name = "gantryMove_Label";
			this.gantryMove_Label.Size = new System.Drawing.Size(38, 13);
			this.gantryMove_Label.TabIndex = 56;
			this.gantryMove_Label.Text = "inches";
			// 
			// carriageMove_Label
			// 
			this.carriageMove_Label.AutoSize = true;
			this.carriageMove_Label.Location = new System.Drawing.Point(411, 57);
			this.carriageMove_Label.Name = "carriageMove_Label";
			this.carriageMove_Label.Size = new System.Drawing.Size(38, 13);
			this.carriageMove_Label.TabIndex = 55;
			this.carriageMove_Label.Text = "inches";
			// 
			// parkGantry_Button
			// 
			this.parkGantry_Button.Location = new System.Drawing.Point(11, 97);
			this.parkGantry_Button.Name = "parkGantry_Button";
			this.parkGantry_Button.Size = new System.Drawing.Size(92, 56);
			this.parkGantry_Button.TabIndex = 54;
			this.parkGantry_Button.Text = "Park Gantry";
			this.parkGantry_Button.UseVisualStyleBackColor = true;
			this.parkGantry_Button.Click += new System.EventHandler(this.parkGantry_Button_Click);
			// 
			// homeGantry_Button
			// 
			this.homeGantry_Button.Location = new System.Drawing.Point(514, 97);
			this.homeGantry_Button.Name = "homeGantry_Button";
			this.homeGantry_Button.Size = new System.Drawing.Size(92, 56);
			this.homeGantry_Button.TabIndex = 46;
			this.homeGantry_Button.Text = "Home Gantry";
			this.homeGantry_Button.UseVisualStyleBackColor = true;
			this.homeGantry_Button.Click += new System.EventHandler(this.homeGantry_Button_Click);
			// 
			// homeCarriage_Button
			// 
			this.homeCarriage_Button.Location = new System.Drawing.Point(514, 35);
			this.homeCarriage_Button.Name = "homeCarriage_Button";
			this.homeCarriage_Button.Size = new System.Drawing.Size(92, 56);
			this.homeCarriage_Button.TabIndex = 45;
			this.homeCarriage_Button.Text = "Home Carriage";
			this.homeCarriage_Button.UseVisualStyleBackColor = true;
			this.homeCarriage_Button.Click += new System.EventHandler(this.homeCarriage_Button_Click);
			// 
			// sendGantryAbsolute_Button
			// 
			this.sendGantryAbsolute_Button.Location = new System.Drawing.Point(177, 97);
			this.sendGantryAbsolute_Button.Name = "sendGantryAbsolute_Button";
			this.sendGantryAbsolute_Button.Size = new System.Drawing.Size(92, 56);
			this.sendGantryAbsolute_Button.TabIndex = 18;
			this.sendGantryAbsolute_Button.Text = "Send Gantry to Absolute Position";
			this.sendGantryAbsolute_Button.UseVisualStyleBackColor = true;
			this.sendGantryAbsolute_Button.Click += new System.EventHandler(this.sendGantryAbsolute_Button_Click);
			// 
			// parkCarriage_Button
			// 
			this.parkCarriage_Button.Location = new System.Drawing.Point(11, 35);
			this.parkCarriage_Button.Name = "parkCarriage_Button";
			this.parkCarriage_Button.Size = new System.Drawing.Size(92, 56);
			this.parkCarriage_Button.TabIndex = 16;
			this.parkCarriage_Button.Text = "Park Carriage";
			this.parkCarriage_Button.UseVisualStyleBackColor = true;
			this.parkCarriage_Button.Click += new System.EventHandler(this.parkCarriage_Button_Click);
			// 
			// sendCarriageAbsolute_Button
			// 
			this.sendCarriageAbsolute_Button.Location = new System.Drawing.Point(177, 35);
			this.sendCarriageAbsolute_Button.Name = "sendCarriageAbsolute_Button";
			this.sendCarriageAbsolute_Button.Size = new System.Drawing.Size(92, 56);
			this.sendCarriageAbsolute_Button.TabIndex = 12;
			this.sendCarriageAbsolute_Button.Text = "Send Carriage to Absolute Position";
			this.sendCarriageAbsolute_Button.UseVisualStyleBackColor = true;
			this.sendCarriageAbsolute_Button.Click += new System.EventHandler(this.sendCarriageAbsolute_Button_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Location = new System.Drawing.Point(0, 890);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1151, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// maskFile_OpenFileDialog
			// 
			this.maskFile_OpenFileDialog.Filter = "Mask File | *.msk";
			this.maskFile_OpenFileDialog.InitialDirectory = "C:\\Share\\BluestreakDemoImages\\masks";
			this.maskFile_OpenFileDialog.RestoreDirectory = true;
			this.maskFile_OpenFileDialog.SupportMultiDottedExtensions = true;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.setupMenu_ToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.menuStrip1.Size = new System.Drawing.Size(1151, 24);
			this.menuStrip1.TabIndex = 2;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.savePrintSetupToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.exitToolStripMenuItem1});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(35, 20);
			this.toolStripMenuItem1.Text = "File";
			// 
			// savePrintSetupToolStripMenuItem
			// 
			this.savePrintSetupToolStripMenuItem.Name = "savePrintSetupToolStripMenuItem";
			this.savePrintSetupToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
			this.savePrintSetupToolStripMenuItem.Text = "Save Print Setup";
			this.savePrintSetupToolStripMenuItem.Visible = false;
			this.savePrintSetupToolStripMenuItem.Click += new System.EventHandler(this.savePrintSetupToolStripMenuItem_Click);
			// 
			// loadToolStripMenuItem
			// 
			this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
			this.loadToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
			this.loadToolStripMenuItem.Text = "Load Print Setup";
			this.loadToolStripMenuItem.Visible = false;
			this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
			// 
			// exitToolStripMenuItem1
			// 
			this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
			this.exitToolStripMenuItem1.Size = new System.Drawing.Size(165, 22);
			this.exitToolStripMenuItem1.Text = "Exit";
			this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
			// 
			// setupMenu_ToolStripMenuItem
			// 
			this.setupMenu_ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignHeadsToolStripMenuItem,
            this.setupBulbModesToolStripMenuItem,
            this.optionsToolStripMenuItem});
			this.setupMenu_ToolStripMenuItem.Name = "setupMenu_ToolStripMenuItem";
			this.setupMenu_ToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
			this.setupMenu_ToolStripMenuItem.Text = "Setup";
			// 
			// alignHeadsToolStripMenuItem
			// 
			this.alignHeadsToolStripMenuItem.Name = "alignHeadsToolStripMenuItem";
			this.alignHeadsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
			this.alignHeadsToolStripMenuItem.Text = "Align Heads";
			this.alignHeadsToolStripMenuItem.Click += new System.EventHandler(this.alignHeadsToolStripMenuItem_Click);
			// 
			// setupBulbModesToolStripMenuItem
			// 
			this.setupBulbModesToolStripMenuItem.Name = "setupBulbModesToolStripMenuItem";
			this.setupBulbModesToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
			this.setupBulbModesToolStripMenuItem.Text = "Setup Bulb Modes";
			this.setupBulbModesToolStripMenuItem.Click += new System.EventHandler(this.setupBulbModesToolStripMenuItem_Click);
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
			this.optionsToolStripMenuItem.Text = "Options";
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.velvoVoSupportWebsiteToolStripMenuItem,
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// velvoVoSupportWebsiteToolStripMenuItem
			// 
			this.velvoVoSupportWebsiteToolStripMenuItem.Name = "velvoVoSupportWebsiteToolStripMenuItem";
			this.velvoVoSupportWebsiteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.velvoVoSupportWebsiteToolStripMenuItem.Text = "         ";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// printSetup_OpenFileDialog
			// 
			this.printSetup_OpenFileDialog.DefaultExt = "config";
			this.printSetup_OpenFileDialog.Filter = "Print Setup Files|*.config|All Files|*.*";
			// 
			// printSetup_SaveFileDialog
			// 
			this.printSetup_SaveFileDialog.Filter = "Print Setup Files|*.config|All Files|*.*";
			// 
			// status_RichTextBox
			// 
			this.status_RichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.status_RichTextBox.BackColor = System.Drawing.SystemColors.ControlLight;
			this.status_RichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.status_RichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.status_RichTextBox.Location = new System.Drawing.Point(4, 629);
			this.status_RichTextBox.Name = "status_RichTextBox";
			this.status_RichTextBox.ReadOnly = true;
			this.status_RichTextBox.Size = new System.Drawing.Size(1143, 258);
			this.status_RichTextBox.TabIndex = 3;
			this.status_RichTextBox.TabStop = false;
			this.status_RichTextBox.Text = "";
			this.status_RichTextBox.TextChanged += new System.EventHandler(this.status_RichTextBox_TextChanged);
			this.status_RichTextBox.Click += new System.EventHandler(this.status_RichTextBox_Click);
			// 
			// waveform_OpenFileDialog
			// 
			this.waveform_OpenFileDialog.Filter = "Dimatix Waveform Files | *.csv";
			this.waveform_OpenFileDialog.InitialDirectory = "c:\\share\\Dimatix";
			this.waveform_OpenFileDialog.RestoreDirectory = true;
			this.waveform_OpenFileDialog.SupportMultiDottedExtensions = true;
			// 
			// IrisGUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1151, 912);
			this.Controls.Add(this.status_RichTextBox);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.gui_TabControl);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "IrisGUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "T1000 Control Program";
			
            this.Shown += new System.EventHandler(this.PrinterGUI_Shown);
			
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrinterGUI_FormClosing);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();			
			this.gui_TabControl.ResumeLayout(false);
			this.printQueue_TabPage.ResumeLayout(false);
			this.printQueue_TabPage.PerformLayout();
			this.preview_TabControl.ResumeLayout(false);
			this.preview_TabPage.ResumeLayout(false);
			this.layout_TabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.layout_PictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.preview_PictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.verticalCopies_NumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.horizontalCopies_NumericUpDown)).EndInit();
			this.tending_TabPage.ResumeLayout(false);
			this.tending_TabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tankData_DataGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.headData_DataGridView)).EndInit();
			this.option_TabPage.ResumeLayout(false);
			this.option_TabPage.PerformLayout();
			this.inkManagement_GroupBox.ResumeLayout(false);
			this.inkManagement_GroupBox.PerformLayout();			
			this.diagnostic_TabPage.ResumeLayout(false);
			this.diagnostic_TabPage.PerformLayout();
			this.vacuum1_GroupBox.ResumeLayout(false);
			this.vacuum1_GroupBox.PerformLayout();
			this.vacuum0_GroupBox.ResumeLayout(false);
			this.vacuum0_GroupBox.PerformLayout();
			this.motion_TabPage.ResumeLayout(false);
			this.motion_TabPage.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
    }
}
