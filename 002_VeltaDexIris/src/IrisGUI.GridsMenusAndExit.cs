/*
 * Part of the main printer window: it fills the head and tank grids on demand from the tending
 * manager and writes edits back to the configuration and hardware. It also watches the emergency
 * stop, runs the menus and settings dialogs, and handles exit. The grid handlers share a lock per
 * grid and check the initializing and exiting flags. Shutdown sets exiting first, so later grid
 * callbacks and a repeated FormClosing do nothing. Exit runs in a fixed order: CoolDownFansOnExit
 * blocks on the lamp-cooling message box, then Shutdown runs asynchronously and powers hardware
 * down before calling Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Timers;
using System.Threading;

using VeltaDex.Global;

using DoubleBoardLib;


namespace VeltaDex.Iris
{
    public partial class IrisGUI : Form
    {
        /// <summary>
        /// Virtual-mode callback for the head grid. The grid does not hold the values; each paint
        /// of a cell asks here, so the value is always read live from the tending manager.
        /// </summary>
        private void headData_DataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            lock (headDataGridSyncLock)
            {
                // During startup or exit the mapping and manager may not be ready, so the cell is
                // left without a value.
                if (!this.initializing && !exiting)
                {
                    // The display row is not the module address; headModuleOrderInDataGrid maps
                    // row to address, e.g. row 0 may show the head at address 3.
                    int moduleAddress = headModuleOrderInDataGrid[e.RowIndex];

                    ZenlaVoHeadStats head = tendingManager.GetHeadStatsAtAddress(moduleAddress);

                    // An address with no stats leaves the cell blank rather than failing the
                    // paint.
                    if (head == null)
                        return;

                    switch (headData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "headNum_DataGridViewColumn":
                            e.Value = head.Address;
                            break;

                        case "headName_DataGridViewColumn":
                            e.Value = head.Name;
                            break;

                        // Every head row shows the same setpoint, taken from Supply0, not a
                        // per-head value.
                        case "headTempSetting_DataGridViewColumn":
                            e.Value = string.Format("{0:f1}", configObject.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees);
                            break;

                        case "headTempReading_DataGridViewColumn":

                            // The cell colour is set while the value is fetched, so a head that is
                            // not at temperature turns yellow on the next repaint.
                            if (head.IsAtTemp == false)
                                headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Yellow;
                            else
                                headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = SystemColors.ControlLight;

                            string heatString = String.Format("{0:f1}", head.HeadTemp);
                            // A NaN reading formats to text containing "NaN"; it is logged and
                            // still shown. Because this runs on each repaint, the error is logged
                            // every time the cell is drawn.
                            if (heatString.Contains("NaN"))
                            {
                                this.LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Got NaN on head {0}.", head.Name), EventLogEntryType.Error, 0, 0, true));
                            }
                            e.Value = heatString;
                            break;

                        case "fireVoltageReading_DataGridViewColumn":

                            double fireVoltageReading = head.GetFireVoltage();
                            // Shown with two decimals, e.g. a reading of 24.456 appears as
                            // "24.46".
                            e.Value = string.Format("{0:f2}", fireVoltageReading);
                            break;

                        case "fireVoltageAdjustment_DataGridViewColumn":

                            e.Value = string.Format("{0:f2}", head.FireVoltageAdjustment);
                            break;

                        case "targetVoltage_DataGridViewColumn":

                            e.Value = string.Format("{0:f2}", head.TargetVoltage);
                            break;
                    }

                }
            }
        }


        /// <summary>
        /// Checks an edited head cell. Only the fire voltage adjustment column is written back;
        /// other columns and non-numeric text are ignored, and the edit is never cancelled.
        /// </summary>
        private void headData_DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            lock (headDataGridSyncLock)
            {
                DataGridViewCell cell = headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];

                try
                {
                    if (this.IsCellValidNumeric(e.FormattedValue.ToString()))
                    {
                        double dblValue = Convert.ToDouble(e.FormattedValue);
                        // The row index maps to a module address through headModuleOrderInDataGrid,
                        // as in the display, so the edit reaches the head shown in that row.
                        int moduleAddress = headModuleOrderInDataGrid[e.RowIndex];
                        string headName = tendingManager.GetHeadStatsAtAddress(moduleAddress).Name;

                        switch (headData_DataGridView.Columns[e.ColumnIndex].Name)
                        {
                            case "fireVoltageAdjustment_DataGridViewColumn":

                                // HeadProperties is indexed by module address, not by row, so the
                                // edit lands on the definition for the head shown in the row.
                                configObject.HeadDefinitions.HeadProperties[moduleAddress].FireVoltageAdjustment = dblValue;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup or the write is logged and the cell keeps the
                    // typed text.
                    LogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO", String.Format("ERROR:  Got exception during head data validation:\n{0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
                }
            }
        }


        /// <summary>
        /// Tracks the pending new tank row through tankRowEdit and tempTankEditRow, which
        /// NewRowNeeded also sets.
        /// </summary>
        private void tankData_DataGridView_CancelRowEdit(object sender, QuestionEventArgs e)
        {
            lock (tankDataGridSyncLock)
            {
                // True when the edited row is the one just past the existing tanks and just before
                // the grid's new-row placeholder. With 3 tanks: Rows.Count is 5 (rows 0-2 tanks,
                // row 3 pending, row 4 placeholder), and 3 == 5 - 2 and 3 == 3.
                if (tankRowEdit == tankData_DataGridView.Rows.Count - 2 && tankRowEdit == tendingManager.TankModules.Count)
                {
                    //adding a new unfinished but previously commited row, and the user hits escape
                    //need to allow them to go back to edit mode
                    tempTankEditRow = new DataGridViewRow();
                }
                else
                {
                    //not sure why the cancel is even firing after edit finishes, but this fix seems to work
                    tempTankEditRow = null;
                    // -1 means no tank row is being edited.
                    tankRowEdit = -1;
                }
            }
        }


        /// <summary>
        /// Virtual-mode callback for the tank grid, keyed by ink colour instead of address:
        /// tankModuleOrderInDataGrid maps each row to a colour string.
        /// </summary>
        private void tankData_DataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            lock (tankDataGridSyncLock)
            {
                if (!this.initializing && !exiting)
                {
                    string tankColor = tankModuleOrderInDataGrid[e.RowIndex];

                    IrisTank tank = tendingManager.GetTankStatsAtColor(tankColor);

                    // An unknown colour leaves the cell blank.
                    if (tank == null)
                        return;

                    switch (tankData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "tankColor_DataGridViewColumn":
                            e.Value = tank.Color;
                            break;

                        case "tankTempSetting_DataGridViewColumn":
                            // Every tank row shows the Heater0 setpoint. CellValidating below
                            // writes the same value to all three heaters, so they stay equal.
                            e.Value = string.Format("{0:f1}", configObject.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees);
                            break;

                        case "tankTemp_DataGridViewColumn":

                            if (tank.IsAtTemp == false)
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Yellow;
                            else
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = SystemColors.ControlLight;

                            e.Value = string.Format("{0:f1}", tank.TankTemp);
                            break;

                        case "inkLevel_DataGridViewColumn":

                            // Only the Low float status counts as low; any other status is shown
                            // as "Full" in green.
                            if (tank.InkLevelStatus == HeaterDoubleBoard.FloatStatus.Low)
                            {
                                e.Value = "Low";
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Red;
                            }
                            else
                            {
                                e.Value = "Full";
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Green;
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Called when the user enters the grid's new row.
        /// </summary>
        private void tankData_DataGridView_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
        {
            lock (tankDataGridSyncLock)
            {
                // Reacts only when the new row sits right after the existing tanks, e.g. row 3
                // with 3 tanks. It starts a fresh pending row and clears the edit index.
                if (tendingManager.TankModules.Count == e.Row.Index)
                {
                    //we need a way to stop editing to check if the new editRow is valid
                    tempTankEditRow = new DataGridViewRow();
                    tankRowEdit = -1;
                }
            }
        }


        private void tankData_DataGridView_RowDirtyStateNeeded(object sender, QuestionEventArgs e)
        {
            lock (tankDataGridSyncLock)
            {
                // The row is reported dirty exactly when the current cell has uncommitted changes.
                e.Response = tankData_DataGridView.IsCurrentCellDirty;
            }
        }


        private void tankData_DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            lock (tankDataGridSyncLock)
            {
                if (!initializing && !exiting)
                {
                    switch (tankData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "tankTempSetting_DataGridViewColumn":
                            // Acts only on a real in-place edit with numeric text; other
                            // validations of this column pass through unchanged.
                            if (tankData_DataGridView.IsCurrentCellInEditMode && IsCellValidNumeric(e.FormattedValue.ToString()))
                            {
                                double dblValue = Convert.ToDouble(e.FormattedValue);
                                try
                                {
                                    // The manager is updated before the configuration. If it
                                    // rejects the value as out of range, the edit is cancelled,
                                    // the user stays in the cell, and the stored setpoints are
                                    // left unchanged.
                                    tendingManager.UpdateTankTemp(dblValue);

                                    // All three heaters get the one value typed for the tank grid.
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees = dblValue;
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater1.TargetDegrees = dblValue;
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.TargetDegrees = dblValue;

                                    // Only after the new setpoint is stored are the temperatures
                                    // reactivated and the idle timers restarted, so both use the
                                    // new value.
                                    ReactivateTemps();
                                    RestartIdleTimers();
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    e.Cancel = true;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts text that converts to a double other than NaN, using the current culture. For
        /// example, "12.5" returns true, "abc" returns false through the caught conversion error,
        /// and "NaN" converts but returns false.
        /// </summary>
        private bool IsCellValidNumeric(string formattedValue)
        {
            try
            {
                double dblValue = Convert.ToDouble(formattedValue);
                if (!double.IsNaN(dblValue))
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports false, with the reason in the cell's tooltip, when ink has been low longer than
        /// 30 seconds. The tooltip is cleared first, so a tank that recovers loses its old message.
        /// </summary>
        private bool StatusOkay(IrisTank tank, DataGridViewCell statusCell)
        {
            bool statusOkay = true;
            statusCell.ToolTipText = "";

            // Strictly greater: exactly 30 seconds still counts as okay, and 45 seconds does not.
            if (tank.LowInkDuration > TimeSpan.FromSeconds(30))
            {
                statusOkay = false;
                statusCell.ToolTipText += "Ink has been low for more than 30 seconds.\n";
            }
            return statusOkay;
        }

        /// <summary>
        /// Polls the motion IO board for the emergency stop and vacuum state. If the board cannot
        /// be read, it fires MotionIOModuleAbsentEvent and stops this tick.
        /// </summary>
        private void eStopWatchDogTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Number of extra reads used to confirm an enabled emergency stop.
            int totalStates = 2;
            bool eStopEnabled;
            bool vacuumEnabled;

            if (!motionIOError)
            {
                try
                {
                    eStopEnabled = motionIO.EStopEnabled;
                }
                catch (Exception)
                {
                    //error communicating with motion io board, signal error
                    EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                    return;
                }

                // An enabled reading is confirmed before acting. Up to 2 more reads are taken 50
                // ms apart, and any disabled reading ends the check. Shutdown therefore needs 3
                // enabled reads over about 100 ms.
                if (eStopEnabled)
                {
                    for (int state = 0; state < totalStates; state++)
                    {
                        Thread.Sleep(50);

                        try
                        {
                            eStopEnabled = motionIO.EStopEnabled;
                        }
                        catch (Exception)
                        {
                            //error communicating with motion io board, signal error
                            EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                            return;
                        }

                        if (!eStopEnabled)
                            break;
                    }
                }

                if (eStopEnabled)
                {
                    LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The emergency stop is enabled.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));

                    // Shutdown shows message boxes and ends with Application.Exit, so when this
                    // tick is off the UI thread it is queued onto the form's thread.
                    if (this.InvokeRequired)
                        this.BeginInvoke(new MethodInvoker(delegate { Shutdown(null); }));
                    else
                        Shutdown(null);
                    return;
                }

                try
                {
                    vacuumEnabled = motionIO.VacuumIsEnabled;
                }
                catch
                {
                    //error communicating with motion io board, signal error
                    EventExtensions.Fire(MotionIOModuleAbsentEvent, this);
                    return;
                }

                // The post-print timeout starts when the vacuum is on, no print is starting, and
                // the timer is not already running.
                if (!postPrintTimeoutTimer.Enabled)
                {
                    if (vacuumEnabled == true)
                    {
                        if (printStarting == false)
                            postPrintTimeoutTimer.Start();
                    }
                }

                // The timer is restarted only when this point is reached; every error or
                // emergency-stop return above skips it. Shutdown disposes and nulls the timer, and
                // this null check covers that.
                if (eStopWatchDogTimer != null)
                    eStopWatchDogTimer.Start();
            }
        }     

        /// <summary>
        /// Forms-timer version of the cooling check. The tick is not repeated by itself here; it
        /// restarts the timer only while it must keep waiting.
        /// </summary>
        private void lampCoolingOnExitFormsTimer_Tick(object sender, EventArgs e)
        {
            //thread to timeout and close the cooling down window
            if ((!leftBulb.IsFanOn && !rightBulb.IsFanOn) || DateTime.Now - lampCoolingOnExitStartTime > configObject.GuiSettings.BulbNoIgnitionCoolingInterval)
            {
                int resHandle;
                // The window is found by the caption of the message box shown in
                // CoolDownFansOnExit. Sending it SC_CLOSE dismisses the box, so the blocked exit
                // path continues.
                resHandle = FindWindow(null, "Cooling Lamps...");
                if (resHandle > 0)
                    SendMessage(resHandle, 0x112, SC_CLOSE, 0);
            }
            else
            {
                lampCoolingOnExitFormsTimer.Start();
            }
        }
        /// <summary>
        /// Same check as the Forms-timer handler, used when CoolDownFansOnExit runs off the UI
        /// thread.
        /// </summary>
        private void lampCoolingOnExitTimer_Tick(object sender, EventArgs e)
        {
            //thread to timeout and close the cooling down window
            if ((!leftBulb.IsFanOn && !rightBulb.IsFanOn) || DateTime.Now - lampCoolingOnExitStartTime > configObject.GuiSettings.BulbNoIgnitionCoolingInterval)
            {
                int resHandle;
                resHandle = FindWindow(null, "Cooling Lamps...");
                if (resHandle > 0)
                    SendMessage(resHandle, 0x112, SC_CLOSE, 0);
            }
            else
            {
                lampCoolingOnExitTimer.Start();
            }
        }


        /// <summary>
        /// Blocks exit until the lamp fans are off, the cooling interval passes, or the user
        /// dismisses the box. It does nothing once exiting is set or when the carriage or either
        /// bulb is missing.
        /// </summary>
        public void CoolDownFansOnExit()
        {
            if (exiting == false)
            {
                if (carriage != null && leftBulb != null && rightBulb != null)
                {
                    if (leftBulb.IsFanOn || rightBulb.IsFanOn)
                    {
                        //start thread to timeout
                        lampCoolingOnExitStartTime = DateTime.Now;
                        // Lamps still lit are turned off first so the fans can cool them.
                        if (leftBulb.IsOff == false || rightBulb.IsOff == false)
                            GoToBulbOff();

                        // The timer is picked by thread: the Forms timer when already on the UI
                        // thread, the other timer when called from elsewhere.
                        if (this.InvokeRequired)
                            lampCoolingOnExitTimer.Start();
                        else
                            lampCoolingOnExitFormsTimer.Start();

                        // Switches to the print queue tab before the blocking message box appears.
                        this.Invoke(new MethodInvoker(delegate { gui_TabControl.SelectTab("printQueue_TabPage"); }));

                        // The box's caption must match the title the timer ticks search for, or
                        // the automatic close never finds it.
                        MessageBox.Show("Waiting for lamps to cool before exiting.  Force exit now?", "Cooling Lamps...");
                        //this is needed to stop the timer
                        if (this.InvokeRequired)
                            lampCoolingOnExitTimer.Stop();
                        else
                            lampCoolingOnExitFormsTimer.Stop();

                        // Stopping the bulb state timer keeps the lamps from being driven back
                        // toward heating during shutdown.
                        bulbStateTimer.Stop(); //need to to stop bulb timer ticks so we don't go back to heating while exiting

                    }
                }
            }
        }

        /// <summary>
        /// Runs the exit sequence when the form is closing. Closing is cancelled only when a print
        /// is running and the user answers No.
        /// </summary>
        private void PrinterGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit at the end of Shutdown raises FormClosing again.
            if (exiting)
                return;

            ShutdownDelegate shutdown = new ShutdownDelegate(Shutdown);
            if (printControl != null && printControl.Printing == true)
            {
                if (MessageBox.Show("This will cancel your print.  Are you sure you want to quit?", "Really Quit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    CoolDownFansOnExit();

                    // Shutdown runs asynchronously through the delegate, so this handler returns
                    // while hardware is powered down.
                    shutdown.BeginInvoke(null, null, null);
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                CoolDownFansOnExit();
                shutdown.BeginInvoke(null, null, null);
            }
        }


        /// <summary>
        /// Powers hardware down, releases timers and managers, reports any fatal exception, then
        /// exits the application. It can run on a pool thread or on the UI thread.
        /// </summary>
        public void Shutdown(Exception e)
        {
            // Both flags are set first: exiting makes grid callbacks, FormClosing and
            // CoolDownFansOnExit skip their work from here on.
            pauseRestJet = true;
            exiting = true;
            // The vacuum blower is switched off only when the motion IO board has not reported an
            // error.
            if (motionIOError == false)
                turnOffVacuumBlower();//sometimes software turns off while printing, so vacuum blower stays on.

            if (carriage != null && carriage.CarriageController != null && carriage.CarriageController.VoltageController != null)
                carriage.CarriageController.VoltageController.PowerOff();

            if (motionIO != null)
                motionIO.HeaterPowerEnable(false, false); 

            // The print is stopped before the timers are disposed.
            StopPrint(null, null);

            if (bulbStateTimer != null)
                bulbStateTimer.Dispose();
            if (eStopWatchDogTimer != null)
            {
                eStopWatchDogTimer.Dispose();
                // Nulled as well as disposed so the watchdog tick's restart check sees null.
                this.eStopWatchDogTimer = null;
            }
            if (headTempLoggingTimer != null)
                headTempLoggingTimer.Dispose();
            if (restJetTimer != null)
                restJetTimer.Dispose(); 
            if (lampCoolingOnExitFormsTimer != null)
                lampCoolingOnExitFormsTimer.Dispose();
            if (lampCoolingOnExitTimer != null)
                lampCoolingOnExitTimer.Dispose();
            if (headIdleTimeoutTimer != null)
                headIdleTimeoutTimer.Dispose();
            if (headCooldownTimeoutTimer != null)
                headCooldownTimeoutTimer.Dispose();
            if (tankIdleTimeoutTimer != null)
                tankIdleTimeoutTimer.Dispose();
            if (postPrintTimeoutTimer != null)
                postPrintTimeoutTimer.Dispose();

            if (tendingManager != null)
                tendingManager.Dispose();

            if (motionIO != null)
            {
                try
                {
                    // Shutters and fans are disabled only when the emergency stop is not enabled.
                    // Otherwise the emergency-stop message is shown once, guarded by eStopExit.
                    if (motionIO.EStopEnabled == false)
                    {
                        if (carriage != null && carriage.CarriageController != null)
                        {
                            carriage.CarriageController.SetShutterModes(ShutterMode.AllDisabled, ShutterMode.AllDisabled, 0, 100);
                            carriage.CarriageController.FanControl(false, false);
                             
                        }
                    }
                    else if(eStopExit == false)
                    {
                        MessageBox.Show("ERROR:  The emergency stop is enabled.  The program must shut down.", "Emergency Stop Detected!", MessageBoxButtons.OK);
                        eStopExit = true;
                    }
                }
                catch (Exception)
                {
                    //we are exiting don't bother turning things off
                }
            }

            // A non-null exception is logged with its stack trace and shown to the user before
            // exit. The exit waits until the user presses OK.
            if (e != null)
            {
                LogEventArgs err = new LogEventArgs("VELVOVO", string.Format("ERROR: {0} \r\nStack Trace:\r\n\r\n{1}", e.Message, e.StackTrace), EventLogEntryType.Error, 0, 0, false);
                this.LogEvent(err);
                MessageBox.Show("A fatal error occurred.  Wait for the carriage to finish moving, then hit OK.\r\n" + "The error encountered was:  " + e.Message, "Fatal Error!", MessageBoxButtons.OK);
            }

            // One-second pause after the hardware commands, before the application exits.
            System.Threading.Thread.Sleep(1000);

            // Mono closes and disposes the forms on the thread that calls Application.Exit, so the
            // exit runs on the UI thread.
            if (this.InvokeRequired)
                this.BeginInvoke(new MethodInvoker(delegate { Application.Exit(); }));
            else
                Application.Exit();
        }

        /// <summary>
        /// Opens the head alignment dialog after loading waveform maps and print alignments. A true
        /// return from either loader is treated as failure: its event fires and the dialog is not
        /// shown.
        /// </summary>
        private void alignHeadsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (configObject.InitWaveformMaps())
            {
                EventExtensions.Fire(WaveformMapsLoadFailureEvent, this);
                return;
            }

            if (configObject.InitPrintAlignments())
            {
                EventExtensions.Fire(PrintAlignmentsLoadFailureEvent, this);
                return;
            }

            headAlignForm = new IrisHeadAlignmentForm(configObject.WaveformMaps, configObject.PrintAlignments);
            // The closing handler saves the alignments when the dialog closes with OK.
            headAlignForm.FormClosing += new FormClosingEventHandler(headAlignForm_FormClosing);
            headAlignForm.ShowDialog();
        }

        private void savePrintSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (printSetup_SaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // A cancelled dialog changes nothing.
                configObject.SavePrintConfig(printSetup_SaveFileDialog.FileName);
            }
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (printSetup_OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                configObject.LoadConfig(printSetup_OpenFileDialog.FileName);
            }
        }

        /// <summary>
        /// Menu version of the exit path in FormClosing. Answering No leaves the program running;
        /// there is no closing event to cancel.
        /// </summary>
        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ShutdownDelegate shutdown = new ShutdownDelegate(Shutdown);
            if (printControl != null && printControl.Printing == true)
            {
                if (MessageBox.Show("This will cancel your print.  Are you sure you want to quit?", "Really Quit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    CoolDownFansOnExit();

                    shutdown.BeginInvoke(null, null, null);
                }
            }
            else
            {
                CoolDownFansOnExit();
                shutdown.BeginInvoke(null, null, null);
            }
        }

        /// <summary>
        /// The dialog edits the bulb mode file in the executable folder; the combo boxes are then
        /// rebuilt from that file.
        /// </summary>
        private void setupBulbModesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BulbModeSetupDialog dlg = new BulbModeSetupDialog(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.BulbModeFile);
            dlg.ShowDialog();

            SplitBulbModes();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Dialogs.AboutDialog dlg = new Dialogs.AboutDialog();
            dlg.ShowDialog();
        }

        /// <summary>
        /// Settings are applied in miscDialog_FormClosed once the modal dialog closes.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MiscellaneousSetupDialog dlg = new MiscellaneousSetupDialog(configObject);
            dlg.FormClosed += new FormClosedEventHandler(miscDialog_FormClosed);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Reloads bulb modes from file and splits them by direction into the two lamp-mode combo
        /// boxes. It then reselects the saved mode name in each combo.
        /// </summary>
        private void SplitBulbModes()
        {
            List<BulbMode> bulbModes = BulbMode.LoadBulbModes(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.BulbModeFile);
            // Both lists are cleared first so repeated calls do not duplicate entries.
            this.uniLampMode_ComboBox.Items.Clear();
            this.biLampMode_ComboBox.Items.Clear();

            // Modes with any other direction value go into neither combo.
            List<BulbMode> unidirectional = bulbModes.FindAll(delegate(BulbMode b) { return b.Direction == ModeDirection.Unidirectional; });
            List<BulbMode> bidirectional = bulbModes.FindAll(delegate(BulbMode b) { return b.Direction == ModeDirection.Bidirectional; });

            bool uniSelected = false;
            bool biSelected = false;

            if (unidirectional != null)
            {
                foreach (BulbMode bulb in unidirectional)
                {
                    uniLampMode_ComboBox.Items.Add(bulb);
                    // Only records whether the saved name exists; the selection is made in a
                    // second pass below.
                    if (!uniSelected && bulb.Name == configObject.GuiSettings.UniBulbMode)
                        uniSelected = true;
                }
            }
            if (bidirectional != null)
            {

                foreach (BulbMode bulb in bidirectional)
                {
                    biLampMode_ComboBox.Items.Add(bulb);
                    if (!biSelected && bulb.Name == configObject.GuiSettings.BiBulbMode)
                        biSelected = true;
                }
            }

            string uniMode;
            string biMode;

            //by using a temp variable i avoid another if after the
            //following if statement
            if (uniSelected == true)
                uniMode = configObject.GuiSettings.UniBulbMode;
            else
            {
                // A saved name with no matching mode is logged and the combo is left with no
                // selection.
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Could not select the saved unidirectional bulb mode.  Please re-select it.", EventLogEntryType.Error, 0, 0, true));
                uniMode = null;
            }
            if (biSelected == true)
                biMode = configObject.GuiSettings.BiBulbMode;
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Could not select the saved bidirectional bulb mode.  Please re-select it.", EventLogEntryType.Error, 0, 0, true));
                biMode = null;
            }

            if (uniMode != null && uniMode.Length > 0)
            {
                // The first item with the saved name is selected; later duplicates are ignored.
                foreach (BulbMode bulb in uniLampMode_ComboBox.Items)
                {
                    if (bulb.Name == uniMode)
                    {
                        uniLampMode_ComboBox.SelectedItem = bulb;
                        break;
                    }
                }
            }
            if (biMode != null && biMode.Length > 0)
            {
                foreach (BulbMode bulb in biLampMode_ComboBox.Items)
                {
                    if (bulb.Name == biMode)
                    {
                        biLampMode_ComboBox.SelectedItem = bulb;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Stores and saves the edited alignments only when the dialog closed with OK. A true
        /// return from the save is treated as failure and fires the alignment failure event.
        /// </summary>
        private void headAlignForm_FormClosing(Object sender, FormClosingEventArgs e)
        {
            if (headAlignForm.CloseResult == DialogResult.OK)
            {
                configObject.PrintAlignments = headAlignForm.PrintAlignments;
                if (configObject.SavePrintAlignments())
                {
                    EventExtensions.Fire(PrintAlignmentsLoadFailureEvent, this);
                    return;
                }
            }
        }

        /// <summary>
        /// Saves the settings and applies them to the running window. The work is wrapped in one
        /// delegate so it always runs on the UI thread.
        /// </summary>
        private void miscDialog_FormClosed(Object sender, FormClosedEventArgs e)
        {
            MethodInvoker mi = new MethodInvoker(delegate()
                {
                    // A true return from Save is treated as failure and reported against the
                    // constants file; the new settings are applied anyway.
                    if (configObject.Save())
                        configObject.ConfigFileSaveFailure(IrisGlobalConfigObject.ConstantsFile);

                    metricMachine = configObject.GuiSettings.MetricMachine;
                    printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;
                    leftBulb.BulbOnStateTimeout = configObject.GuiSettings.BulbOnTimeout;
                    rightBulb.BulbOnStateTimeout = configObject.GuiSettings.BulbOnTimeout;

                    // Switches labels and every unit text box between millimetres and inches in
                    // sixteenths, based on the metric setting.
                    if (metricMachine == true)
                    {
                        SetMetricLabels();

                        leftMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        topMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        horizontalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        verticalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        sendGantryAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        vac0Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        vac1Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        vac0Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                        vac1Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.mmUnits;
                    }
                    else
                    {
                        SetEnglishLabels();

                        leftMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        topMediaEdge_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        horizontalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        verticalCopyGap_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        sendGantryAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        vac0Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        vac1Setting_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        vac0Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                        vac1Reading_MetricEnglishConversionTextBox.Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.InchesFrac16;
                    }
                });
            if (this.InvokeRequired)
                this.Invoke(mi);
            else
                mi();
        }

        private void simulateCarriageMovement_Button_Click(object sender, EventArgs e)
        {
        }


        private void stopCarriageSimulation_Button_Click(object sender, EventArgs e)
        {
            // Clears the flag that keeps the carriage simulation running.
            runCarriageSimulation = false;
        }

        /// <summary>
        /// Any change to copy counts or gaps recomputes the current layout immediately.
        /// </summary>
        private void verticalCopies_NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.RecalculateExistingLayout();
        }

        private void horizontalCopies_NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.RecalculateExistingLayout();
        }

        private void verticalCopyGap_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            this.RecalculateExistingLayout();
        }

        private void horizontalCopyGap_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            this.RecalculateExistingLayout();
        }

        private void gui_TabControl_Resize(object sender, EventArgs e)
        {
            gui_TabControl.Refresh();
        }

        /// <summary>
        /// Only sets a reset request on the tending manager; nothing else happens here.
        /// </summary>
        private void resetHeaterBoard_Button_Click(object sender, EventArgs e)
        {
            if (tendingManager != null)
            {
                tendingManager.ResetHeaterBoard = true;
            }
        }


        /// <summary>
        /// Sets exiting first so grid callbacks stop, then saves the configuration. It releases the
        /// managers and hardware objects before the designer components and the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            exiting = true;

            // A true return from Save is treated as failure and reported against the constants
            // file.
            if (configObject != null && configObject.Save())
                configObject.ConfigFileSaveFailure(IrisGlobalConfigObject.ConstantsFile);

            if (tendingManager != null)
                tendingManager.Dispose();
            if (printControl != null)
                printControl.Dispose();
            if (this.motionControl != null)
                this.motionControl.Dispose();
            if (this.motionIO != null)
                this.motionIO.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
