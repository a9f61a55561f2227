/*
 * Connects the tending manager to this form and acts on what it reports. The tending manager
 * carries the heaters, pumps, vacuum and ink tanks. The form subscribes to its events: four fatal
 * conditions stop printing and shut the program down, and data updates refresh the head, tank,
 * water and vacuum displays. Timers drive head-temperature logging, recirculation, the rest-jet
 * idle spit and idle cool-down. Head fire voltages are computed per head from waveform maps and
 * thermal compensation. Each head's CalculatedVoltage and CurrentThermalCompensation are stored on
 * its head element, and RecalculatePrintingVoltages later reads them back. InitTendingManager must
 * run before InitTendingGUI and before any handler here, because all of them use tendingManager.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using VeltaDex.Global;
using VeltaDex.Ink;
using VeltaDex.GUIControls;
using VeltaDex.Iris.Head;

namespace VeltaDex.Iris
{
	/// <summary>
	/// Iris controller GUI.
	/// 
	/// </summary>
	public partial class IrisGUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds the tending manager from the carriage, head and ink-module settings and the
		/// carriage's voltage controller, then subscribes this form's handlers to its events. It
		/// also prepares the optional head-temperature trace file used for PID tuning.
		/// </summary>
		private void InitTendingManager()
		{
            // The carriage must already exist, because its voltage controller is handed to the
            // tending manager here.
            tendingManager = new ZenlaVoTending(configObject.CarriageSettings, configObject.HeadDefinitions, configObject.InkModuleSettings.Settings, carriage.CarriageController.VoltageController, true, false);
			tendingManager.LogEvent += new LogEventDelegate<LogEventArgs>(LogEvent);
            tendingManager.TendingValuesUpdatedEvent += new GenericEventHandler<IrisBootloaderInkModule.DataUpdatedEventArgs>(tendingManager_TendingValuesUpdatedEvent);
            tendingManager.InkValuesUpdatedEvent += new GenericEventHandler<InkValuesUpdatedEventArgs>(tendingManager_InkValuesUpdatedEvent);
			// The purge-done event lives on the manager's InkControl object, not on the manager
			// itself.
			tendingManager.InkControl.PurgeDoneEvent += new Ink.PurgeDoneDelegate<Ink.InkRunDoneEventArgs>(InkControl_PurgeDoneEvent);
			tendingManager.InkOutEvent += new GenericEventHandler<TendingInkOutEventArgs>(tendingManager_InkOutEvent);
			tendingManager.HeaterModuleAbsentEvent += new EventHandler(tendingManager_HeaterModuleAbsentEvent);
            tendingManager.VacuumModuleAbsentEvent += new EventHandler(tendingManager_VacuumModuleAbsentEvent);
            tendingManager.CarriageModuleAbsentEvent += new EventHandler(tendingManager_CarriageModuleAbsentEvent);
			tendingManager.PumpShutdownEvent += new EventHandler(tendingManager_PumpShutdownEvent);
            tendingManager.HalfHeadOvertempStartedEvent += new EventHandler(tendingManager_HalfHeadOvertempStartedEvent);
            tendingManager.HalfHeadOvertempFinishedEvent += new EventHandler(tendingManager_HalfHeadOvertempFinishedEvent);
            // Auto-fill starts out matching the checkbox as the form currently shows it.
            tendingManager.AutoFillEnabled = enableAutoFill_CheckBox.Checked;

			// The ink-out warning flag is cleared so the first ink-out event after start-up can
			// show its dialog.
			inkOutWarningRaised = false;

			// The switch takes its on/off state from the application configuration; the header
			// lines below are written only when it is enabled.
			headTemperatureDumpBooleanSwitch = new BooleanSwitch("HeadTemperatureDumpTraceSwitch", "Switch for enabling/disabling tracing of head tempertures for PID loop tuning.");
			//Write trace for head temperature logging
			headTemperatureDumpTraceListener = new TextWriterTraceListener(@".\headTempData_" + DateTime.Now.ToString("dd-MM-yyyy-hh.mm.ss") + ".txt");
			headTemperatureDumpTraceListener.TraceOutputOptions = TraceOptions.Timestamp;

			// The PID settings are written as a header before any data rows. Heater2 is labelled
			// CMYK and Heater3 is labelled W, matching the column order of the data rows.
			if (headTemperatureDumpBooleanSwitch.Enabled)
			{
                int cmykRunCycle = configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.RunCycle;
                int cmykKp = configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.Kp;
                int cmykKi = configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.Ki;
                int cmykKd = configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.Kd;
                int cmykILimit = configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.ILimit;
				headTemperatureDumpTraceListener.WriteLine(string.Format("CMYK - Run Cycle={0}, Kp={1}, Ki={2}, Kd={3}, ILimit={4}", cmykRunCycle, cmykKp, cmykKi, cmykKd, cmykILimit));
                
                int clearRunCycle = configObject.InkModuleSettings.Settings.HeaterSettings.Heater3.RunCycle;
                int clearKp = configObject.InkModuleSettings.Settings.HeaterSettings.Heater3.Kp;
                int clearKi = configObject.InkModuleSettings.Settings.HeaterSettings.Heater3.Ki;
                int clearKd = configObject.InkModuleSettings.Settings.HeaterSettings.Heater3.Kd;
                int clearILimit = configObject.InkModuleSettings.Settings.HeaterSettings.Heater3.ILimit;
                headTemperatureDumpTraceListener.WriteLine(string.Format("W    - Run Cycle={0}, Kp={1}, Ki={2}, Kd={3}, ILimit={4}", clearRunCycle, clearKp, clearKi, clearKd, clearILimit));
                
				// This column header describes the rows that headTempLoggingTimer_Tick appends
				// from getHeadTemperatureDataString.
				headTemperatureDumpTraceListener.WriteLine("CMYK target, CMYK avg head, CMYK avg water, CMYK control, W target, W avg head, W avg water, W control");
				// Flushing here puts the header on disk before any timer rows are written.
				headTemperatureDumpTraceListener.Flush();
			}

		}

        /// <summary>
        /// While a half-head over-temperature is in progress, the print control is told to delay
        /// printing for temperature. The Finished handler below clears the flag again.
        /// </summary>
        void tendingManager_HalfHeadOvertempStartedEvent(object sender, EventArgs e)
        {
            printControl.DoPrintTempDelay = true;
        }


        void tendingManager_HalfHeadOvertempFinishedEvent(object sender, EventArgs e)
        {
            printControl.DoPrintTempDelay = false;
        }


        /// <summary>
        /// A missing heater module is fatal. The handler stops any print, logs the error, shows a
        /// blocking message, cools the fans and then shuts the program down.
        /// </summary>
        void tendingManager_HeaterModuleAbsentEvent(object sender, EventArgs e)
		{
			if (printControl != null)
			{
				printControl.StopPrint();
			}
			
			// The closing true argument matches the other error logs in this file; its meaning is
			// not shown here.
			LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The heater module has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
			// MessageBox.Show blocks the thread that raised the event until the operator presses
			// OK, so shutdown only starts after the message is acknowledged.
			MessageBox.Show("The heater module has failed to respond.  The program must shut down.", "Heater Module Absent!", MessageBoxButtons.OK);

			CoolDownFansOnExit();

            // The event may arrive on a non-UI thread, so Shutdown is queued to the form's thread
            // with BeginInvoke when invoking is required.
            if (InvokeRequired)
			    BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            else
                Shutdown(null);
		}



        /// <summary>
        /// Handles a missing vacuum module the same way as a missing heater module: stop the print,
        /// log, warn, cool the fans and shut down.
        /// </summary>
        void tendingManager_VacuumModuleAbsentEvent(object sender, EventArgs e)
        {
            if (printControl != null)
            {
                printControl.StopPrint();
            }

            LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The vacuum module has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show("The vacuum module has failed to respond.  The program must shut down.", "Vacuum Module Absent!", MessageBoxButtons.OK);

            CoolDownFansOnExit();

            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            else
                Shutdown(null);
        }



        /// <summary>
        /// Handles a missing carriage module like the other absent-module events. Unlike them, it
        /// does not call CoolDownFansOnExit before shutting down.
        /// </summary>
        void tendingManager_CarriageModuleAbsentEvent(object sender, EventArgs e)
        {
            if (printControl != null)
            {
                printControl.StopPrint();
            }

            LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The carriage module has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            MessageBox.Show("The carriage module has failed to respond.  The program must shut down.", "Carriage Module Absent!", MessageBoxButtons.OK);

            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            else
                Shutdown(null);
        }



		/// <summary>
		/// A pump shutdown is reported to the operator as an ink overflow and ends the program
		/// through the same stop, log, cool and shutdown sequence.
		/// </summary>
		void tendingManager_PumpShutdownEvent(object sender, EventArgs e)
		{
			if (printControl != null)
			{
				printControl.StopPrint();
			}
			
			LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Ink overflow detected.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
			MessageBox.Show("Check for an ink overflow.  The program must shut down.", "Ink Overflow Detected!", MessageBoxButtons.OK);

			CoolDownFansOnExit();

            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
            else
    			Shutdown(null);
		}



		/// <summary>
		/// Fills the tank selector with one entry per tank module color, in the order the
		/// TankModules collection returns them. It selects the first entry if any exist, applies
		/// the saved auto-fill setting to the checkbox and builds the data grids.
		/// </summary>
		private void InitTendingGUI()
		{
			foreach (IrisTank tankModule in tendingManager.TankModules.Values)
			{
				inkManagementTank_ComboBox.Items.Add(tankModule.Color);
			}

			// With no tank modules the selector stays empty and nothing is selected, which leaves
			// runPump_Button_Click with no tank name to fill.
			if (inkManagementTank_ComboBox.Items.Count > 0)
			{
				inkManagementTank_ComboBox.SelectedIndex = 0;
			}

			AutoFillOnOff(configObject.CarriageSettings.AutoFillEnabled);

			InitGridView();
		}



		/// <summary>
		/// Appends one line of current head-temperature data to the trace file on each tick and
		/// flushes it so the file is usable while the program runs. Start is called again
		/// afterwards to keep logging going.
		/// </summary>
		void headTempLoggingTimer_Tick(object sender, System.EventArgs e)
		{
			headTemperatureDumpTraceListener.WriteLine(tendingManager.getHeadTemperatureDataString());
			headTemperatureDumpTraceListener.Flush();

			headTempLoggingTimer.Start();
		}



		/// <summary>
		/// Recirculation is requested for recirculateDuration on each tick, but only while the
		/// recirculation checkbox is ticked.
		/// </summary>
		void RecirculateTimer_Tick(object sender, System.EventArgs e)
		{
			if (enableRecirculation_CheckBox.Checked)
			{
				tendingManager.RecirculateEnable(recirculateDuration);
			}
		}



		/// <summary>
		/// Performs the periodic rest-jet idle spit. The timer is stopped for the duration of the
		/// work, because a spit sleeps for over 1.5 seconds, and the timer is started again at the
		/// end.
		/// </summary>
		void RestJetTimer_Tick(object sender, System.EventArgs e)
		{
			restJetTimer.Stop();
			// restJetSyncLock serialises the spit with any other code that takes the same lock
			// around pauseRestJet or carriage work.
			lock(restJetSyncLock)
			{
				bool homed;
				try
				{
					homed = motionControl.CarriageIsHome;
				}
				catch
				{
					// If the carriage home state cannot be read, the absent-motion-controller
					// event fires. Returning here skips the restart below, so rest-jet ticks stop.
					MotionControllerAbsentEvent.Fire(this);
					return;
				}
				// A spit happens only when rest-jet is not paused and the carriage is at home;
				// otherwise this tick does nothing.
				if (!pauseRestJet)
				{
					if (homed)
					{
						DoIdleSpit();
					}
				}
			}
			restJetTimer.Start();

		}



		/// <summary>
		/// Fires every head in place for a fixed time using a fixed spit resolution. It loads maps,
		/// alignments and sequences, sets up the heads and swath for RestJetSpitCount spits, powers
		/// up and sets voltages, enables timed fire for 1.5 s, then powers down and clears
		/// everything. Each load failure fires its own event and abandons the spit.
		/// </summary>
		private void DoIdleSpit()
		{
			const double fixedSpitResolutionInDotsPerInch = 604.761905;
			const double fixedSpitPrintHorizontalResolution = 601.183432;

			//before the spit can be done, all heads must be warm enough
			if (!tendingManager.HeadsAreAtTemp())
			{
				return;
			}


			//Init print settings.
			if (configObject.InitWaveformMaps())
			{
				WaveformMapsLoadFailureEvent.Fire(this);
				return;
			}

			if (configObject.InitPrintAlignments())
			{
				PrintAlignmentsLoadFailureEvent.Fire(this);
				return;
			}

			// The loaded sequences are stored on the carriage before use; a null result means they
			// could not be loaded.
			carriage.maps = carriage.LoadSequences();
			if (carriage.maps == null)
			{
				SequenceMappingsLoadFailureEvent.Fire(this);
				return;
			}

			PrintMode mode = GetPrintMode(8, fixedSpitPrintHorizontalResolution, PrintDirection.Bidirectional, 1, false);
			WaveformMap map = GetWaveformMap(fixedSpitResolutionInDotsPerInch, fixedSpitPrintHorizontalResolution);
			PrintAlignment alignment = GetPrintAlignment(fixedSpitResolutionInDotsPerInch, fixedSpitPrintHorizontalResolution);

            // PLL fire, automatic head reset and timed fire are turned off before the heads, swath
            // buffers and image FIFO are cleared and reloaded. Timed fire is switched on again
            // only for the spit window below.
            carriage.CarriageController.ControlRegister.PLLFireEnable = false;
			carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;
			carriage.CarriageController.ControlRegister.TimedFireEnable = false;

			carriage.ClearHeads();
			carriage.ClearSwathBuffers();
			carriage.CarriageController.ResetImageFIFO();
			
			// The setup order is: head lines, then head positions from the waveform and alignment,
			// then waveforms, then head properties, and finally PrintInit with the map's fire
			// frequency.
			carriage.InitHeadLines(1);
			AdjustHeadPositionsByWaveform(map, alignment, mode, false);
			carriage.LoadWaveforms(mode, map, alignment, false);
			carriage.SetHeadProperties(fixedSpitResolutionInDotsPerInch, fixedSpitPrintHorizontalResolution, 4);
			carriage.PrintInit(map.FireFrequency);

			//Power up the heads
			carriage.CarriageController.VoltageController.PowerOn();
			// A 50 ms pause follows power-on before the fire voltages are set.
			System.Threading.Thread.Sleep(50);

			//Verify each head is in temperature and adjust voltage based one the target waveforms
			if (!AdjustHeadFireVoltagesFromWaveformMap(map, true))
			{
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  There was an error setting voltages for idle spit.", EventLogEntryType.Error, 0, 0, true));
				carriage.CarriageController.VoltageController.PowerOff();
				return;
			}

			carriage.SetPrintTriggerPoints(0, 0);

            // The heads are filled with RestJetSpitCount spits, turned into head swaths and one
            // carriage swath, and sent to the carriage.
            carriage.FillHeadsForSpit(configObject.CarriageSettings.RestJetSpitCount);
            carriage.MakeHeadSwaths(false, 0, 0);
            carriage.MakeCarriageSwath(false);
			carriage.SendCarriageSwath();

			carriage.GetCarriagePositionInches();
						
			// The spit itself happens while timed fire is enabled, here for 1500 ms. This blocks
			// the calling thread for that time.
			carriage.CarriageController.ControlRegister.TimedFireEnable = true;
			System.Threading.Thread.Sleep(1500);
			carriage.CarriageController.ControlRegister.TimedFireEnable = false;

			// Teardown powers the heads off and clears the heads, swath buffers and image FIFO, so
			// the next print or spit starts from empty buffers.
			carriage.CarriageController.VoltageController.PowerOff();
			carriage.ClearHeads();
			carriage.ClearSwathBuffers();
			carriage.CarriageController.ResetImageFIFO();
		}

		/// <summary>
		/// After the tank idle interval elapses, this logs how long the printer has been idle in
		/// minutes and asks the tending manager to cool the tanks.
		/// </summary>
		private void tankIdleTimeoutTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
            LogEvent(new LogEventArgs("VELVOVO", string.Format("INFO:  Printer has been idle for {0} minutes.  Cooling tanks.", tankIdleTimeoutFrequency.TotalMinutes), EventLogEntryType.Information, 0, 0, true));
			tendingManager.IdleCoolDownTanks();
		}



        /// <summary>
        /// After the head idle interval elapses, this logs the idle minutes and asks the tending
        /// manager to cool the heads.
        /// </summary>
        void headIdleTimeoutTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            LogEvent(new LogEventArgs("VELVOVO", string.Format("INFO:  Printer has been idle for {0} minutes.  Cooling heads.", headIdleTimeoutFrequency.TotalMinutes), EventLogEntryType.Information, 0, 0, true));
            tendingManager.IdleCoolDownHeads();
        }



        /// <summary>
        /// Runs when the head cool-down interval has elapsed; it logs and then turns off the water
        /// pumps and fan through the tending manager.
        /// </summary>
        private void headCooldownTimeoutTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            LogEvent(new LogEventArgs("VELVOVO", string.Format("INFO:  Heads cooled.  Turning off water pumps.", headCooldownTimeoutFrequency.TotalMinutes), EventLogEntryType.Information, 0, 0, true));
            tendingManager.HeadsCooledPumpsFanOff();
        }


		/// <summary>
		/// Asks the tending manager to bring temperatures back up to their active targets.
		/// </summary>
		private void ReactivateTemps()
		{
			tendingManager.ActiveWarmup();
		}



		/// <summary>
		/// Stops all four idle timers: head idle, head cool-down, tank idle and post-print.
		/// </summary>
		private void StopIdleTimers()
		{
			headIdleTimeoutTimer.Stop();
            headCooldownTimeoutTimer.Stop();
			tankIdleTimeoutTimer.Stop();
			postPrintTimeoutTimer.Stop();
		}



		/// <summary>
		/// Restarts every idle countdown from zero by stopping and then starting each
		/// System.Timers.Timer. A timer that was disposed throws ObjectDisposedException on Start.
		/// It is then rebuilt with the same handler, its interval in milliseconds (for example 30
		/// minutes gives 1,800,000 ms) and AutoReset false, so it fires once per idle period.
		/// </summary>
		private void RestartIdleTimers()
		{
			StopIdleTimers();

			try
			{
				if (headIdleTimeoutTimer != null)
					headIdleTimeoutTimer.Start();
			}
			catch (ObjectDisposedException) // Thrown if the timer has been disposed
			{
				headIdleTimeoutTimer = new System.Timers.Timer();
				headIdleTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(headIdleTimeoutTimer_Tick);
				headIdleTimeoutTimer.Interval = headIdleTimeoutFrequency.TotalMilliseconds;
				headIdleTimeoutTimer.AutoReset = false;
				headIdleTimeoutTimer.Start();
			}

			try
			{
				if (headCooldownTimeoutTimer != null)
					headCooldownTimeoutTimer.Start();
			}
			catch (ObjectDisposedException) // Thrown if the timer has been disposed
			{
				headCooldownTimeoutTimer = new System.Timers.Timer();
				headCooldownTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(headCooldownTimeoutTimer_Tick);
				headCooldownTimeoutTimer.Interval = headCooldownTimeoutFrequency.TotalMilliseconds;
				headCooldownTimeoutTimer.AutoReset = false;
				headCooldownTimeoutTimer.Start();
			}

			try
			{
				if (tankIdleTimeoutTimer != null)
					tankIdleTimeoutTimer.Start();
			}
			catch (ObjectDisposedException) // Thrown if the timer has been disposed
			{
				tankIdleTimeoutTimer = new System.Timers.Timer();
				tankIdleTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(tankIdleTimeoutTimer_Tick);
				tankIdleTimeoutTimer.Interval = tankIdleTimeoutFrequency.TotalMilliseconds;
				tankIdleTimeoutTimer.AutoReset = false;
				tankIdleTimeoutTimer.Start();
			}

			try
			{
				if (postPrintTimeoutTimer != null)
					postPrintTimeoutTimer.Start();
			}
			catch (ObjectDisposedException) // Thrown if the timer has been disposed
			{
				postPrintTimeoutTimer = new System.Timers.Timer();
				postPrintTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(postPrintTimeout_Tick);
				postPrintTimeoutTimer.Interval = postPrintTimeoutFrequency.TotalMilliseconds;
				postPrintTimeoutTimer.AutoReset = false;
				postPrintTimeoutTimer.Start();
			}
		}



		/// <summary>
		/// Handles only the first ink-out report while ink is not already marked out; later reports
		/// are ignored until the state is cleared. It records the empty tank's color and how long
		/// filling has failed, then shows the warning at once unless a print is running or
		/// starting.
		/// </summary>
		void tendingManager_InkOutEvent(object sender, TendingInkOutEventArgs args)
		{
			if (!inkIsOut)
			{
				SetInkOutState(true);
				inkOutWarningRaised = false;
				inkOutColor = args.EmptyColor;
				inkOutInterval = args.EmptyLength;

				if ((!printControl.Printing) && !printStarting)
					RaiseInkOutWarning();
			}
		}



		/// <summary>
		/// Keeps the form's inkIsOut flag and the tending manager's ink-out state in step; every
		/// change of ink-out state in this file goes through here.
		/// </summary>
		private void SetInkOutState(bool inkOutState)
		{
			inkIsOut = inkOutState;
			tendingManager.SetInkOutState(inkOutState);
		}



		/// <summary>
		/// Turns auto-fill and recirculation off, then asks the operator whether to keep trying to
		/// fill. The elapsed time is shown as hours:minutes.seconds, so 1 h 5 min 7 s reads
		/// "01:05.07".
		/// </summary>
		private void RaiseInkOutWarning()
		{
			AutoFillOnOff(false);
			RecirculationOnOff(false);
			string inkOutString = string.Format("{0:D2}:{1:D2}.{2:D2}", inkOutInterval.Hours, inkOutInterval.Minutes, inkOutInterval.Seconds);
			DialogResult result = MessageBox.Show(string.Format("The {0} ink tank has not been filled in {1} minutes.  Do you want to continue trying to fill?",
                inkOutColor, inkOutString), "Ink Bottle Empty",  MessageBoxButtons.YesNo);
			// On Yes, ink-out is cleared and auto-fill is turned back on. Recirculation is turned
			// back on only on a white machine.
			if (result == DialogResult.Yes)
			{
				SetInkOutState(false);
				AutoFillOnOff(true);
                if (whiteMachine)
                {
                    RecirculationOnOff(true);
                }
				inkOutWarningRaised = false;
			}
			else
			{
				inkOutWarningRaised = true;
				//Leave ink out state on, and retain ink out color to prevent another ink out warning from being raised while ink is out
			}
		}


		/// <summary>
		/// Builds the 16-channel voltage array and sends it to the voltage controller. Every
		/// channel defaults to 24 V and channel 15 is 39 V; each defined head then replaces the
		/// entry at its address. With a null map, only the defaults are sent. Returns the result of
		/// SetVoltage.
		/// </summary>
		private bool AdjustHeadFireVoltagesFromWaveformMap(WaveformMap map, bool multibit)
		{
			double[] voltageArray = new double[16];

			for (int i = 0; i < voltageArray.Length; i++)
			{
				voltageArray[i] = 24.0;
			}

			voltageArray[15] = 39.0;

			if (map != null)
			{
				IrisZenlaVoConfigurationGroup defaultConfigGroup = new IrisZenlaVoConfigurationGroup(map.DefaultWaveform);
				// This entry is reused across heads and filled through ref by GetCustomWaveform.
				CustomWaveformEntry customWaveformElement = new CustomWaveformEntry();
				foreach (ZenlaVoHeadElement headElement in configObject.HeadDefinitions.HeadProperties)
				{
					ZenlaVoHeadStats headStats = tendingManager.GetHeadStatsAtAddress(headElement.Address);
                    double targetVoltage;
                    // Multibit printing uses the head's 7-drop fire voltage; otherwise the 1-drop
                    // voltage is used.
                    if (multibit)
                    {
						targetVoltage = headElement.FireVoltage7Drop;
					}
                    else
                    {
						targetVoltage = headElement.FireVoltage1Drop;
                    }

					// Each head starts from the map's default waveform group. A custom waveform
					// replaces it only when the head has one, its address is between 0 and 15, and
					// the waveform is non-empty.
					IrisZenlaVoConfigurationGroup headConfigGroup = defaultConfigGroup;
					//get config group
                    if (map.GetCustomWaveform(headElement.Name, ref customWaveformElement) && (headElement.Address >= 0) && (headElement.Address < voltageArray.Length) && (customWaveformElement.CustomWaveform != null) && (customWaveformElement.CustomWaveform.Length > 0))
					{
						headConfigGroup = new IrisZenlaVoConfigurationGroup(customWaveformElement.CustomWaveform);
					}
					// With target 20 V, XFactor 1.1 and XOffset -1, the calculated voltage is 21
					// V.
					double calculatedVoltage = CalculateVoltageAdjustment(targetVoltage, headConfigGroup.XFactor, headConfigGroup.XOffset); //Note, xFactor and xOffset should not be different for each head currently
					double thermalAdjustment;
					if (configObject.CarriageSettings.ThermalCompensationEnabled)
					{
						// With the head at 45 °C, a reference of 40 °C and compensation 0.1, this
						// adds 0.5 V. When compensation is disabled it adds nothing.
						thermalAdjustment = CalculateThermalCompensationAdjustment(headStats.HeadTemp, headConfigGroup.ThermalCompensation);
					}
					else
					{
						thermalAdjustment = 0;
					}

					// The stored voltage excludes both the thermal and the per-head adjustments,
					// so RecalculatePrintingVoltages can apply fresh ones. The head's compensation
					// factor is saved for the same reason.
					headElement.CalculatedVoltage = calculatedVoltage;
					headElement.CurrentThermalCompensation = headConfigGroup.ThermalCompensation;

					// Continuing the example, with a FireVoltageAdjustment of 0.2 V the head gets
					// 21 + 0.5 + 0.2 = 21.7 V.
					voltageArray[headElement.Address] = calculatedVoltage + thermalAdjustment + headElement.FireVoltageAdjustment;
				}
			}

			carriage.CarriageController.VoltageController.PowerOn();
			return carriage.CarriageController.VoltageController.SetVoltage(voltageArray);
		}


		/// <summary>
		/// Linear map from target to set voltage: 20 × 1.1 + (-1) = 21.
		/// </summary>
		private double CalculateVoltageAdjustment(double voltage, double vFactor, double vOffset)
		{
			return (voltage * vFactor) + vOffset;
		}



		/// <summary>
		/// The offset is proportional to how far the head is from the ink reference temperature. It
		/// is negative below the reference: 38 °C against 40 °C with 0.1 gives -0.2 V.
		/// </summary>
		private double CalculateThermalCompensationAdjustment(double headTemp, double thermalCompensation)
		{
			double temperatureDelta = headTemp - configObject.GuiSettings.InkReferenceTemperature;
			return (temperatureDelta * thermalCompensation);
		}



		/// <summary>
		/// Inverts the thermal compensation to find the head temperature that explains a voltage
		/// difference. For example, (21.5 - 21) / 0.1 + 40 = 45 °C. Because the math is in double,
		/// a zero compensation gives an infinite or NaN result rather than an exception.
		/// </summary>
		private double SolveThermalCompensationBackwards(double finalVoltage, double voltageAdjustment, double thermalCompensation)
		{
			//Voltage adjust = temp delta * thermalCompensation + old voltage ADC * vFactor + voffset + fireVoltageAdjust
			//temp delta = (headtemp - refTemp)
			//temp delta * thermalCompensation = old voltage * vFactor + voffset + fireVoltageAdjust - voltage adjust
			//((old voltage * vFactor) + voffset) is compensation
			//final voltage = compensation + fireVoltageAdjust
			//temp delta * thermalcompensation = final voltage - voltage adjust
			//temp delta = (final voltage - voltage adjust) / thermalCompensation
			//headtemp = (final voltage - voltage adjust) / thermalCompensation + ref temp
			double headTemp = (finalVoltage - voltageAdjustment) / thermalCompensation + configObject.GuiSettings.InkReferenceTemperature;

			return headTemp;
		}



		/// <summary>
		/// Re-applies thermal compensation using current head temperatures, starting from the
		/// CalculatedVoltage and CurrentThermalCompensation stored by
		/// AdjustHeadFireVoltagesFromWaveformMap, so that method must have run first. Channels with
		/// no defined head are sent as 0 V, except channel 15 at 39 V.
		/// </summary>
		public void RecalculatePrintingVoltages()
		{
			const double fireVoltageMax = 31.1;
			const double fireVoltageMin = 13.9;
			double[] voltageArray = new double[16];

			voltageArray[15] = 39.0;

			foreach (ZenlaVoHeadElement headElement in configObject.HeadDefinitions.HeadProperties)
			{
				ZenlaVoHeadStats headStats = tendingManager.GetHeadStatsAtAddress(headElement.Address);
				// A head more than 5 °C from its target gets a warning and its stored
				// CalculatedVoltage, without the thermal or per-head adjustment.
				if ((headStats.HeadTemp < (headStats.TargetTemp - 5)) || (headStats.HeadTemp > (headStats.TargetTemp + 5)))
				{
					LogEvent(new LogEventArgs("VELVOVO", string.Format("WARNING:  Head {0} had a temperature of {1} C, but target temperature is {2} C.", headElement.Name, headStats.HeadTemp, headStats.TargetTemp), EventLogEntryType.Warning, 0, 0, false));
					voltageArray[headElement.Address] = headElement.CalculatedVoltage;
				}
				else
				{
					double thermalAdjustment = CalculateThermalCompensationAdjustment(headStats.HeadTemp, headElement.CurrentThermalCompensation);
					// A thermal correction beyond ±2 V is logged as an error and the head falls
					// back to its stored CalculatedVoltage. These fallbacks are not passed through
					// the clamp below.
					if ((thermalAdjustment > 2) || (thermalAdjustment < -2))
					{
						LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Thermal adjustment for head {0} was {1} volts.", headElement.Name, thermalAdjustment), EventLogEntryType.Error, 0, 0, false));
						voltageArray[headElement.Address] = headElement.CalculatedVoltage;
					}
					else
					{
						// Otherwise the sum is clamped to 13.9–31.1 V. For example, 21 + 0.5 + 0.2
						// = 21.7 V is used as is, while 30.8 + 0.5 + 0.2 = 31.5 V is sent as 31.1
						// V.
						double recalculatedVoltage = headElement.CalculatedVoltage + thermalAdjustment + headElement.FireVoltageAdjustment;

						if ((recalculatedVoltage <= fireVoltageMax) && (recalculatedVoltage >= fireVoltageMin))
							voltageArray[headElement.Address] = recalculatedVoltage;
						else if (recalculatedVoltage > fireVoltageMax)
							voltageArray[headElement.Address] = fireVoltageMax;
						else
							voltageArray[headElement.Address] = fireVoltageMin;
					}
				}
			}

			carriage.CarriageController.VoltageController.SetVoltage(voltageArray);
		}



        /// <summary>
        /// Refreshes the head and tank grids and the 39 V reading on each tending data update. Once
        /// the form is exiting, updates are ignored.
        /// </summary>
        void tendingManager_TendingValuesUpdatedEvent(object sender, IrisBootloaderInkModule.DataUpdatedEventArgs e)
        {
            if (!exiting)
			{
				GUITools.ControlRefresh(this, headData_DataGridView);
				GUITools.ControlRefresh(this, tankData_DataGridView);
				GUITools.ControlSetBackColor(this, v39Reading_NumericTextBox, SystemColors.ControlLight);
				GUITools.ControlSetText(this, v39Reading_NumericTextBox, String.Format("{0:f2}", tendingManager.V39Voltage));
                // The water temperatures are set on the form's thread through BeginInvoke, rounded
                // to two decimals.
                BeginInvoke((MethodInvoker)delegate()
                {
			        water0Temp_NumericTextBox.Value = Math.Round(tendingManager.Water0Temp, 2);
			        water0InTemp_NumericTextBox.Value = Math.Round(tendingManager.Water0InTemp, 2);
                    water0OutTemp_NumericTextBox.Value = Math.Round(tendingManager.Water0OutTemp, 2);
                    water1Temp_NumericTextBox.Value = Math.Round(tendingManager.Water1Temp, 2);
                    water1InTemp_NumericTextBox.Value = Math.Round(tendingManager.Water1InTemp, 2);
                    water1OutTemp_NumericTextBox.Value = Math.Round(tendingManager.Water1OutTemp, 2);
                });
            }
        }



        /// <summary>
        /// Shows both vacuum readings, given in inches of water, on the form's thread through
        /// BeginInvoke.
        /// </summary>
        void tendingManager_InkValuesUpdatedEvent(object sender, InkValuesUpdatedEventArgs args)
        {
            BeginInvoke((MethodInvoker)delegate()
            {
                vac0Reading_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, args.VacuumInInchesOfWaterBoard1);
                vac1Reading_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.English, args.VacuumInInchesOfWaterBoard2);
            });
        }


		private void firePrinthead_Button_Click(object sender, EventArgs e)
		{
		}



		/// <summary>
		/// Starts a long colour purge on a thread-pool thread through the delegate's BeginInvoke,
		/// so the form is not blocked. The purge runs only when the carriage is at home; a failure
		/// to read the home state raises the absent-motion-controller event.
		/// </summary>
		private void bleedPurgeColor_Button_Click(object sender, EventArgs e)
		{
			MethodInvoker purgeMethod = delegate()
			{
				PurgeColor(configObject.CarriageSettings.LongPurgeDuration);
			};

			bool homed;
			try
			{
				homed = motionControl.CarriageIsHome;
			}
			catch
			{
				MotionControllerAbsentEvent.Fire(this);
				return;
			}
			if (homed)
				purgeMethod.BeginInvoke(null, null);
			else
				LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
		}



		/// <summary>
		/// Long white purge; it follows the same home check and background start as the colour
		/// version.
		/// </summary>
		private void bleedPurgeWhite_Button_Click(object sender, EventArgs e)
		{
			MethodInvoker purgeMethod = delegate()
			{
				PurgeWhite(configObject.CarriageSettings.LongPurgeDuration);
			};

			bool homed;
			try
			{
				homed = motionControl.CarriageIsHome;
			}
			catch
			{
				MotionControllerAbsentEvent.Fire(this);
				return;
			}
			if (homed)
				purgeMethod.BeginInvoke(null, null);
			else
				LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
		}



		/// <summary>
		/// Runs the fill pump for the selected tank for the entered number of milliseconds on a
		/// background thread, so 2500 runs it for 2.5 s. An empty or non-positive entry does
		/// nothing. The button is disabled while the fill runs and re-enabled afterwards.
		/// </summary>
		private void runPump_Button_Click(object sender, EventArgs e)
		{
			MethodInvoker runPumpMethod = null;
			if ((runPump_IntegerTextBox.Text != "") && (runPump_IntegerTextBox.Value > 0))
			{
				if (runPumpMethod == null)
				{
					runPumpMethod = delegate()
					{
						GUITools.ControlSetEnabled(this, runPump_Button, false);
						tendingManager.InkControl.Fill(Convert.ToString(GUITools.ComboBoxGetSelectedItem(this, inkManagementTank_ComboBox)),
							TimeSpan.FromMilliseconds(Convert.ToDouble(runPump_IntegerTextBox.Value)));

						GUITools.ControlSetEnabled(this, runPump_Button, true);
					};
				}
				runPumpMethod.BeginInvoke(null, null);
			}
		}


		/// <summary>
		/// Normal-length white purge, using PurgeDuration instead of LongPurgeDuration, with the
		/// same home check.
		/// </summary>
		private void purgeWhite_Button_Click(object sender, EventArgs e)
		{
			MethodInvoker purgeMethod = delegate()
			{
				PurgeWhite(configObject.CarriageSettings.PurgeDuration);
			};

			bool homed;
			try
			{
				homed = motionControl.CarriageIsHome;
			}
			catch
			{
				MotionControllerAbsentEvent.Fire(this);
				return;
			}
			if (homed)
				purgeMethod.BeginInvoke(null, null);
			else
				LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
		}



		/// <summary>
		/// Normal-length colour purge, using PurgeDuration, with the same home check and background
		/// start.
		/// </summary>
		private void purgeColor_Button_Click(object sender, EventArgs e)
		{
			MethodInvoker purgeMethod = delegate()
			{
				PurgeColor(configObject.CarriageSettings.PurgeDuration);
			};

			bool homed;
			try
			{
				homed = motionControl.CarriageIsHome;
			}
			catch
			{
				MotionControllerAbsentEvent.Fire(this);
				return;
			}
			if (homed)
				purgeMethod.BeginInvoke(null, null);
			else
				LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
		}



		/// <summary>
		/// Turns auto-fill and recirculation off before white emptying starts. It then disables
		/// every control in the ink management group except the cancel button, so cancelling is the
		/// only action left.
		/// </summary>
		private void startEmptyingWhite_Button_Click(object sender, EventArgs e)
		{
			AutoFillOnOff(false);
			RecirculationOnOff(false);
			tendingManager.StartEmptyingWhite();
			
			foreach (Control c in inkManagement_GroupBox.Controls)
			{
				if (c != cancelEmptyingWhite_Button)
				{
					GUITools.ControlSetEnabled(this, c, false);
				}
			}
		}



		/// <summary>
		/// Cancels emptying, waits one second on the form's thread, and re-enables every control in
		/// the ink management group.
		/// </summary>
		private void cancelEmptyingWhite_Button_Click(object sender, EventArgs e)
		{
			tendingManager.CancelEmptyingWhite();
			System.Threading.Thread.Sleep(1000);

			foreach (Control c in inkManagement_GroupBox.Controls)
			{
				GUITools.ControlSetEnabled(this, c, true);
			}
		}



		/// <summary>
		/// When a purge finishes, the start-print button is enabled again and the completion is
		/// logged.
		/// </summary>
		private void InkControl_PurgeDoneEvent(object sender, Ink.InkRunDoneEventArgs e)
		{
			LogEventArgs args = new LogEventArgs("VELVOVO", "INFO:  Finished purging.", EventLogEntryType.Information, 0, 0, true);
			GUITools.ControlSetEnabled(this, startPrint_Button, true);
			LogEvent(args);
		}



		private void runPumpDuration_TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			HandleNumericKeyPress(e);
		}



		/// <summary>
		/// Stores the auto-fill choice in the configuration and in the tending manager, then saves;
		/// as checked here, Save returns true on failure. Turning auto-fill on while ink is out
		/// clears the ink-out state so filling can resume.
		/// </summary>
		private void enableAutoFill_CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			configObject.CarriageSettings.AutoFillEnabled = enableAutoFill_CheckBox.Checked;
			tendingManager.AutoFillEnabled = enableAutoFill_CheckBox.Checked;
			if (configObject.Save())
				ConstantsSaveFailureEvent.Fire(this);

			if (inkIsOut && enableAutoFill_CheckBox.Checked)
			{
				SetInkOutState(false);
			}
		}


		private void AutoFillOnOff(bool on)
		{
			GUITools.CheckBoxSetChecked(this, enableAutoFill_CheckBox, on);
		}


		private void RecirculationOnOff(bool on)
		{
			GUITools.CheckBoxSetChecked(this, enableRecirculation_CheckBox, on);
		}


		/// <summary>
		/// The colour vacuum target is stored in inches of water, whatever units the box shows, and
		/// then applied through UpdateVacuumSettings.
		/// </summary>
		private void vac0Setting_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			configObject.CarriageSettings.VacuumTargetInches = vac0Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
			UpdateVacuumSettings();
		}



		/// <summary>
		/// The white vacuum target is stored in inches of water in the same way, then applied
		/// through UpdateVacuumSettings.
		/// </summary>
		private void vac1Setting_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			configObject.CarriageSettings.WhiteVacuumTargetInches = vac1Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.English);
			UpdateVacuumSettings();
		}
	}
}
