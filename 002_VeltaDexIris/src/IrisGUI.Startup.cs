/*
 * Brings the printer controller up at launch and shuts it down when a file load or save fails or
 * the hardware stops responding. InitIris runs the startup chain in a fixed order: event log,
 * carriage, motion, tending, print control, bulb timer and GUI, then the homing prompts and the
 * periodic timers. It logs before and after each stage. If the motion controller throws a
 * communication or motion exception during startup, the process ends through Environment.Exit. The
 * failure handlers follow one pattern: stop the tending update thread, stop any print, log and
 * show the error, then run Shutdown on the UI thread.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.IO;
using VeltaDex.Motion;
using VeltaDex.Global;
using VeltaDex.Tending;
using VeltaDex.GUIControls;
using VeltaDex.Print;

namespace VeltaDex.Iris
{
    public partial class IrisGUI : Form
    {

        #region Private Methods

        /// <summary>
        /// Startup handler raised by initTimer. Each stage relies on earlier ones: logging needs
        /// InitLog, the bulbs need the carriage controller set up by InitCarriage, and the homing
        /// prompts need homeWaitDialog, which InitMainGUI creates. In the first motion block and in
        /// the homing block, either motion exception type logs the error, shows a box, disposes
        /// motionIO and exits with code 0, so no later stage runs.
        /// </summary>
        void InitIris(object state, EventArgs e)
        {
            System.Version v = Assembly.GetExecutingAssembly().GetName().Version;
            string version = v.ToString();
            string compileDate = "Thu 06/06/2013 16:03:45.95";
            // The timer is stopped first so a later tick cannot start this sequence again while it
            // is still running or after it has finished.
            initTimer.Stop();

            // InitLog runs ahead of the first LogEvent call, so the event source and appLog are
            // set up before anything is logged.
            InitLog();
            LogEventArgs log = new LogEventArgs("VELVOVO", "INFO:  T1000 Control Program version is " + version + " (" + compileDate.ToString() + ").", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            log = new LogEventArgs("VELVOVO", "INFO:  Starting carriage subsystem.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            InitCarriage();

            log = new LogEventArgs("VELVOVO", "INFO:  Carriage subsystem started.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            log = new LogEventArgs("VELVOVO", "INFO:  Starting motion subsystem.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            // The firmware version is read from motionIO before InitMotion, so motionIO must
            // already exist when this handler runs; the value is only logged.
            string firmwareVersion = motionIO.FirmwareVersion;
            log = new LogEventArgs("VELVOVO", string.Format("INFO:  MotionIO board firmware version is {0}.", firmwareVersion), EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);
            // The two catch blocks differ only in the message box caption: a DMCCommException is
            // reported as an absent controller and a DMCMotionException as a controller error.
            try
            {
                InitMotion();
            }
            catch (DMCCommException exc)
            {
                log = new LogEventArgs("VELVOVO", string.Format("ERROR:  {0}  The program must shut down.", exc.Message), EventLogEntryType.Error, 0, 0, true);
                LogEvent(log);
                MessageBox.Show(string.Format("{0}  The program must shut down.", exc.Message), "Motion Controller Absent!", MessageBoxButtons.OK);
                // motionIO is disposed and set to null before exiting; Environment.Exit does not
                // return, so the code after this try runs only when InitMotion succeeded.
                motionIO.Dispose();
                motionIO = null;
                Environment.Exit(0);
            }
            catch (DMCMotionException exc)
            {
                log = new LogEventArgs("VELVOVO", string.Format("ERROR:  {0}  The program must shut down.", exc.Message), EventLogEntryType.Error, 0, 0, true);
                LogEvent(log);
                MessageBox.Show(string.Format("{0}  The program must shut down.", exc.Message), "Motion Controller Error!", MessageBoxButtons.OK);
                motionIO.Dispose();
                motionIO = null;
                Environment.Exit(0);
            }

            log = new LogEventArgs("VELVOVO", "INFO:  Motion subsystem started.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            // Blocks the handler's thread for 2000 ms, so the tending stage starts two seconds
            // after motion reports it has started, and that thread does nothing else during the
            // wait.
            Thread.Sleep(2000);

            log = new LogEventArgs("VELVOVO", "INFO:  Starting tending subsystem.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            // InitTendingManager must come before InitTendingGUI and before the firmware reads
            // below, which go through tendingManager's HeaterControl and InkControl.
            InitTendingManager();
            InitTendingGUI();

            string heaterVersion = tendingManager.HeaterControl.FirmwareVersion;
            log = new LogEventArgs("VELVOVO", string.Format("INFO:  Heater board firmware version is {0}.", heaterVersion), EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);
            // The version logged for the vacuum board is taken from InkControl.
            string vacVersion = tendingManager.InkControl.FirmwareVersion;
            log = new LogEventArgs("VELVOVO", string.Format("INFO:  Vacuum board firmware version is {0}.", vacVersion), EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            log = new LogEventArgs("VELVOVO", "INFO:  Tending subsystem started.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            log = new LogEventArgs("VELVOVO", "INFO:  Starting print control subsystem.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            InitPrintControl();

            log = new LogEventArgs("VELVOVO", "INFO:  Print control subsystem started.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            log = new LogEventArgs("VELVOVO", "INFO:  Initializing GUI.", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            // InitBulbStateMachine starts bulbStateTimer here, but StateMachine ignores every tick
            // until initializing is cleared below.
            InitBulbStateMachine();
            InitMainGUI();

            log = new LogEventArgs("VELVOVO", "INFO:  Printer initialization complete.\r\n", EventLogEntryType.Information, 0, 0, true);
            LogEvent(log);

            // Clearing this flag lets StateMachine start writing lamp state to the text boxes, and
            // this happens before the homing prompts rather than after them.
            initializing = false;

            // The tending update thread starts only after the GUI is built; each failure handler
            // in this file stops it again.
            tendingManager.StartUpdateThread();

            // Homing has its own try block, so a motion exception here is handled the same way as
            // one from InitMotion.
            try
            {
                SyncCarriageAndMotionEncoders();
                // The carriage home flag is cleared regardless of the answer, so choosing No
                // leaves the carriage marked as not homed. The gantry prompt appears only when
                // GantryHasHomed is false.
                motionControl.SetCarriageHomeFlag(false);
                if (MessageBox.Show("The carriage must be homed before carriage movement can be made.\r\nMake sure the table is clear of all loose items.\r\n\r\nHome now?", "Home Carriage?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    motionControl.CarriageHome();
                    // Wait receives false for the carriage here and true for the gantry below.
                    homeWaitDialog.Wait(false);
                }
                if (!motionControl.GantryHasHomed)
                {
                    if (MessageBox.Show("The gantry must be homed before gantry movement can be made.\r\nMake sure the table is clear of all loose items.\r\n\r\nHome now?", "Home Gantry?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        motionControl.GantryHome();
                        homeWaitDialog.Wait(true);
                    }
                }
            }
            catch (DMCCommException exc)
            {
                log = new LogEventArgs("VELVOVO", string.Format("ERROR:  {0}  The program must shut down.", exc.Message), EventLogEntryType.Error, 0, 0, true);
                LogEvent(log);
                MessageBox.Show(string.Format("{0}  The program must shut down.", exc.Message), "Motion Controller Absent!", MessageBoxButtons.OK);
                motionIO.Dispose();
                motionIO = null;
                Environment.Exit(0);
            }
            catch (DMCMotionException exc)
            {
                log = new LogEventArgs("VELVOVO", string.Format("ERROR:  {0}  The program must shut down.", exc.Message), EventLogEntryType.Error, 0, 0, true);
                LogEvent(log);
                MessageBox.Show(string.Format("{0}  The program must shut down.", exc.Message), "Motion Controller Error!", MessageBoxButtons.OK);
                motionIO.Dispose();
                motionIO = null;
                Environment.Exit(0);
            }

            // Recirculation is enabled for recirculateDuration only on white machines; on other
            // machines InitMainGUI disables the recirculation and white-emptying controls.
            if (whiteMachine)
            {
                tendingManager.RecirculateEnable(recirculateDuration);
            }

            // The periodic timers start last, after homing has been offered, so none of them can
            // fire during the earlier startup stages.
            restJetTimer.Start();
            recirculateTimer.Start();
            headIdleTimeoutTimer.Start();
            headCooldownTimeoutTimer.Start();
            tankIdleTimeoutTimer.Start();
            postPrintTimeoutTimer.Start();
            eStopWatchDogTimer.Start();
            // The head temperature logging timer starts only when this BooleanSwitch is enabled; a
            // BooleanSwitch takes its setting from the application configuration file and is off
            // when the switch is not configured there.
            if (headTemperatureDumpBooleanSwitch.Enabled == true)
            {
            	headTempLoggingTimer.Start();
            }
        }
        #region bulb state machine code
        /// <summary>
        /// Creates both bulb objects on the carriage controller, with true for the left bulb and
        /// false for the right. Both receive the same six timeouts from GuiSettings, so a change to
        /// one setting affects both lamps equally.
        /// </summary>
        private void InitBulbStateMachine()
        {
            TimeSpan bulbOnTimeout = configObject.GuiSettings.BulbOnTimeout;
            TimeSpan bulbIgnitionInterval = configObject.GuiSettings.BulbIgnitionInterval;
            TimeSpan bulbWarmingInterval = configObject.GuiSettings.BulbWarmingInterval;
            TimeSpan bulbFanCoolingInterval = configObject.GuiSettings.BulbFanCoolingInterval;
            TimeSpan bulbNoIgnitionCoolingInterval = configObject.GuiSettings.BulbNoIgnitionCoolingInterval;
            TimeSpan bulbNoIgnitionFanOnInterval = configObject.GuiSettings.BulbNoIgnitionFanOnInterval;
            leftBulb = new GuiBulb(carriage.CarriageController, true);
            rightBulb = new GuiBulb(carriage.CarriageController, false);
            leftBulb.BulbOnStateTimeout = bulbOnTimeout;
            leftBulb.BulbIgnitionStateTimeout = bulbIgnitionInterval;
            leftBulb.BulbWarmingStateTimeout = bulbWarmingInterval;
            leftBulb.BulbFanCoolingStateTimeout = bulbFanCoolingInterval;
            leftBulb.BulbNoIgnitionStateTimeout = bulbNoIgnitionCoolingInterval;
            leftBulb.BulbNoIgnitionFanOnStateTimeout = bulbNoIgnitionFanOnInterval;
            rightBulb.BulbOnStateTimeout = bulbOnTimeout;
            rightBulb.BulbIgnitionStateTimeout = bulbIgnitionInterval;
            rightBulb.BulbWarmingStateTimeout = bulbWarmingInterval;
            rightBulb.BulbFanCoolingStateTimeout = bulbFanCoolingInterval;
            rightBulb.BulbNoIgnitionStateTimeout = bulbNoIgnitionCoolingInterval;
            rightBulb.BulbNoIgnitionFanOnStateTimeout = bulbNoIgnitionFanOnInterval;
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, so StateMachine runs
            // off the UI thread and updates the text boxes through GUITools.
            bulbStateTimer = new System.Timers.Timer();
            bulbStateTimer.Elapsed += new System.Timers.ElapsedEventHandler(StateMachine);
            // The cast truncates to whole milliseconds, so a 250.9 ms setting becomes 250.
            // AutoReset makes the timer fire repeatedly instead of once.
            bulbStateTimer.Interval = (int)bulbStateTimerInterval.TotalMilliseconds;
            bulbStateTimer.AutoReset = true;
            bulbStateTimer.Start();
            // The bulbs' own ticks start after the display timer, in left-then-right order.
            leftBulb.StartTick();
            rightBulb.StartTick();
        }
        #endregion
        #region User Control Initializers
        /// <summary>
        /// Each setup helper puts its boxes into English units with their limits. When
        /// metricMachine is set, the listed boxes are switched to metric afterward. That order
        /// matters, because SetupMetricEnglishBoxes forces English units on every box it handles.
        /// </summary>
        private void InitMainGUI()
        {
            // Position group
            SetupPositionBoxes();

            // Gap group
            SetupGapBoxes();

            // Motion group
            SetupMotionBoxes();

            // Tending group
            SetupVacuumBoxes();

            if (metricMachine)
            {
                SetMetricLabels();

                horizontalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                verticalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                leftMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                topMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;

                vac0Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                vac1Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                // The two vacuum reading boxes get their units here but receive no limits from the
                // setup helpers.
                vac0Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                vac1Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;

                sendGantryAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
                sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Metric;
            }

            // slow print modal dialog
            modalPrintDialog = new IrisModalPrintDialog();
            // The modal print dialog's stop button is wired to the form's StopPrint.
            modalPrintDialog.StopButtonClickEvent += StopPrint;

            // profiler dialog
            gantryProfileDialog = new GantryProfilingDialog(motionControl, configObject);
            // The profiling dialog's cancel, done and communication-error events are routed to
            // handlers on this form.
            gantryProfileDialog.ProfilingCanceled += new EventHandler(gantryProfileDialog_ProfilingCanceled);
            gantryProfileDialog.ProfilingDone += new EventHandler(gantryProfileDialog_ProfilingDone);
            gantryProfileDialog.MotionControllerCommError += new EventHandler(gantryProfileDialog_MotionControllerCommError);

            SplitBulbModes();

            // homeWaitDialog must exist before InitIris reaches the homing prompts, so InitMainGUI
            // has to run ahead of them.
            homeWaitDialog = new MotionHomeWaitDialog(motionControl);
            voltageCalibrationDialog = new VoltageCalibrationDialog(carriage.CarriageController.VoltageController);
            // On machines that are not white machines, the recirculation checkbox and both
            // white-emptying buttons are disabled through GUITools.
            if (!whiteMachine)
            {
                GUITools.ControlSetEnabled(this, enableRecirculation_CheckBox, false);
                GUITools.ControlSetEnabled(this, startEmptyingWhite_Button, false);
                GUITools.ControlSetEnabled(this, cancelEmptyingWhite_Button, false);
            }

            // The head temperature setting boxes start at the configured target degrees for supply
            // 0 and supply 1.
            headTemp0Setting_NumericTextBox.Value = configObject.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees;
            headTemp1Setting_NumericTextBox.Value = configObject.InkModuleSettings.Settings.SupplySettings.Supply1.Settings.TargetDegrees;
        }

        /// <summary>
        /// Shared setup for a pair of converting boxes: both are set to English units and each gets
        /// its own maximum and minimum. Callers that want metric switch the units afterward, as
        /// InitMainGUI does.
        /// </summary>
        private void SetupMetricEnglishBoxes(MetricEnglishConversionTextBox first, MetricEnglishConversionTextBox second, double fMax, double fMin, double sMax, double sMin)
        {
            first.Units = MetricEnglishConversionTextBox.ConversionUnits.English;
            second.Units = MetricEnglishConversionTextBox.ConversionUnits.English;
            first.Maximum = fMax;
            first.Minimum = fMin;
            second.Maximum = sMax;
            second.Minimum = sMin;
        }

        /// <summary>
        /// The left and top edges range from zero up to the configured maximum print X and Y. The
        /// saved positions are assigned after the limits are set, so they fall within the new
        /// range.
        /// </summary>
        private void SetupPositionBoxes()
        {
            double leftMaximum = configObject.MotionSettings.MaxPrintX;
            double leftMinimum = 0.0;
            double topMaximum = configObject.MotionSettings.MaxPrintY;
            double topMinimum = 0.0;
            SetupMetricEnglishBoxes(leftMediaEdge_MetricEnglishConversionTextBox, topMediaEdge_MetricEnglishConversionTextBox, leftMaximum, leftMinimum, topMaximum, topMinimum);
            leftMediaEdge_MetricEnglishConversionTextBox.Value = configObject.GuiSettings.SavedLeftPosition;
            topMediaEdge_MetricEnglishConversionTextBox.Value = configObject.GuiSettings.SavedTopPosition;
        }

        /// <summary>
        /// Both copy gaps accept values from 0 to 100.
        /// </summary>
        private void SetupGapBoxes()
        {
            double horizontalMaximum = 100.0;
            double horizontalMinimum = 0.0;
            double verticalMaximum = 100.0;
            double verticalMinimum = 0.0;
            SetupMetricEnglishBoxes(horizontalCopyGap_MetricEnglishConversionTextBox, verticalCopyGap_MetricEnglishConversionTextBox, horizontalMaximum, horizontalMinimum, verticalMaximum, verticalMinimum);
        }

        /// <summary>
        /// The gantry move box accepts 5.5 to 60.0, and the carriage move box accepts 4.0 (4.5
        /// minus 0.5) to 130.0. Each box starts at its own minimum.
        /// </summary>
        private void SetupMotionBoxes()
        {
            double gantryMaximum = 60.0;
            double gantryMinimum = 5.5;
            double carriageMaximum = 130.0;
            double carriageMinimum = 4.5 - 0.5;
            SetupMetricEnglishBoxes(sendGantryAbsolute_MetricEnglishConversionTextBox, sendCarriageAbsolute_MetricEnglishConversionTextBox, gantryMaximum, gantryMinimum, carriageMaximum, carriageMinimum);
            sendGantryAbsolute_MetricEnglishConversionTextBox.Value = gantryMinimum;
            sendCarriageAbsolute_MetricEnglishConversionTextBox.Value = carriageMinimum;
        }

        /// <summary>
        /// Both vacuum setting boxes share the range 0 to 20. vac0 starts at VacuumTargetInches and
        /// vac1 at WhiteVacuumTargetInches.
        /// </summary>
        private void SetupVacuumBoxes()
        {
            double maximum = 20.0;
            double minimum = 0.0;
            SetupMetricEnglishBoxes(vac0Setting_MetricEnglishConversionTextBox, vac1Setting_MetricEnglishConversionTextBox, maximum, minimum, maximum, minimum);
            vac0Setting_MetricEnglishConversionTextBox.Value = configObject.CarriageSettings.VacuumTargetInches;
            vac1Setting_MetricEnglishConversionTextBox.Value = configObject.CarriageSettings.WhiteVacuumTargetInches;
        }
        #endregion
        #region Event Handlers for non-UI threads
        /// <summary>
        /// Waveform load failure. The handlers in this region follow one order: stop the tending
        /// update thread, stop any print, log and show the error, cool down the fans, then shut
        /// down. The messages name only the file, via Path.GetFileName.
        /// </summary>
        private void IrisGUI_WaveformMapsLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            // printControl is checked for null before a print in progress is stopped.
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.WaveformFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.WaveformFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            // Shutdown must run on the UI thread. From another thread, BeginInvoke queues the call
            // and this handler returns without waiting for it; on the UI thread, Shutdown is
            // called directly.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Print alignments failure; this file is reported as failing to load or save, unlike the
        /// load-only messages in the neighbouring handlers.
        /// </summary>
        private void IrisGUI_PrintAlignmentsLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded/saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.PrintAlignmentsFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded/saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.PrintAlignmentsFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Sequence mappings load failure, named from SequenceFile.
        /// </summary>
        private void IrisGUI_SequenceMappingsLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.SequenceFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.SequenceFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Print remappings load failure, named from PrintRemappingsFile.
        /// </summary>
        private void IrisGUI_PrintRemappingsLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.PrintRemappingsFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.PrintRemappingsFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Quality definitions load failure, named from QualitySetsFile.
        /// </summary>
        private void IrisGUI_QualityDefsLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.QualitySetsFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.QualitySetsFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Voltage calibration load failure, named from VoltageCalibrationFile.
        /// </summary>
        private void IrisGUI_VoltageCalibrationLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.VoltageCalibrationFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.VoltageCalibrationFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Profile load failure, named from ProfilePath.
        /// </summary>
        private void IrisGUI_ProfileLoadFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be loaded.  The program must shut down.",Path.GetFileName(IrisGlobalConfigObject.ProfilePath)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.ProfilePath)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Constants save failure, reported as a failure to save rather than to load.
        /// </summary>
        private void IrisGUI_ConstantsSaveFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.ConstantsFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.ConstantsFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Heater file save failure, also reported as a failure to save.
        /// </summary>
        private void IrisGUI_HeaterSaveFailureEvent(object sender, EventArgs e)
        {
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  {0} could not be saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.HeaterFile)), EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show(string.Format("{0} could not be saved.  The program must shut down.", Path.GetFileName(IrisGlobalConfigObject.HeaterFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Sets motionIOError before anything else. Unlike the other failure handlers in this
        /// region, this one does not call CoolDownFansOnExit before shutting down.
        /// </summary>
        private void IrisGUI_MotionIOModuleAbsentEvent(object sender, EventArgs e)
        {
            motionIOError = true;
            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }
            LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The motionIO module has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show("The motionIO module has failed to respond.  The program must shut down.", "MotionIO Module Absent!", MessageBoxButtons.OK);

            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Stops restJetTimer first so that it does not fire again while the program is shutting
        /// down, then follows the common shutdown sequence.
        /// </summary>
        private void IrisGUI_MotionControllerAbsentEvent(object sender, EventArgs e)
        {
            // stop timer
            restJetTimer.Stop();

            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }

            LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The motion controller has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show("The motion controller has failed to respond.  The program must shut down.", "Motion Controller Absent!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }

        /// <summary>
        /// Carriage encoder sync failure; handled like the absent motion controller, with
        /// restJetTimer stopped first.
        /// </summary>
        private void IrisGUI_CarriageEncodersOutOfSyncEvent(object sender, EventArgs e)
        {
            // stop timer
            restJetTimer.Stop();

            // Stop printing if we're printing
            tendingManager.StopUpdateThread();
            if (printControl != null)
            {
                printControl.StopPrint();
            }

            LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The motion controller detected the carriage encoders are out of sync.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show("The motion controller detected the carriage encoders are out of sync.  The program must shut down.", " Carriage Encoders Out Of Sync!", MessageBoxButtons.OK);
            this.CoolDownFansOnExit();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            }
            else
            {
                Shutdown(null);
            }
        }
        #endregion
        #region UI convenience methods
        /// <summary>
        /// Helper method for metric-english conversions
        /// </summary>
        private void SetMetricLabels()
        {
            // Sets every unit label to millimetres, and the vacuum labels to millimetres of water.
            MethodInvoker code = new MethodInvoker(
                delegate()
                {
                    // Position group
                    hCopyGap_Label.Text = "mm";
                    vCopyGap_Label.Text = "mm";
                    topEdge_Label.Text = "mm";
                    leftEdge_Label.Text = "mm";

                    // Motion group
                    gantryMove_Label.Text = "mm";
                    carriageMove_Label.Text = "mm";

                    // Tending group
                    vac0_Label.Text = "mm of H2O";
                    vac1_Label.Text = "mm of H2O";
                }
            );
            // Invoke runs the delegate on the UI thread and waits for it, so the labels are
            // already changed when this method returns.
            if (this.InvokeRequired)
            {
                this.Invoke(code);
            }
            else
            {
                code();
            }
        }

        /// <summary>
        /// Helper method for metric-english conversions
        /// </summary>
        private void SetEnglishLabels()
        {
            // Counterpart of SetMetricLabels that sets the same labels to inches.
            MethodInvoker code = new MethodInvoker(
                delegate()
                {
                    // Position group
                    hCopyGap_Label.Text = "inches";
                    vCopyGap_Label.Text = "inches";
                    topEdge_Label.Text = "inches";
                    leftEdge_Label.Text = "inches";

                    // Motion group
                    gantryMove_Label.Text = "inches";
                    carriageMove_Label.Text = "inches";

                    // Tending group
                    vac0_Label.Text = "inches of H2O";
                    vac1_Label.Text = "inches of H2O";
                }
            );
            // Same marshalling as SetMetricLabels: Invoke waits when called from another thread,
            // otherwise the delegate runs directly.
            if (this.InvokeRequired)
            {
                this.Invoke(code);
            }
            else
            {
                code();
            }
        }
        #endregion
        #region Initialization
        /// <summary>
        /// Registers the configured event source under the configured log name if it is missing,
        /// then binds appLog to that source.
        /// </summary>
        void InitLog()
        {
            // Create event source if it does not exist
            if (!EventLog.SourceExists(configObject.GuiSettings.EventLogSource))
            {
                // The source is created only when it does not already exist, so later launches
                // reuse the existing registration.
                EventLog.CreateEventSource(configObject.GuiSettings.EventLogSource, configObject.GuiSettings.EventLogName);
            }

            appLog = new EventLog();
            appLog.Source = configObject.GuiSettings.EventLogSource;
            // 524288 KB is 512 MB. When the log is full, older entries are overwritten as needed
            // instead of new writes failing.
            appLog.MaximumKilobytes = 524288;
            appLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
        }
        #endregion

        #endregion
        #region Private Utility Methods
        #region Lamp State Machine
        /// <summary>
        /// Runs on each bulbStateTimer tick and copies both bulbs' state strings into the main lamp
        /// boxes and the tending-page lamp boxes.
        /// </summary>
        private void StateMachine(object sender, EventArgs e)
        {
            // Ticks during startup or exit are ignored, so the text boxes are not written before
            // the GUI is ready or after shutdown has begun.
            if ((initializing == false) && (exiting == false))
            {
                GUITools.ControlSetText(this, leftLampStatus_TextBox, leftBulb.GetStateString());
                GUITools.ControlSetText(this, rightLampStatus_TextBox, rightBulb.GetStateString());

                GUITools.ControlSetText(this, leftLampStatusTending_TextBox, leftBulb.GetStateString());
                GUITools.ControlSetText(this, rightLampStatusTending_TextBox, rightBulb.GetStateString());
            }
        }

        /// <summary>
        /// Both bulbs change state under stateSyncLock, so another holder of the lock cannot run in
        /// between the left and right transitions.
        /// </summary>
        private void GoToBulbOn()
        {
            lock(stateSyncLock)
            {       
                leftBulb.GoToBulbOn();
                rightBulb.GoToBulbOn();
            }
        }

        /// <summary>
        /// Same locking as GoToBulbOn, switching both bulbs off together.
        /// </summary>
        private void GoToBulbOff()
        {
            lock (stateSyncLock)
            {
                leftBulb.GoToBulbOff();
                rightBulb.GoToBulbOff();
            }
        }
        #endregion
        #endregion
    }
}
