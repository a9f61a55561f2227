using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Runtime;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Has a thread that polls the hardware for readings as well as many functions for
    /// controlling aspects of the carriages, such as ink level, temperatures, and pressures.
    /// </summary>
    public class ZenlaVoTending : IDisposable, VeltaDex.Global.ILog
    {
        #region Public Events
        /// <summary>
        /// The event that fires whenever the tending thread updates data from the hardware.
        /// </summary>
        public event VeltaDex.Global.GenericEventHandler<IrisBootloaderInkModule.DataUpdatedEventArgs> TendingValuesUpdatedEvent;
        /// <summary>
        /// Event that fires periodically to give listeners a chance to update vacuum/pressure data
        /// </summary>
        public event VeltaDex.Global.GenericEventHandler<InkValuesUpdatedEventArgs> InkValuesUpdatedEvent;
        /// <summary>
        /// Fires when ink empty status held for the InkOutInterval time
        /// </summary>
        public event VeltaDex.Global.GenericEventHandler<TendingInkOutEventArgs> InkOutEvent;
        /// <summary>
        /// Fires when the pressure out of range duration has reached its limit.
        /// </summary>
        public event EventHandler PumpShutdownEvent;
        /// <summary>
        /// Event fires when the heater board cannot be contacted.
        /// </summary>
        public event EventHandler HeaterModuleAbsentEvent;
        /// <summary>
        /// Event fires when the other vacuum controller board cannot be contacted.
        /// </summary>
        public event EventHandler VacuumModuleAbsentEvent;
        /// <summary>
        /// Event fires when the carriage module cannot be contacted.
        /// </summary>
        public event EventHandler CarriageModuleAbsentEvent;
        /// <summary>
        /// Event that fires when there is a temperature delay due to an over temp condition
        /// in one half of a head.
        /// </summary>
        public event EventHandler HalfHeadOvertempStartedEvent;
        /// <summary>
        /// Event that fires when overtemp situation has resolved.
        /// </summary>
        public event EventHandler HalfHeadOvertempFinishedEvent;
        #endregion

        #region Private Constants
        /// <summary>
        /// String prefix for the identification of the zenlavo boards.
        /// </summary>
        private const string inkModuleName = "zenlavo1000_ink_";
        #endregion

        #region Private Fields
        private IrisCarriageConfigurationSection carriageSettings;
        private IrisHeadDefinitionConfigurationSection headSettings;
        private InkModuleSettings inkModuleSettings;
        private T1000HeaterControl inkModule;
        private T1000InkControl inkControl;
        private T660VoltageController voltageController;
        private T1000BulkInkSensor bulkInkSensor;
        private List<ZenlaVoHeadStats> headModules;
        private Dictionary<string, IrisTank> tankModules;
        private bool whitePrinter;
        private bool autofillEnabled;
        private bool whiteRecirculationEnabled;
        private bool bulkInkSensorActive;
        private bool headsIdle;
        private bool headsCooled;
        private bool tanksIdle;
        private Thread updateThread;
        private Thread inkUpdateThread;
        private bool runUpdateLoop;
        /// <summary>
        /// True once communication with the heater module has failed.
        /// </summary>
        public bool inkModuleError;
        private bool inkOutState;
        private bool resetHeaterBoard;
        private double water0Temp;
        private double water0InTemp;
        private double water0OutTemp;
        private double water1Temp;
        private double water1InTemp;
        private double water1OutTemp;
        private double v39voltage;

        private object inkControlLock = new object();
        private object inkModuleLock = new object();
        private double tempSetHighLimit = 60.0;
        private double tempSetLowLimit = 25.0;
        private TimeSpan updateThreadLoopInterval = TimeSpan.FromSeconds(1.0);
        private ManualResetEvent inkPollingStart = new ManualResetEvent(false);
        private AutoResetEvent tankDataUpdated = new AutoResetEvent(false);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new instance of the ZenlaVoTending class.
        /// </summary>
        /// <param name="carriageSettings"></param>
        /// <param name="headSettings"></param>
        /// <param name="inkModuleSettings"></param>
        /// <param name="voltageController"></param>
        /// <param name="whitePrinter"></param>
        /// <param name="bulkInkSensorActive"></param>
        public ZenlaVoTending(IrisCarriageConfigurationSection carriageSettings, IrisHeadDefinitionConfigurationSection headSettings,
            InkModuleSettings inkModuleSettings, T660VoltageController voltageController, bool whitePrinter, bool bulkInkSensorActive)
        {
            // The settings objects are kept by reference. UpdateHeadTemps writes new targets back
            // into inkModuleSettings.
            this.carriageSettings = carriageSettings;
            this.headSettings = headSettings;
            this.inkModuleSettings = inkModuleSettings;
            this.voltageController = voltageController;
            this.whitePrinter = whitePrinter;
            this.bulkInkSensorActive = bulkInkSensorActive;
            autofillEnabled = carriageSettings.AutoFillEnabled;
            whiteRecirculationEnabled = carriageSettings.WhiteRecirculationEnabled;
                
            runUpdateLoop = false;
            inkModuleError = false;
            // Each Thread object is created here. A .NET Thread can be started only once, so
            // StartUpdateThread creates fresh ones before starting the loops.
            updateThread = new Thread(TendingThread);
            inkUpdateThread = new Thread(AutoFillThread);
            headModules = new List<ZenlaVoHeadStats>();
            tankModules = new Dictionary<string, IrisTank>();
            headsIdle = false;
            headsCooled = false;
            tanksIdle = false;
            
            voltageController.TemperatureOutOfRangeErrorEvent += TemperatureRangeErrorHandler;
            voltageController.NoAdcResponseEvent += new EventHandler(voltageController_NoAdcResponseEvent);
            voltageController.BadAdcResponseEvent += new EventHandler(voltageController_BadAdcResponseEvent);

            // Init returns true when it has errors. The object is unusable without the heater
            // board, so construction fails rather than returning an instance whose flags say so.
            inkModule = new T1000HeaterControl(inkModuleSettings);
            bool gotErrors = inkModule.Init();
            if (gotErrors)
            {
                throw new InkModuleException("Could not communicate with the Heater module.");
            }

            // Construct minimal InkControl so we can have access to the vacuum reading
            // prior to starting the entire tending thread.  This is used to get vacuum
            // reading for the job pre-run check.
            inkControl = new T1000InkControl(carriageSettings.VacuumTargetInches, carriageSettings.VacuumErrorRange,
                carriageSettings.VacuumReadingFilter,
                carriageSettings.WhiteVacuumTargetInches, carriageSettings.WhiteVacuumErrorRange,
                carriageSettings.WhiteVacuumReadingFilter);

            // Same for the bulk ink sensor.  It is only used for white, low-ink warning.
            if (bulkInkSensorActive)
            {
                bulkInkSensor = new T1000BulkInkSensor();
                bulkInkSensor.Init();
            }
            else
            {
                bulkInkSensor = null;
            }

            // This runs last because it reads target temperatures from inkModuleSettings and
            // carriageSettings to seed the head and tank lists.
            InitHeads();
        }
        #endregion

        public string getHeadTemperatureDataString()
        {
            double HeadCMYTargetTemperature = inkModuleSettings.SupplySettings.Supply0.Settings.TargetDegrees;
            double HeadWTargetTemperature = inkModuleSettings.SupplySettings.Supply1.Settings.TargetDegrees;

            // Index 0 holds the CMY group and index 1 the white group. See GetAverageHeadTemps.
            List<double> jetStackTemperatures = GetAverageHeadTemps();

            double HeadCMYTemperature = jetStackTemperatures[0];
            double HeadWTemperature = jetStackTemperatures[1];

            double WaterCMYchannelTemperature = (Water0InTemp + Water0OutTemp) / 2;
            double WaterWchannelTemperature = (Water1InTemp + Water1OutTemp) / 2;



            // "hh" is a 12-hour clock with no AM/PM marker, so the morning and evening times look
            // the same. Each water channel value is the mean of its inlet and outlet, so 30.0 and
            // 34.0 give 32.0.
            return DateTime.Now.ToString("dd-MM-yyyy-hh.mm.ss,")
                 + String.Format("{0},{1:f1},{2:f1},{3:f1},{4},{5:f1},{6:f1},{7:f1}", HeadCMYTargetTemperature, HeadCMYTemperature, WaterCMYchannelTemperature, Water0Temp, HeadWTargetTemperature, HeadWTemperature, WaterWchannelTemperature, Water1Temp);

        }


        void voltageController_BadAdcResponseEvent(object sender, EventArgs e)
        {            
            FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                "ERROR:  Voltage controller returned zero bytes.",
                EventLogEntryType.Error,
                0, 0, false));
        }

        void voltageController_NoAdcResponseEvent(object sender, EventArgs e)
        {
            FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                "ERROR:  Voltage controller failed to respond.",
                EventLogEntryType.Error,
                0, 0, false));
        }

        /// <summary>
        /// Method that handles the temperature out of range error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TemperatureRangeErrorHandler(object sender, TemperatureRangeErrorEventArgs e)
        {
            StringBuilder adcCountBuilder = new StringBuilder();
            StringBuilder temperatureStringBuilder = new StringBuilder();

            // Each ADC count is written as two hex digits followed by ", ". Temperatures are
            // written to two decimals in the same way.
            foreach (byte count in e.AdcCounts)
            {
                adcCountBuilder.AppendFormat("{0:x2}, ", count);
            }

            foreach (double temp in e.Temperatures)
            {
                temperatureStringBuilder.AppendFormat("{0:f2}, ", temp);
            }

            string message = String.Format("ADC counts: {0}\nConverted temperatures:  {1}",
                adcCountBuilder.ToString(),
                temperatureStringBuilder.ToString());

            // The short message is flagged for the status display in the same way as the detailed
            // one. The raw data goes in a separate entry.
            FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                "ERROR:  Received bad data from voltage controller.  Check the event log to see the data.", 
                EventLogEntryType.Error, 
                0, 0, false));

            FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO", 
                string.Format("ERROR:  Bad temperature data:\n{0}",message), 
                EventLogEntryType.Error, 
                0, 0, false));
        }
               
        #region IDisposable Members
        /// <summary>
        /// Releases any managed and unmanaged resources being used.
        /// </summary>
        public void Dispose()
        {
            // The UI and log handlers are detached before stopping, so a loop that is finishing
            // cannot call into listeners that are being torn down. The other events stay attached.
            TendingValuesUpdatedEvent = null;
            LogEvent = null;

            StopUpdateThread();

            if (updateThread != null)
            {
                // Application.DoEvents keeps the message loop running while this waits, so a
                // worker that is raising an event into the UI thread can finish instead of
                // blocking the wait. The wait is a busy spin.
                while (updateThread.IsAlive)
                {
                    Application.DoEvents();
                }
            }

            if (inkUpdateThread != null)
            {
                while (inkUpdateThread.IsAlive)
                {
                    Application.DoEvents();
                }
            }
        }
        #endregion

        /// <summary>
        /// Turn water pump back on and set head temps to high target
        /// </summary>
        public void ActiveWarmup()
        {
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            // The pumps are restarted only if HeadsCooledPumpsFanOff turned them off, so warming
            // up never sends a redundant pump command.
            if (headsCooled)
            {
                headsCooled = false;
                WaterPumpsOn();
            }

            // The flags are cleared before Reload so that they read as active even if Reload fails
            // and the module error is raised.
            if ((headsIdle == true) || (tanksIdle == true))
            {
                headsIdle = false;
                tanksIdle = false;

                lock (inkModuleLock)
                {
                    gotErrors = inkModule.Reload();
                }

                if (gotErrors == true)
                {
                    GenerateInkModuleError();
                }
            }
        }

        /// <summary>
        /// This function will set the targets for tanks and heads to lower
        /// temperatures
        /// </summary>
        public void IdleCoolDownTanks()
        {
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                // The flag is set under the lock together with the command, so readers of
                // TanksAreIdle see it only alongside the idle target.
                tanksIdle = true;
                gotErrors = inkModule.SetTemporaryTankTemps((int)carriageSettings.SleepStateTankTemp);
            }

            if (gotErrors)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Put heads in idle
        /// </summary>
        public void IdleCoolDownHeads()
        {
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                headsIdle = true;
                gotErrors = inkModule.SetTemporaryHeadTemps((int)carriageSettings.SleepStateHeadTemp);
            }

            if (gotErrors)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Turns off cooling fans.
        /// </summary>
        public void HeadsCooledPumpsFanOff()
        {
            // The flag is set first, so ActiveWarmup will restart the pumps even if WaterPumpsOff
            // hits a module error.
            headsCooled = true;
            WaterPumpsOff();
        }

        /// <summary>
        /// Update Tank target temperature
        /// </summary>
        /// <param name="temperature">Temperature to set in tank0 and tank1</param>
        public void UpdateTankTemp(double temperature)
        {
            bool gotErrors = false;

            // If we encountered errors, then do not try to update targets.
            if (inkModuleError == true)
            {
                return;
            }

            // The bounds are inclusive, so 25.0 and 60.0 are accepted. The board receives the
            // value truncated to an int, so 42.7 is sent as 42, while the tanks store 42.7.
            if (temperature > tempSetHighLimit || temperature < tempSetLowLimit)
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");

            // For example, a target of 45 with offsets High = 2 and Low = 3 gives a window of 42
            // to 47.
            double tempHigh = temperature + carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double tempLow = temperature - carriageSettings.HeadPrintStartTemperatureOffsetLow;

            lock (inkModuleLock)
            {
                gotErrors = inkModule.SetTankTemps((int)temperature);
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
            }
            else
            {
                // The local tank limits change only after the board has accepted the new target,
                // so they never disagree with a rejected command.
                foreach (IrisTank tank in tankModules.Values)
                {
                    tank.TargetTankTemp = temperature;
                    tank.HighLimit = tempHigh;
                    tank.LowLimit = tempLow;
                }
            }
        }

        /// <summary>
        /// Update Head Target temperature for group 0 (cmyk) and group 1 (white)
        /// </summary>
        /// <param name="group0Temp">Temperature to set in head0</param>
        /// <param name="group1Temp">Temperature to set in head1</param>
        public void UpdateHeadTemps(double group0Temp, double group1Temp)
        {
            // Names starting with these colours follow group 0. Every other head, including white,
            // follows group 1.
            List<string> crippledColors = new List<string>();
            crippledColors.Add("cyan");
            crippledColors.Add("magenta");
            crippledColors.Add("yellow");
            crippledColors.Add("black");

            bool gotErrors = false;

            // If we encountered errors, then do not try to update targets.
            if (inkModuleError == true)
            {
                return;
            }

            if (group0Temp > tempSetHighLimit || group0Temp < tempSetLowLimit)
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");

            if (group1Temp > tempSetHighLimit || group1Temp < tempSetLowLimit)
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");

            double tempHigh0 = group0Temp + carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double tempLow0 = group0Temp - carriageSettings.HeadPrintStartTemperatureOffsetLow;
            double tempHigh1 = group1Temp + carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double tempLow1 = group1Temp - carriageSettings.HeadPrintStartTemperatureOffsetLow;

            lock (inkModuleLock)
            {
                // Both groups are sent in one command. A failure leaves every local head target
                // and the saved settings unchanged.
                gotErrors = inkModule.SetHeadTemps((int)group0Temp, (int)group1Temp);
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
                return;
            }

            foreach (ZenlaVoHeadStats head in headModules)
            {
                if (crippledColors.Find(s => head.Name.StartsWith(s)) != null)
                {
                    head.TargetTemp = group0Temp;
                    head.HighLimit = tempHigh0;
                    head.LowLimit = tempLow0;
                }
                else
                {
                    head.TargetTemp = group1Temp;
                    head.HighLimit = tempHigh1;
                    head.LowLimit = tempLow1;
                }
            }

            // The new targets are written back into the shared settings, which
            // getHeadTemperatureDataString reports as the targets.
            inkModuleSettings.SupplySettings.Supply0.Settings.TargetDegrees = group0Temp;
            inkModuleSettings.SupplySettings.Supply1.Settings.TargetDegrees = group1Temp;
        }

        #region ILog Members

        /// <summary>
        /// Fires when the modules m_LogEvent
        /// </summary>
        public event VeltaDex.Global.LogEventDelegate<VeltaDex.Global.LogEventArgs> LogEvent;

        /// <summary>
        /// Fires the modules m_LogEvent
        /// </summary>
        /// <param name="e">Log Event Arguments of the event</param>
        public void FireLogEvent(VeltaDex.Global.LogEventArgs e)
        {
            if (LogEvent != null)
            {
                LogEvent(this, e);
            }
        }

        /// <summary>
        /// Fires the m_LogEvent 
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="entryType">Entry type of the event</param>
        public void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, Int16 eventCategory, bool statusDisplay)
        {
            // Call the event
            if (LogEvent != null)
            {
                LogEvent(this, new VeltaDex.Global.LogEventArgs(eventSource, eventMessage, eventEntryType, id, eventCategory, statusDisplay));
            }
        }

        #endregion

        /// <summary>
        /// Initiates the head and tank lists
        /// </summary>
        private void InitHeads()
        {
            List<string> crippledColors = new List<string>();
            crippledColors.Add("cyan");
            crippledColors.Add("magenta");
            crippledColors.Add("yellow");
            crippledColors.Add("black");

            // Heads take their targets from the supply settings and tanks from the heater
            // settings, so the two can differ.
            foreach (ZenlaVoHeadElement head in headSettings.HeadProperties)
            {
                ZenlaVoHeadStats stats = new ZenlaVoHeadStats();
                stats.Address = head.Address;
                stats.Name = head.Name;
                stats.FireVoltageAdjustment = head.FireVoltageAdjustment;

                if (crippledColors.Find(s => head.Name.StartsWith(s)) != null)
                {
                    stats.TargetTemp = inkModuleSettings.SupplySettings.Supply0.Settings.TargetDegrees;
                }
                else
                {
                    stats.TargetTemp = inkModuleSettings.SupplySettings.Supply1.Settings.TargetDegrees;
                }

                stats.HighLimit = stats.TargetTemp + carriageSettings.HeadPrintStartTemperatureOffsetHigh;
                stats.LowLimit = stats.TargetTemp - carriageSettings.HeadPrintStartTemperatureOffsetLow;

                // The tank key is the first comma-separated colour, lowercased. Heads that share
                // that colour share one tank, and the first head with that colour creates it.
                string[] colors = head.Color.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string color = colors[0].ToLower();

                headModules.Add(stats);

                if (!tankModules.ContainsKey(color))
                {
                    IrisTank tempTank = new IrisTank();
                    tempTank.Color = color;

                    if (crippledColors.Find(s => tempTank.Color.StartsWith(s)) != null)
                    {
                        tempTank.TargetTankTemp = inkModuleSettings.HeaterSettings.Heater0.TargetDegrees;
                    }
                    else
                    {
                        tempTank.TargetTankTemp = inkModuleSettings.HeaterSettings.Heater1.TargetDegrees;
                    }

                    tempTank.HighLimit = tempTank.TargetTankTemp + carriageSettings.HeadPrintStartTemperatureOffsetHigh;
                    tempTank.LowLimit = tempTank.TargetTankTemp - carriageSettings.HeadPrintStartTemperatureOffsetLow;

                    tankModules.Add(color, tempTank);
                }
            }
        }

        /// <summary>
        /// Starts the update thread in case it was stopped before
        /// </summary>
        public void StartUpdateThread()
        {
            // Both threads are started together, and only if neither is running. The autofill
            // thread then waits on the tending thread's first cycle.
            if (updateThread != null && !updateThread.IsAlive && inkUpdateThread != null && !inkUpdateThread.IsAlive)
            {
                runUpdateLoop = true;
                updateThread = new Thread(TendingThread);
                inkUpdateThread = new Thread(AutoFillThread);
                updateThread.Start();
                inkUpdateThread.Start();
            }
        }

        /// <summary>
        /// Stops the update thread that is polling the data from the hardware.
        /// </summary>
        public void StopUpdateThread()
        {
            // This only clears the flag. Each loop exits at its next check, which is after its
            // current sleep of about one second plus any board call in progress.
            runUpdateLoop = false;
        }

        /// <summary>
        /// Generates an ink control error
        /// </summary>
        public void GenerateInkControlError()
        {
            runUpdateLoop = false;

            if (VacuumModuleAbsentEvent != null)
            {
                VacuumModuleAbsentEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Generates an ink module error.
        /// </summary>
        public void GenerateInkModuleError()
        {
            runUpdateLoop = false;
            inkModuleError = true;
            
            if (HeaterModuleAbsentEvent != null)
            {
                HeaterModuleAbsentEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the temperature, voltage and ink status data from the heater module.
        /// </summary>
        private bool GetData(ref HeaterData data, ref int failureCount, int failureThreshold)
        {
            try
            {
                lock (inkModuleLock)
                {
                    data = inkModule.GetData();
                }

                // A null reply is turned into a NullReferenceException so it is counted as a
                // failure along the same path as a thrown one. Other exception types are not
                // caught and end the tending thread.
                if (data == null)
                {
                    throw new NullReferenceException();
                }

                return true;
            }
            catch (NullReferenceException)
            {
                failureCount++;

                // The warning is logged only below the threshold. When the threshold is reached,
                // TendingThread logs the error instead.
                if (failureCount < failureThreshold)
                {
                    FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO", 
                        String.Format("WARNING:  Heater module has been absent for {0} cycles.", failureCount),
                        EventLogEntryType.Warning, 0, 0, false));
                }
            }

            return false;
        }

        /// <summary>
        /// Reads all actuator & head voltages from the Carriage Module and adds those values to the head stats.
        /// </summary>
        private bool UpdateVoltages()
        {
            double[] voltages;
            List<double> targetVoltages = new List<double>();
            lock (voltageController.carriageSyncLock)
            {
                voltages = voltageController.GetVoltages();
                targetVoltages = voltageController.GetTargetVoltages();
            }

            if (voltages != null)
            {
                // Heads are matched to readings by their Address, not by list position. Because
                // the loop also stops at voltages.Length, the number of heads examined is capped
                // at the length of the array.
                for (int i = 0; i < headModules.Count && i < voltages.Length; i++)
                {
                    if (voltages.Length > headModules[i].Address)
                    {
                        headModules[i].UpdateVoltage(voltages[headModules[i].Address]);
                    }
                }

                v39voltage = voltages[15];
            }
            else
            {
                return false;
            }

            if (targetVoltages != null)
            {
                // When no target voltages are returned, every head's target is set to 0 instead of
                // keeping its previous value.
                for (int i = 0; i < headModules.Count && i < targetVoltages.Count; i++)
                {
                    headModules[i].TargetVoltage = targetVoltages[headModules[i].Address];
                }
            }
            else
            {
                for (int i = 0; i < headModules.Count; i++)
                {
                    headModules[i].TargetVoltage = 0;
                }
            }

            return true;
        }

        /// <summary>
        /// Read all head temperatures from the Carriage Module and updates the head stats module that stores
        /// the temperature.
        /// </summary>
        private bool UpdateHeadTemperatures()
        {
            double[] temperatures;
            List<int> modifiedHeaterValues = new List<int>();

            double whiteTarget = 45.0;
            double non_whiteTarget = 45.0;

            // whiteTarget ends up as the target of the last head whose name contains "white", and
            // non_whiteTarget as the target of the last other head. Either one stays at 45.0 if no
            // head matches.
            for (int headID = 0; headID < headModules.Count; headID++)
            {
                if (headModules[headID].Name.Contains("white"))
                    whiteTarget = headModules[headID].TargetTemp;
            }

            for (int headID = 0; headID < headModules.Count; headID++)
            {
                if (!headModules[headID].Name.Contains("white"))
                    non_whiteTarget = headModules[headID].TargetTemp;
            }

            lock (voltageController.carriageSyncLock)
            {
                temperatures = voltageController.GetTemperatures();
            }

            if (temperatures != null)
            {
                for (int i = 0; i < headModules.Count && i < temperatures.Length; i++)
                {
                    if (temperatures.Length > headModules[i].Address)
                    {
                        headModules[i].HeadTemp = temperatures[headModules[i].Address];
                    }
                }

                List<double> jetStackTemperatures = GetAverageHeadTemps();

                double cmy_heat = jetStackTemperatures[0];
                double w_heat = jetStackTemperatures[1];

                // This check runs on every successful read, so one of the two events fires on
                // every cycle, not only on a change of state. With delays turned off, Finished
                // always fires.
                if (carriageSettings.DoPrintTempDelays &&
                    (w_heat > whiteTarget + carriageSettings.PrintTempDelayThresholdDegrees
                     || cmy_heat > non_whiteTarget + carriageSettings.PrintTempDelayThresholdDegrees))
                {
                    if (HalfHeadOvertempStartedEvent != null)
                        HalfHeadOvertempStartedEvent(this, EventArgs.Empty);
                }
                else
                {
                    if (HalfHeadOvertempFinishedEvent != null)
                        HalfHeadOvertempFinishedEvent(this, EventArgs.Empty);
                }

                // The averaged temperatures are sent back to the heater module truncated to whole
                // degrees, so 41.8 is sent as 41.
                modifiedHeaterValues.Clear();
                modifiedHeaterValues.Add((int)cmy_heat);
                modifiedHeaterValues.Add((int)w_heat);

                lock (inkModuleLock)
                {
                    inkModule.UpdateHeadTemperatures(modifiedHeaterValues);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the measured temperature of the 1st and 4th jet stacks
        /// as a List of 2 temperatures. 
        /// [0] = CMY jet stack temperature
        /// [1] = White
        /// This is a good overall metric for determing head temperature.
        /// </summary>
        public List<double> GetAverageHeadTemps()
        {
            double stack1_ave = 0;
            double stack4_ave = 0;
            int CMY_count = 0;
            int W_count = 0;
            List<double> ret = new List<double>();

            for (int i = 0; i < headModules.Count; i++)
            {
                ZenlaVoHeadStats stats = headModules[i];

                string name = stats.Name.ToLower();
                // The name is lowercased here, but the grouping elsewhere in this class uses a
                // case-sensitive StartsWith, so a name such as "Cyan1" is CMY here and white
                // elsewhere. Black counts as CMY.
                if (name.Contains("black") || name.Contains("cyan") || name.Contains("yellow") || name.Contains("magenta"))
                {
                    stack1_ave += stats.HeadTemp;
                    CMY_count++;
                }
                else
                {
                    stack4_ave += stats.HeadTemp;
                    W_count++;
                }
            }

            // This is double division, so an empty group gives NaN rather than throwing. A printer
            // with no white heads returns NaN at index 1.
            stack1_ave = stack1_ave / CMY_count;
            stack4_ave = stack4_ave / W_count;


            ret.Add(stack1_ave);
            ret.Add(stack4_ave);
            return ret;

        }


        /// <summary>
        /// Takes data from the heater board and stores the state and temperature of each tank in accordance
        /// to the color of each tank.  The data is stored in the tank modules of each ZenlaVoTankStats module.
        /// </summary>
        /// <param name="data">Data to pull information from</param>
        private void UpdateTankTemperaturesAndInkLevels(HeaterData data)
        {
            // Tanks whose colour is not one of these six names are never updated and keep their
            // previous level and temperature.
            foreach (IrisTank tank in tankModules.Values)
            {
                switch (tank.Color)
                {
                    case "cyan":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.CyanTankInkState;
                        tank.TankTemp = data.CyanTankTemperature;
                        break;
            
                    case "magenta":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.MagentaTankInkState;
                        tank.TankTemp = data.MagentaTankTemperature;
                        break;
                    
                    case "yellow":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.YellowTankInkState;
                        tank.TankTemp = data.YellowTankTemperature;
                        break;

                    case "black":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.BlackTankInkState;
                        tank.TankTemp = data.BlackTankTemperature;
                        break;

                    case "white1":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.WhiteATankInkState;
                        tank.TankTemp = data.WhiteATankTemperature;
                        break;

                    case "white2":
                        tank.InkLevelStatus = (DoubleBoardLib.HeaterDoubleBoard.FloatStatus)data.WhiteBTankInkState;
                        tank.TankTemp = data.WhiteBTankTemperature;
                        break;

                }
            }
        }        

        /// <summary>
        /// Sets the ink out state and cancels all fills and recirculations
        /// on the ink control.
        /// </summary>
        /// <param name="inkOutState">True to ink out, false to be ok</param>
        public void SetInkOutState(bool inkOutState)
        {
            // The fill and recirculation cancels run even when clearing the ink-out state.
            // Clearing the state is also what lets the autofill loop raise InkOutEvent again.
            this.inkOutState = inkOutState;

            lock (inkControlLock)
            {
                inkControl.FillCancelAll();
                inkControl.RecirculateCancelAll();
            }
        }

        /// <summary>
        /// Anything that affects the state of machine hardware inside this loop.
        /// </summary>
        private void TendingThread()
        {
            int tempFailCounter = 0;
            int tempFailThreshold = 3;      // How many cyles we will tolerate bad heater boards.
            int voltageFailCounter = 0;
            int voltageFailThreshold = 3;      // How many cyles we will tolerate bad stand boards.

            bool gotData = false;
            bool heatersWereOff = false;
            HeaterData data = null;

            Exception caughtException = null;

            if (inkModuleError == false)
            {
                WaterPumpsOn();
                HeatersOn();
            }

            while (runUpdateLoop == true)
            {
                // Try to get data through the internal serial port.
                gotData = GetData(ref data, ref tempFailCounter, tempFailThreshold);

                // No data through serial port, sleep for a while.
                if (gotData == false)
                {
                    // With a threshold of 3, failures 1 and 2 log warnings inside GetData and wait
                    // one interval. The third consecutive failure logs the error, raises
                    // HeaterModuleAbsentEvent and ends the loop.
                    if (tempFailCounter >= tempFailThreshold)
                    {
                        runUpdateLoop = false;

                        FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                            string.Format("ERROR:  Heater module has been absent for {0} cycles...shutting down.", tempFailCounter),
                            EventLogEntryType.Error, 0, 0, true));

                        if (HeaterModuleAbsentEvent != null)
                            HeaterModuleAbsentEvent(this, EventArgs.Empty);

                        // Setting inkModuleError makes WaterPumpsOff and HeatersOff after the loop
                        // return early, so no further commands are sent to the absent heater
                        // board.
                        inkModuleError = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(updateThreadLoopInterval);
                        continue;
                    }
                }
                else
                {
                    tempFailCounter = 0;
                }

                // To enable showing temperatures etc. via iConsole
                water0Temp = data.WaterHeater0SetPoint;
                water0OutTemp = data.WaterTank0OutTemperature;    //CMY outtemp; read often 19.0 on half inch board
                water0InTemp = data.WaterTank0InTemperature;      //CMY in temp; read often 19.0 on half inch board

                water1Temp = data.WaterHeater1SetPoint;
                water1OutTemp = data.WaterTank1OutTemperature;    //W out temp;   readOften at -3 on half inch board
                water1InTemp = data.WaterTank1InTemperature;      //W in temp;   readOften at -13 on half inch board

                // Try to get voltage data from the Carriage Module.
                gotData = UpdateVoltages();

                // There was a voltage error.
                if (gotData == false)
                {
                    // voltageFailCounter counts failures from both UpdateVoltages and
                    // UpdateHeadTemperatures. It is reset after a cycle in which both succeed, so
                    // three consecutive failing cycles stop tending.
                    voltageFailCounter++;

                    if (voltageFailCounter >= voltageFailThreshold)
                    {
                        runUpdateLoop = false;

                        FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                            string.Format("ERROR:  Carriage module has been absent for {0} cycles...shutting down.", voltageFailCounter),
                            EventLogEntryType.Error, 0, 0, true));

                        if (CarriageModuleAbsentEvent != null)
                            CarriageModuleAbsentEvent(this, EventArgs.Empty);

                        // A carriage failure also sets inkModuleError. From then on, the heater
                        // commands in this class return without acting until a new instance is
                        // made.
                        inkModuleError = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(updateThreadLoopInterval);
                        continue;
                    }
                }

                // Try to get head temperature from the Carriage Module.
                gotData = UpdateHeadTemperatures();

                // There was a head temperature error.
                if (gotData == false)
                {
                    voltageFailCounter++;

                    if (voltageFailCounter >= voltageFailThreshold)
                    {
                        runUpdateLoop = false;

                        FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                            string.Format("ERROR:  Carriage module has been absent for {0} cycles...shutting down.", voltageFailCounter),
                            EventLogEntryType.Error, 0, 0, true));

                        if (CarriageModuleAbsentEvent != null)
                            CarriageModuleAbsentEvent(this, EventArgs.Empty);

                        inkModuleError = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(updateThreadLoopInterval);
                        continue;
                    }
                }

                voltageFailCounter = 0;

                // Update last tank temperatures and ink levels of all tanks.
                UpdateTankTemperaturesAndInkLevels(data);

                // Ok to start polling data one more time for updating ink level and vacuum data
                inkPollingStart.Set();

                // Ok to let Tank module display tank data.
                tankDataUpdated.Set();

                // A reset request switches the heaters on during the same cycle and marks
                // heatersWereOff. The next cycle then calls HeatersOn a second time and clears the
                // mark. A request made during cycle N therefore sends HeatersOn in cycles N and
                // N+1.
                if (heatersWereOff == true)
                {
                    HeatersOn();
                    heatersWereOff = false;
                }

                if (resetHeaterBoard == true)
                {
                    HeatersOn();
                    resetHeaterBoard = false;
                    heatersWereOff = true;
                }

				// Fire event to UI
				if (TendingValuesUpdatedEvent != null)
				    TendingValuesUpdatedEvent(this, new IrisBootloaderInkModule.DataUpdatedEventArgs(data));

                // Sleep until the next loop
                Thread.Sleep(updateThreadLoopInterval);
                
            }

            // These run on every way out of the loop. They only reach the board when
            // inkModuleError is still false.
            WaterPumpsOff();
            HeatersOff();


            // caughtException is never assigned in this method, so this throw is not reached.
            if (caughtException != null)
            {
                throw caughtException;
            }
        }

        public T1000BulkInkSensor.SensorData GetBulkInkSensorData()
        {
            if(bulkInkSensor != null)
                return bulkInkSensor.GetSensorData();
            return null;
        }


        /// <summary>
        /// Sets light state on the carriage tower and fires the valves on and off to
        /// fill the tanks.
        /// </summary>
        private void AutoFillThread()
        {
            TimeSpan fillDuration = TimeSpan.FromMilliseconds(750);
            TimeSpan fillDurationForWhite = TimeSpan.FromSeconds(1.5);
            TimeSpan lowInkInterval = TimeSpan.FromSeconds(2.0);
            TimeSpan lowInkLimit = TimeSpan.FromSeconds(60.0);
            TimeSpan interval = TimeSpan.FromSeconds(1);
            DateTime lastTimeInkOutSet = DateTime.Now;

            List<string> autoFillQueue = new List<string>();
            Dictionary<string, DateTime> tankLowInkStartTimes = new Dictionary<string, DateTime>();
            Exception caughtException = null;
            int pumpFailCounter = 0;
            int pumpFailThreshold = 2;
            int fillStatus;
            double vacuumMax;
            double vacuumMin;

            // Wait until hardware polled at least one time, before we hassle with data.
            while (inkPollingStart.WaitOne(TimeSpan.FromSeconds(1), true) == false)
            {
                if (!runUpdateLoop)
                {
                    break;
                }
            }

            while (runUpdateLoop == true)
            {
                // Get min & max pressure readings or set pump shut down state.
                inkControl.GetBoardPressureAndShutdown(out vacuumMax, out vacuumMin, out fillStatus);

                // Test for error with the ink control board.
                if (fillStatus == 1)
                {
                    // Only generate error with this many cycles with a pump error.
                    if (pumpFailCounter >= pumpFailThreshold)
                    {
                        if (PumpShutdownEvent != null)
                        {
                            PumpShutdownEvent(this, EventArgs.Empty);
                        }
                        // This break ends only the autofill loop. runUpdateLoop is left as it is,
                        // so the tending thread keeps polling.
                        break;
                    }
                    else
                    {
                        // I know, I know - should avoid coding exceptions as a normal flow of code statement,
                        // but this hides from the user the glitches in sensor error reading that occasionally
                        // plague the guys.  
                        pumpFailCounter++;
                    }
                }
                else
                {
                    pumpFailCounter = 0;
                }

                // An absent vacuum board is reported on the first occurrence with no retry, and
                // this ends the autofill loop.
                if (fillStatus == 2)
                {
                    if (VacuumModuleAbsentEvent != null)
                    {
                        VacuumModuleAbsentEvent(this, EventArgs.Empty);
                    }
                    break;
                }

                if (autofillEnabled == true)
                {
                    // tankDataUpdated is an AutoResetEvent, so each completed tending cycle
                    // releases this block only once. That keeps the fill queue working on fresh
                    // tank data. If no cycle finishes within one second, this pass skips filling
                    // and still processes the head events below.
                    if (tankDataUpdated.WaitOne(interval, false) == true)
                    {
                        // Search tank modules for low ink and if it's not in the filling queue,
                        // then add it to the queue.
                        foreach (IrisTank tank in tankModules.Values)
                        {
                            // If tank is low
                            if (tank.LowInkDuration >= lowInkInterval)
                            {
                                if (!autoFillQueue.Contains(tank.Color))
                                {
                                    autoFillQueue.Add(tank.Color);
                                }
                            }
                            // No low ink for this tank, see if it was in the queue.  If so
                            // remove it.
                            else if (tank.InkLevelStatus == DoubleBoardLib.HeaterDoubleBoard.FloatStatus.Ok)
                            {
                                if (autoFillQueue.Contains(tank.Color))
                                {
                                    autoFillQueue.RemoveAll(s => s == tank.Color);
                                    // The fill started for this tank is cancelled as soon as its
                                    // float reads Ok, so the full pulse need not run out.
                                    inkControl.FillCancel(tank.Color);
                                }
                            }
                        }

                        // If any tank is in the queue, start the fill cycle if it isn't already.
                        if (autoFillQueue.Count > 0)
                        {
                            // Only the head of the queue gets a fill on each fresh-data pass.
                            // White gets 1.5 s and other colours get 750 ms. The entry is removed
                            // once its fill has started, and it is queued again on a later pass if
                            // the tank is still low. Three low tanks are therefore served one per
                            // pass in queue order.
                            if (autoFillQueue[0].Contains("white"))
                            {
                                inkControl.Fill(autoFillQueue[0], fillDurationForWhite);
                            }
                            else
                            {
                                inkControl.Fill(autoFillQueue[0], fillDuration);
                            }

                            autoFillQueue.RemoveAt(0);
                        }
                    }
                }

                // The head events and ink-out checks run under inkControlLock so that
                // SetInkOutState cannot cancel fills halfway through a pass.
                lock (inkControlLock)
                {
                    bool gotErrors;

                    foreach (IrisTank tank in tankModules.Values)
                    {
                        // Process headValveEvents.
                        gotErrors = inkControl.ProcessHeadEvents(tank.Color);

                        if (gotErrors == true)
                        {
                            GenerateInkControlError();
                            // GenerateInkControlError clears runUpdateLoop, so this break is
                            // followed by both loops ending. inkModuleError is not set, so the
                            // heater shutdown calls at the end of the tending thread still reach
                            // the board.
                            break;
                        }

                        // Status to log periodically about low ink duration.
                        if (tank.LowInkDuration > lowInkLimit)
                        {
                            string durationString = string.Format("{0:D2}:{1:D2}.{2:D2}",
                                tank.LowInkDuration.Hours,
                                tank.LowInkDuration.Minutes,
                                tank.LowInkDuration.Seconds);

                            if (tankLowInkStartTimes.ContainsKey(tank.Color) &&
                               DateTime.Now - tankLowInkStartTimes[tank.Color] > lowInkLimit)
                            {

                                FireLogEvent(new VeltaDex.Global.LogEventArgs("VELVOVO",
                                    string.Format("WARNING:  Tank {0}'s ink has been low for {1}.",
                                    tank.Color, durationString), EventLogEntryType.Warning, 0, 0, true));
                            }

                            tankLowInkStartTimes[tank.Color] = DateTime.Now;
                        }

                        // Ctr shutdown if there is too much low ink detected.
                        if (inkOutState == false && tank.LowInkDuration > carriageSettings.InkOutInterval
                            && (DateTime.Now - lastTimeInkOutSet > carriageSettings.InkOutInterval))
                        {
                            inkOutState = true;
                            lastTimeInkOutSet = DateTime.Now;

                            if (InkOutEvent != null)
                                InkOutEvent(this, new TendingInkOutEventArgs(tank.Color, tank.LowInkDuration));
                        }
                    }
                }

                if (InkValuesUpdatedEvent != null)
                    InkValuesUpdatedEvent(null, new InkValuesUpdatedEventArgs(vacuumMax, vacuumMin));

                Thread.Sleep(updateThreadLoopInterval);
            }

            if (caughtException != null)
            {
                throw caughtException;
            }
        }
        
        /// <summary>
        /// Turns the water pump on
        /// </summary>
        public void WaterPumpsOn()
        {
            // The fan is switched only after the pump command succeeds. A pump failure raises the
            // module error and leaves the fan alone.
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOnWaterPump();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOnFan();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Turns the water pump off
        /// </summary>
        public void WaterPumpsOff()
        {
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOffWaterPump();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOffFan();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Turns the heaters on
        /// </summary>
        public void HeatersOn()
        {
            bool gotErrors = false;

            // Once the module error is set, every heater and pump command in this class does
            // nothing.
            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOnHeaters();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Turns the heaters off
        /// </summary>
        public void HeatersOff()
        {
            bool gotErrors = false;

            if (inkModuleError == true)
            {
                return;
            }

            lock (inkModuleLock)
            {
                gotErrors = inkModule.TurnOffHeaters();
            }

            if (gotErrors == true)
            {
                GenerateInkModuleError();
            }
        }

        /// <summary>
        /// Returns a flag saying if the head temperatures are valid.
        /// </summary>
        /// <returns>True if head temperatures are good.</returns>
        public bool HeadsAreAtTemp()
        {
            // TrueForAll returns true for an empty list, so a carriage with no heads counts as at
            // temperature. TanksAreAtTemp does the same when there are no tanks.
            return headModules.TrueForAll(headStats => headStats.IsAtTemp);
        }

        /// <summary>
        /// Checks the tank modules to see if the temperature is valid.
        /// </summary>
        /// <returns>True if tank temperatures are good.</returns>
        public bool TanksAreAtTemp()
        {
            foreach (IrisTank tank in tankModules.Values)
            {
                if (!tank.IsAtTemp)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts recirculating the white inks
        /// </summary>
        public void StartEmptyingWhite()
        {
        }

        /// <summary>
        /// Cancels recirculation of ink
        /// </summary>
        public void CancelEmptyingWhite()
        {
        }

        /// <summary>
        /// Starts recirculating both white inks for the given duration.
        /// </summary>
        public void RecirculateEnable(TimeSpan recirculateDuration)
        {
            // This method sets the two white tanks by name and does not check whether a tank with
            // either name exists.
            inkControl.Recirculate("white1", recirculateDuration);
            inkControl.Recirculate("white2", recirculateDuration);
        }


        /// <summary>
        /// Finds a head stat object in the m_ZenlaVoHeadStats member of this class.
        /// </summary>
        /// <param name="address">The address of the head mounted on the carriage.</param>
        /// <returns>Null or the found head.</returns>
        public ZenlaVoHeadStats GetHeadStatsAtAddress(int address)
        {
            int index = -1;

            // Find the head.
            index = headModules.FindIndex(stats => (stats.Address == address));

            // If found, return a copy.
            if (index > -1)
            {
                return headModules[index].GetCopy();
            }

            return null;
        }

        /// <summary>
        /// Given a tank's color as a key in the dictionary, returns a copy of the
        /// tank's stats.
        /// </summary>
        /// <param name="color">Color of the tank to return.</param>
        /// <returns>The requested tank or null</returns>
        public IrisTank GetTankStatsAtColor(string color)
        {
            IrisTank tempTank = null;
            if (tankModules.ContainsKey(color))
            {
                tempTank = tankModules[color].GetCopy();
            }

            return tempTank;
        }

        /// <summary>
        /// Gets a copy of the list of head modules.
        /// </summary>
        public List<ZenlaVoHeadStats> HeadModules
        {
            get
            {
                // Each element is copied, so changes made by callers never reach the lists used by
                // the threads.
                List<ZenlaVoHeadStats> copy = new List<ZenlaVoHeadStats>();

                foreach (ZenlaVoHeadStats stats in headModules)
                {
                    copy.Add(stats.GetCopy());
                }

                return copy;
            }
        }

        /// <summary>
        /// Gets a copy of the dictionary of tank modules.
        /// </summary>
        public Dictionary<string, IrisTank> TankModules
        {
            get
            {
                Dictionary<string, IrisTank> copy = new Dictionary<string, IrisTank>();

                foreach (string color in tankModules.Keys)
                {
                    copy.Add(color, tankModules[color].GetCopy());
                }

                return copy;
            }
        }

        /// <summary>
        /// Gets the ink control object.
        /// </summary>
        public T1000InkControl InkControl
        {
            get
            {
                return inkControl;
            }
        }

        /// <summary>
        /// Gets the heater control object.
        /// </summary>
        public T1000HeaterControl HeaterControl
        {
            get
            {
                return inkModule;
            }
        }

        /// <summary>
        /// Turn Autofill on or off
        /// </summary>
        public bool AutoFillEnabled
        {
            get { return autofillEnabled; }
            // The autofill loop reads this flag on every pass, so a change takes effect within one
            // cycle without a restart.
            set { autofillEnabled = value; }
        }


        /// <summary>
        /// to enable reading temps for iConsole
        /// </summary>
        public double Water0Temp
        {
            get { return water0Temp; }

        }

        /// <summary>
        /// Water 0 inlet temperature
        /// </summary>
        public double Water0InTemp
        {
            get { return water0InTemp; }
        }
        /// <summary>
        /// Water 0 outlet temperature
        /// </summary>
        public double Water0OutTemp
        {
            get { return water0OutTemp; }
        }
        /// <summary>
        /// Water1Temp
        /// </summary>
        public double Water1Temp
        {
            get { return water1Temp; }
        }
        /// <summary>
        /// Water 1 inlet temperature
        /// </summary>
        public double Water1InTemp
        {
            get { return water1InTemp; }
        }
        /// <summary>
        /// Water 1 outlet temperature
        /// </summary>
        public double Water1OutTemp
        {
            get { return water1OutTemp; }
        }

        /// <summary>
        /// Read back the V39 heater supply voltage
        /// </summary>
        public double V39Voltage
        {
            get { return v39voltage; }
        }

        /// <summary>
        /// Public flags 
        /// </summary>
        public bool HeadsAreIdle
        {
            get { return headsIdle; }
        }
        /// <summary>
        /// True when the heads have been cooled and the pumps and fans are off.
        /// </summary>
        public bool HeadsAreCooled
        {
            get { return headsCooled; }
        }
        /// <summary>
        /// True when the tanks are set to their idle temperature.
        /// </summary>
        public bool TanksAreIdle
        {
            get { return tanksIdle; }
        }

        /// <summary>
        /// Requests that the heaters be switched on again during the next tending cycle.
        /// </summary>
        public bool ResetHeaterBoard
        {
            // The request is handled by the tending thread on its next complete cycle. See the
            // heatersWereOff handling there.
            set { resetHeaterBoard = value; }
        }
    }
}
