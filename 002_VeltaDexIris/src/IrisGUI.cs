/*
 * This is the main form of a printer control program: its constructor and its Shown handler bring
 * the printer up before any other work runs. The constructor builds the controls, loads the global
 * configuration and the gantry profile, and subscribes the form's handlers to its load-failure
 * events. If the configuration or the profile fails, it sets exiting and returns early, leaving
 * later fields unset. Once the form is shown, the handler connects the motionIO module, checks the
 * breaker, the green power switch and the emergency stop, and enables heater power. Any failure
 * there ends the process. It then creates the timers, with intervals taken from configObject, and
 * starts initTimer so that InitIris runs about one second later on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using VeltaDex;
using VeltaDex.GUIControls;
using VeltaDex.Iris.Head;
using VeltaDex.Iris.Properties;
using DoubleBoardLib;

using System.Resources;

namespace VeltaDex.Iris {
    public partial class IrisGUI : Form {

        #region Constants

        /// <summary>
        /// The values are the standard Win32 numbers: 274 is 0x0112 (WM_SYSCOMMAND) and 61536 is
        /// 0xF060 (SC_CLOSE). The analysis suppression keeps warnings quiet where these constants
        /// are not read.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private const Int32 WM_SYSCOMMAND = 274;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private const Int32 SC_CLOSE = 61536;

        #endregion

        #region Global Data

        /// <summary>
        /// These hold a grid row while it is being edited. The matching index fields start at -1,
        /// which no DataGridView row index can be, so -1 can mean no edit is in progress.
        /// </summary>
        DataGridViewRow tempHeadEditRow;
        DataGridViewRow tempTankEditRow;

        Int32 headRowEdit = -1;
        Int32 tankRowEdit = -1;

        /// <summary>
        /// This path has no root, so it resolves against the process's current working directory.
        /// It is not joined to executableFolderPath the way the profile path is.
        /// </summary>
        string jetIDFilePath = @"diagnostic prints\IQ-Hex-JetID.velvovo";

        /// <summary>
        /// The constructor sets this when the configuration or the gantry profile cannot be used.
        /// When that happens, configObject may be the only other field that was set.
        /// </summary>
        public bool exiting;
        /// <summary>
        /// The constructor sets this to true. Nothing in the constructor or the Shown handler
        /// clears it.
        /// </summary>
        bool initializing;
        bool whiteMachine;
        bool pauseRestJet;
        bool metricMachine;
        bool eStopExit;
        Bitmap previewBitmap;
        Bitmap layoutBitmap;
        double widthScaleFactor;
        double heightScaleFactor;

        IrisDMCMotion motionControl;
        ZenlaVoTending tendingManager;
        IrisPrintControl printControl;
        T1000BootloaderMotionIOXpress motionIO;
        IrisGlobalConfigObject configObject;
        VeltaDex.Iris.Head.IrisCarriage carriage;
        IrisModalPrintDialog modalPrintDialog;
        GantryProfilingDialog gantryProfileDialog;
        IrisHeadAlignmentForm headAlignForm;
        MotionHomeWaitDialog homeWaitDialog;
        VoltageCalibrationDialog voltageCalibrationDialog;

        System.Windows.Forms.Timer initTimer;
        System.Windows.Forms.Timer restJetTimer;
        System.Windows.Forms.Timer lampCoolingOnExitFormsTimer;
        System.Timers.Timer headIdleTimeoutTimer;
        System.Timers.Timer headCooldownTimeoutTimer;
        System.Timers.Timer tankIdleTimeoutTimer;
        System.Timers.Timer recirculateTimer;
        System.Timers.Timer bulbStateTimer;
        System.Timers.Timer eStopWatchDogTimer;
        System.Timers.Timer postPrintTimeoutTimer;
        System.Timers.Timer lampCoolingOnExitTimer;
        System.Timers.Timer headTempLoggingTimer;

        EventLog appLog;

        bool runCarriageSimulation;
        /// <summary>
        /// These are defaults only. The Shown handler replaces headIdleTimeoutFrequency,
        /// headCooldownTimeoutFrequency, tankIdleTimeoutFrequency and postPrintTimeoutFrequency
        /// with values from configObject before building the timers. recirculateFrequency keeps its
        /// 20 minutes.
        /// </summary>
        System.TimeSpan recirculateDuration = System.TimeSpan.FromMinutes( 2 );
        System.TimeSpan recirculateFrequency = System.TimeSpan.FromMinutes( 20 );
        System.TimeSpan headIdleTimeoutFrequency = System.TimeSpan.FromMinutes( 45 );
        System.TimeSpan headCooldownTimeoutFrequency = System.TimeSpan.FromMinutes( 5 );
        System.TimeSpan tankIdleTimeoutFrequency = System.TimeSpan.FromMinutes( 30 );
        System.TimeSpan bulbStateTimerInterval = System.TimeSpan.FromSeconds( 1 );
        System.TimeSpan postPrintTimeoutFrequency = System.TimeSpan.FromMinutes( 15 );

        Dictionary<string, DateTime> lastInkLowMessageTimes;
        bool inkIsOut;
        bool motionIOError;

        // Saving edits on the print tab until print is starting and all are
        // known to be valid numbers
        string printTempFileName;
        /// <summary>
        /// Copy counts start at 1 and the quality selection at -1. The print tab keeps its edits in
        /// these fields until a print starts.
        /// </summary>
        int printTempHCopies = 1;
        int printTempVCopies = 1;
        bool testPrinting = false;
        bool printStarting = false;
        double printTempX;
        double printTempY;
        double printTempXCopyGap;
        double printTempYCopyGap;
        List<object> printTempQualityList;
        int printTempQualitySelection = -1;
        int printTempDirectionSelection;

        /// <summary>
        /// A BooleanSwitch gates whether tracing happens, and the listener is where trace output is
        /// written. This pair is for print temperature dumps, and the pair below is for head
        /// temperature logging.
        /// </summary>
        protected BooleanSwitch printTemperatureDumpBooleanSwitch;
        protected TextWriterTraceListener printTemperatureDumpTraceListener;

        // The following members are used for mapping head indices to DataGridView rows
        RemappingLoader loader;
        /// <summary>
        /// The first map takes a head index to a DataGridView row index. The second maps a tank
        /// module number to a string key.
        /// </summary>
        Dictionary<int, int> headModuleOrderInDataGrid;
        Dictionary<int, string> tankModuleOrderInDataGrid;

        GuiBulb leftBulb;
        GuiBulb rightBulb;

        bool inkOutWarningRaised = false;
        string inkOutColor;
        System.TimeSpan inkOutInterval;

        // For head temperature logging
        protected BooleanSwitch headTemperatureDumpBooleanSwitch;
        protected TextWriterTraceListener headTemperatureDumpTraceListener;

        /// <summary>
        /// The constructor fills this from the profile file. A null or empty result stops
        /// construction.
        /// </summary>
        List<IrisGantryProfilePosition> gantryProfile;

        DateTime lampCoolingOnExitStartTime;

        #endregion

        #region Controls

        /// <summary>
        /// These are designer-managed controls, created by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private OpenFileDialog velvovoFile_OpenFileDialog;
        private TabPage tending_TabPage;
        private TabPage option_TabPage;
        private TabPage diagnostic_TabPage;
        private TabControl gui_TabControl;
        private DataGridView headData_DataGridView;
        private TabPage motion_TabPage;
        private Button sendCarriageAbsolute_Button;
        private StatusStrip statusStrip1;
        private OpenFileDialog maskFile_OpenFileDialog;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem savePrintSetupToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private OpenFileDialog printSetup_OpenFileDialog;
        private ToolStripMenuItem exitToolStripMenuItem1;
        private SaveFileDialog printSetup_SaveFileDialog;
        private RichTextBox status_RichTextBox;
        private ToolStripMenuItem setupMenu_ToolStripMenuItem;
        private ToolStripMenuItem alignHeadsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem velvoVoSupportWebsiteToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private Button parkCarriage_Button;
        private Button sendGantryAbsolute_Button;
        private OpenFileDialog waveform_OpenFileDialog;
        private Button homeGantry_Button;
        private Button homeCarriage_Button;
        private CheckBox enableCarriageYaw_CheckBox;
        private ToolTip printModeFilter_ToolTip;
        private ToolStripMenuItem setupBulbModesToolStripMenuItem;
        private CheckBox enableGantryOrthagonality_CheckBox;
        private Button parkGantry_Button;
        private Button profileGantry_Button;
        private Button getScrewPitchData_Button;
        private Button updateGalilFirmware_Button;
        private Button simulateGantryPrint_Button;
        private Button calibrateCarriage_Button;
        private Label gantryMove_Label;
        private Label carriageMove_Label;
        private TextBox rightLampStatusTending_TextBox;
        private TextBox leftLampStatusTending_TextBox;
        private Label label15;
        private Label label13;
        private DataGridView tankData_DataGridView;
        private Label label1;
        private Label label5;
        private NumericTextBox water0Temp_NumericTextBox;
        private Label label12;
        private Button profileVoltages_Button;
        private Label label29;
        private Label label25;
        private NumericTextBox v39Reading_NumericTextBox;
        private GroupBox inkManagement_GroupBox;
        private IntegerTextBox runPump_IntegerTextBox;
        private CheckBox enableRecirculation_CheckBox;
        private Button cancelEmptyingWhite_Button;
        private Button startEmptyingWhite_Button;
        private Label label2;
        private ComboBox inkManagementTank_ComboBox;
        private CheckBox enableAutoFill_CheckBox;
        private Button runPump_Button;
        private Label label6;
        private Button firePrinthead_Button;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private Button simulateCarriageMovement_Button;
        private Button stopCarriageSimulation_Button;
        private Label label7;
        private Label label34;
        private NumericTextBox water0OutTemp_NumericTextBox;
        private Label label30;
        private NumericTextBox water0InTemp_NumericTextBox;
        private NumericTextBox headTemp0Setting_NumericTextBox;
        private Label label37;
        private Label vac0_Label;
        private Label label24;
        private Label label17;
        private Label vac1_Label;
        private Label label8;
        private NumericTextBox headTemp1Setting_NumericTextBox;
        private NumericTextBox water1InTemp_NumericTextBox;
        private Label label21;
        private Label label36;
        private Label label38;
        private Label label16;
        private NumericTextBox water1OutTemp_NumericTextBox;
        private NumericTextBox water1Temp_NumericTextBox;
        private MetricEnglishConversionTextBox vac0Setting_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox vac0Reading_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox vac1Reading_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox vac1Setting_MetricEnglishConversionTextBox;
        private TabPage printQueue_TabPage;
        private Label printQuality_Label;
        private ComboBox printQuality_ComboBox;
        private Label vCopyGap_Label;
        private Label hCopyGap_Label;
        private Label label33;
        private NumericUpDown verticalCopies_NumericUpDown;
        private Button purgeColor_Button;
        private Label label31;
        private Label label35;
        private Button purgeWhite_Button;
        private Label topEdge_Label;
        private Label label28;
        private NumericUpDown horizontalCopies_NumericUpDown;
        private Label label9;
        private Label label32;
        private ComboBox biLampMode_ComboBox;
        private Button enableUVBulb_Button;
        private Label leftEdge_Label;
        private Button disableUVBulb_Button;
        private Label label27;
        private TextBox leftLampStatus_TextBox;
        private Label label18;
        private Label label10;
        private TextBox rightLampStatus_TextBox;
        private ComboBox uniLampMode_ComboBox;
        private Label label3;
        private Button jetIDFront_Button;
        private TextBox imagePath_TextBox;
        private Label label26;
        private Button browseImage_Button;
        private PictureBox preview_PictureBox;
        private Button startPrint_Button;
        private TextBox imageInfo_TextBox;
        private DataGridViewTextBoxColumn headNum_DataGridViewColumn;
        private DataGridViewTextBoxColumn headName_DataGridViewColumn;
        private DataGridViewTextBoxColumn headTempReading_DataGridViewColumn;
        private DataGridViewTextBoxColumn headTempSetting_DataGridViewColumn;
        private DataGridViewTextBoxColumn fireVoltageReading_DataGridViewColumn;
        private DataGridViewTextBoxColumn fireVoltageAdjustment_DataGridViewColumn;
        private DataGridViewTextBoxColumn targetVoltage_DataGridViewColumn;
        private ComboBox printDirection_ComboBox;
        private Label label22;
        private GroupBox vacuum0_GroupBox;
        private DataGridViewTextBoxColumn tankColor_DataGridViewColumn;
        private DataGridViewTextBoxColumn tankTemp_DataGridViewColumn;
        private DataGridViewTextBoxColumn tankTempSetting_DataGridViewColumn;
        private DataGridViewTextBoxColumn inkLevel_DataGridViewColumn;
        private GroupBox vacuum1_GroupBox;
        private TabControl preview_TabControl;
        private TabPage preview_TabPage;
        private TabPage layout_TabPage;
        private PictureBox layout_PictureBox;
        private MetricEnglishConversionTextBox topMediaEdge_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox leftMediaEdge_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox horizontalCopyGap_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox verticalCopyGap_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox sendCarriageAbsolute_MetricEnglishConversionTextBox;
        private MetricEnglishConversionTextBox sendGantryAbsolute_MetricEnglishConversionTextBox;
        private Button bleedPurgeWhite_Button;
        private Button bleedPurgeColor_Button;
        private Button resetHeaterBoard_Button;

        #endregion

        #region Windows API
        /// <summary>
        /// These are P/Invoke declarations for user32 functions. FindWindow returns the window
        /// handle as an int, and SendMessage takes an Int32 hWnd, so one can feed the other
        /// directly, for example with WM_SYSCOMMAND and SC_CLOSE.
        /// </summary>
        [DllImport("User32.dll")]
            public static extern int HideCaret(IntPtr handle);
        [DllImport("user32.dll")]
            public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
            public static extern int SendMessage(Int32 hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);
        #endregion

        #region Public Events
        /// <summary>
        /// Each event is raised when a particular file load, save or hardware check fails. The
        /// constructor subscribes one IrisGUI_ handler of this form to each, right after the
        /// configuration loads.
        /// </summary>
        public event EventHandler WaveformMapsLoadFailureEvent;
        public event EventHandler PrintAlignmentsLoadFailureEvent;
        public event EventHandler SequenceMappingsLoadFailureEvent;
        public event EventHandler PrintRemappingsLoadFailureEvent;
        public event EventHandler QualityDefsLoadFailureEvent;
        public event EventHandler VoltageCalibrationLoadFailureEvent;
        public event EventHandler ProfileLoadFailureEvent;
        public event EventHandler ConstantsSaveFailureEvent;
        public event EventHandler HeaterSaveFailureEvent;
        public event EventHandler MotionIOModuleAbsentEvent;
        public event EventHandler MotionControllerAbsentEvent;
        public event EventHandler CarriageEncodersOutOfSyncEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor runs InitializeComponent first, because the layout scale factors at the
        /// end read layout_PictureBox's size. It stops early, with exiting set, if the
        /// configuration reports an error or the gantry profile is null or empty. In that case the
        /// event subscriptions, title, icon and scale factors may not be set. Hardware access waits
        /// until the form is shown.
        /// </summary>
        public IrisGUI()
        {

            initializing = true;
            pauseRestJet = false;
            whiteMachine = false;
            eStopExit = false;
            InitializeComponent();
        	
        	// The error flag tested next is a static on IrisGlobalConfigObject, so it is read only
        	// after this constructor has run.
        	configObject = new IrisGlobalConfigObject();

            if (IrisGlobalConfigObject.configError)
            {
            	exiting = true;
                return;
            }

            // Add subscribers to the file load failure events:
        	WaveformMapsLoadFailureEvent += IrisGUI_WaveformMapsLoadFailureEvent;
            PrintAlignmentsLoadFailureEvent += IrisGUI_PrintAlignmentsLoadFailureEvent;
            SequenceMappingsLoadFailureEvent += IrisGUI_SequenceMappingsLoadFailureEvent;
            PrintRemappingsLoadFailureEvent += IrisGUI_PrintRemappingsLoadFailureEvent;
            QualityDefsLoadFailureEvent += IrisGUI_QualityDefsLoadFailureEvent;
            VoltageCalibrationLoadFailureEvent += IrisGUI_VoltageCalibrationLoadFailureEvent;
            ProfileLoadFailureEvent += IrisGUI_ProfileLoadFailureEvent;
            ConstantsSaveFailureEvent += IrisGUI_ConstantsSaveFailureEvent;
            HeaterSaveFailureEvent += IrisGUI_HeaterSaveFailureEvent;
            MotionIOModuleAbsentEvent += IrisGUI_MotionIOModuleAbsentEvent;
            MotionControllerAbsentEvent += IrisGUI_MotionControllerAbsentEvent;
            CarriageEncodersOutOfSyncEvent += IrisGUI_CarriageEncodersOutOfSyncEvent;

            

        	// The profile path is built by plain string concatenation of the executable folder and
        	// ProfilePath. No separator is added here, so one of the two must supply it.
        	gantryProfile = configObject.LoadGantryProfile( IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.ProfilePath );
        	// Null and empty results are handled alike: both report a config file failure for
        	// ProfilePath and mark the form as exiting.
        	if( gantryProfile == null )
        	{
                configObject.ConfigFileLoadFailure( IrisGlobalConfigObject.ProfilePath );
                exiting = true;
                return;
        	}
            if (gantryProfile.Count == 0)
            {
                configObject.ConfigFileLoadFailure( IrisGlobalConfigObject.ProfilePath );
                exiting = true;
                return;
            }
            // The constructor normally runs on the thread that creates the form, so the else
            // branch is the usual one. Both branches set the same title and icon.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                delegate()
                {
                    this.Text = configObject.GuiSettings.FormTitle;
                    this.Icon = VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
                })
                    );
            }
            else
            {
                this.Text = configObject.GuiSettings.FormTitle;
                this.Icon = VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
            }
            metricMachine = configObject.GuiSettings.MetricMachine;
            
            
            // This gives layout pixels per unit of print area. For example, a box 600 pixels wide
            // with MaxPrintX of 60 gives 10, and a box 400 pixels high with MaxPrintY of 50 gives
            // 8. The values are taken once from the designer size and are not recomputed here when
            // the box resizes.
            widthScaleFactor =
                this.layout_PictureBox.ClientRectangle.Width / configObject.MotionSettings.MaxPrintX;
            heightScaleFactor =
                this.layout_PictureBox.ClientRectangle.Height / configObject.MotionSettings.MaxPrintY;
        }
    	#endregion

        #region Events
        /// <summary>
        /// Startup runs in a fixed order: connect, breaker, green switch, emergency stop, heater
        /// enable, timers, profile check, then initTimer. Each check that fails shows a message and
        /// calls Environment.Exit(0), which ends the process, so later steps never run against a
        /// module that is absent or unpowered.
        /// </summary>
        private void PrinterGUI_Shown(object sender, EventArgs e)
        {
        	// Initializing the motionIO module...connecting the motion control module...
            // Creating the carriage and printhead objects...etc.
            motionIO = new T1000BootloaderMotionIOXpress();
            // Init opens the motionIO module under the "irismotion_" name. Any exception here is
            // treated as an unplugged USB cable.
            try
            {
                motionIO.Init( "irismotion_" );
            }
            catch( Exception )
            {
            	MessageBox.Show( "Could not connect to printer.  Make sure the USB cable is connected.",
                    "USB Cable Not Connected!" );
            	Environment.Exit( 0 );
            }

            try
            {
                // Reading the breaker state talks to the module. If that read throws, the module
                // has stopped responding, which is reported differently from the breaker being
                // off.
                if( !motionIO.MainBreakerPowerOn )
                {
                    // The module is disposed and the field cleared before the blocking message
                    // box, so nothing holds the device during the exit.
                    motionIO.Dispose();
                    motionIO = null;
                    MessageBox.Show( "The main power breaker is turned off.  Turn on the main power breaker and restart the program.",
                        "Main Breaker Off!", MessageBoxButtons.OK );
                    Environment.Exit( 0 );
                }
            }
            catch( Exception )
            {
            	motionIO.Dispose();
            	motionIO = null;
                MessageBox.Show( "The motionIO module has failed to respond.  The program must shut down.",
                    "MotionIO Module Absent!", MessageBoxButtons.OK );
            	Environment.Exit( 0 );
            }

            try
            {
                // This is the same pattern as the breaker check, but for the green power switch.
                // It runs only after the breaker was found on.
                if( !motionIO.MainPowerOn )
                {
                    motionIO.Dispose();
                    motionIO = null;
                    MessageBox.Show( "The green power switch is turned off.  Turn on the green power switch and restart the program.",
                        "Green Power Switch Off!", MessageBoxButtons.OK );
                	Environment.Exit( 0 );
                }
            }
            catch( Exception )
            {
            	motionIO.Dispose();
            	motionIO = null;
                MessageBox.Show( "The motionIO module has failed to respond.  The program must shut down.",
                    "MotionIO Module Absent!", MessageBoxButtons.OK );
            	Environment.Exit( 0 );
            }

            try
            {
                // An active emergency stop also ends startup. The user is told to release it and
                // restart, so the program never starts with the stop engaged.
                if (motionIO.EStopEnabled)
                {
                    motionIO.Dispose();
                    motionIO = null;
                    MessageBox.Show("The emergency stop is enabled.  Disable it and restart the program.",
                        "Emergency Stop Detected!", MessageBoxButtons.OK);
                    Environment.Exit(0);
                }
            }
            catch (Exception)
            {
                motionIO.Dispose();
                motionIO = null;
                MessageBox.Show("The motionIO module has failed to respond.  The program must shut down.",
                    "MotionIO Module Absent!", MessageBoxButtons.OK);
                Environment.Exit(0);
            }

            // Make sure the head heaters are enabled
            IrisMotionIOStatusBlockBL rt = motionIO.LeftHeaterPowerEnable(true);
            if( rt == null )
            {
                MessageBox.Show( "Error enabling heaters on the motionIO board.",
                    "MotionIO Module Absent!", MessageBoxButtons.OK );
                Environment.Exit( 0 );
            }

            // This is a Windows Forms timer, so InitIris runs on the UI thread and can touch
            // controls directly. It repeats every 1000 ms until stopped, and it is started only at
            // the end of this handler.
            initTimer = new System.Windows.Forms.Timer();
            initTimer.Tick += InitIris;
            initTimer.Interval = 1000;

            // RestJetInterval is cast to int milliseconds, which truncates any fraction. For
            // example, 2.5 minutes becomes 150000. The timer is not started here.
            restJetTimer = new System.Windows.Forms.Timer();
            restJetTimer.Tick += RestJetTimer_Tick;
            restJetTimer.Interval = (int)configObject.CarriageSettings.RestJetInterval.TotalMilliseconds;

            // With AutoReset true, this fires every 1,200,000 ms (20 minutes) once started.
            // Elapsed runs on a thread-pool thread, not the UI thread.
            recirculateTimer = new System.Timers.Timer();
            recirculateTimer.Elapsed += RecirculateTimer_Tick;
            recirculateTimer.Interval = recirculateFrequency.TotalMilliseconds;
            recirculateTimer.AutoReset = true;

            // The cooldown timeout is the idle timeout plus the active cooling time. For example,
            // 45 + 5 minutes gives 50 minutes, or 3,000,000 ms. So if both timers start together,
            // the cooldown timer fires after the idle one.
            headIdleTimeoutFrequency = configObject.CarriageSettings.HeadCoolingTimeout;
            headCooldownTimeoutFrequency = configObject.CarriageSettings.HeadCoolingTimeout + 
                configObject.CarriageSettings.HeadCoolingActiveTimeout;
            
            tankIdleTimeoutFrequency = configObject.CarriageSettings.TankCoolingTimeout;

            postPrintTimeoutFrequency = configObject.GuiSettings.PostPrintTimeout;

            // This is a one-shot timer, because AutoReset is false. Elapsed fires once per Start
            // on a thread-pool thread, so a handler that updates controls must marshal to the UI
            // thread.
            headIdleTimeoutTimer = new System.Timers.Timer();
            headIdleTimeoutTimer.Elapsed += headIdleTimeoutTimer_Tick;
            headIdleTimeoutTimer.Interval = headIdleTimeoutFrequency.TotalMilliseconds;
            headIdleTimeoutTimer.AutoReset = false;

            headCooldownTimeoutTimer = new System.Timers.Timer();
            headCooldownTimeoutTimer.Elapsed += headCooldownTimeoutTimer_Tick;
            headCooldownTimeoutTimer.Interval = headCooldownTimeoutFrequency.TotalMilliseconds;
            headCooldownTimeoutTimer.AutoReset = false;

            postPrintTimeoutTimer = new System.Timers.Timer();
            postPrintTimeoutTimer.Elapsed += postPrintTimeout_Tick;
            postPrintTimeoutTimer.Interval = postPrintTimeoutFrequency.TotalMilliseconds;
            postPrintTimeoutTimer.AutoReset = false;

            tankIdleTimeoutTimer = new System.Timers.Timer();
            tankIdleTimeoutTimer.Elapsed += tankIdleTimeoutTimer_Tick;
            tankIdleTimeoutTimer.Interval = tankIdleTimeoutFrequency.TotalMilliseconds;
            tankIdleTimeoutTimer.AutoReset = false;

            // The emergency stop watchdog is a 3-second one-shot timer. It needs a fresh Start for
            // each further check.
            eStopWatchDogTimer = new System.Timers.Timer();
            eStopWatchDogTimer.Elapsed += eStopWatchDogTimer_Tick;
            eStopWatchDogTimer.Interval = System.TimeSpan.FromSeconds( 3 ).TotalMilliseconds;
            eStopWatchDogTimer.AutoReset = false;

            // Two lamp-cooling timers exist. The Forms one repeats every 2 s on the UI thread, and
            // the System.Timers one fires once after 3 s on a pool thread.
            lampCoolingOnExitFormsTimer = new System.Windows.Forms.Timer();
            lampCoolingOnExitFormsTimer.Tick += lampCoolingOnExitFormsTimer_Tick;
            lampCoolingOnExitFormsTimer.Interval = (int)System.TimeSpan.FromSeconds( 2 ).TotalMilliseconds;

            lampCoolingOnExitTimer = new System.Timers.Timer();
            lampCoolingOnExitTimer.Elapsed += lampCoolingOnExitTimer_Tick;
            lampCoolingOnExitTimer.Interval = System.TimeSpan.FromSeconds( 3 ).TotalMilliseconds;
            lampCoolingOnExitTimer.AutoReset = false;

            // This is a 5-second one-shot, so it logs head temperature only once per Start.
            headTempLoggingTimer = new System.Timers.Timer();
            headTempLoggingTimer.Elapsed += headTempLoggingTimer_Tick;
            headTempLoggingTimer.Interval = System.TimeSpan.FromSeconds( 5 ).TotalMilliseconds;
            headTempLoggingTimer.AutoReset = false;

            // Trap if the profile didn't update
            CheckGantryProfileData( GantryProfilingDialog.MicronMoveDistance );

            // The first tick comes about one second after the handler returns and the message loop
            // resumes.
            initTimer.Start();
			
        }
        #endregion
    }
}
