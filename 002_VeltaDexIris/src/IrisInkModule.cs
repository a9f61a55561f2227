/*
 * Drives the ink module board through the transport base class. The constructor fills in missing
 * run cycles and converts the XML settings into internal PID settings. Init sends the heater and
 * supply configuration once. After that, callers either change the stored copy and resend it with
 * Reload, or send an altered clone for a temporary target. Output and enable requests switch
 * heaters and pumps. Head temperatures supplied from outside are kept as ADC counts under a lock
 * and sent with each GetData request.
 */
using System;
using System.Collections.Generic;
using VeltaDex.USB;
using TemperatureResistanceLookup = DoubleBoardLib.TemperatureResistanceLookup;

namespace VeltaDex.Iris
{
    public class IrisInkModule : VeltaDex.USB.XpressTransportDevice, IDisposable
    {
        /// <summary>
        /// Every UpdateHeadTemperatures overload requires exactly this many values, and GetData
        /// relies on it to index Temp0 and Temp1.
        /// </summary>
        private const int headTempCount = 2;
        /// <summary>
        /// Substituted by the constructor when a configured heater RunCycle is zero or negative.
        /// </summary>
        private const int runCycleDefaultHeater = 100;
        /// <summary>
        /// Substituted by the constructor when a configured supply RunCycle is zero or negative.
        /// </summary>
        private const int runCycleDefaultSupply = 500;
        /// <summary>
        /// Passed into the runCycle parameter of both config senders, and it ends up in each
        /// request's HeaterCutoff field.
        /// </summary>
        private const int heaterCutOff = 314;
        /// <summary>
        /// Stored targets live here and are what Reload resends; the temporary setters work on
        /// clones of it.
        /// </summary>
        private InternalInkModuleSettings settings;
        /// <summary>
        /// Holds head temperatures as ADC counts, which the degree overloads convert into before
        /// storing them.
        /// </summary>
        private List<short> headTemps;
        
        public class DataUpdatedEventArgs : EventArgs
        {
            public DataUpdatedEventArgs(IMGetDataResponse data)
            {
                this.data = data;
            }

            private IMGetDataResponse data;
            public IMGetDataResponse Data
            {
                get { return this.data; }
            }
        }

        public delegate void DataUpdatedEventHandler(Object sender, DataUpdatedEventArgs e);
        public event DataUpdatedEventHandler DataUpdatedEvent;
        /// <summary>
        /// The null check skips raising the event when no handler is attached.
        /// </summary>
        private void FireDataUpdatedEvent(IMGetDataResponse data)
        {
            if (DataUpdatedEvent != null) { DataUpdatedEvent(this, new DataUpdatedEventArgs(data)); }
        }

        /// <summary>
        /// Serializes replacement of headTemps against GetData reading it.
        /// </summary>
        private object temperatureSyncLock = new object();

        /// <summary>
        /// Defaults are written into the caller's inkSettings object itself, so the caller sees the
        /// replaced run cycles.
        /// </summary>
        public IrisInkModule(InkModuleSettings inkSettings)
        {
            settings = new InternalInkModuleSettings();
            if (inkSettings.HeaterSettings.Heater0.RunCycle <= 0) { inkSettings.HeaterSettings.Heater0.RunCycle = runCycleDefaultHeater; }
            if (inkSettings.HeaterSettings.Heater1.RunCycle <= 0) { inkSettings.HeaterSettings.Heater1.RunCycle = runCycleDefaultHeater; }
            if (inkSettings.HeaterSettings.Heater2.RunCycle <= 0) { inkSettings.HeaterSettings.Heater2.RunCycle = runCycleDefaultHeater; }
            if (inkSettings.SupplySettings.Supply0.Settings.RunCycle <= 0) { inkSettings.SupplySettings.Supply0.Settings.RunCycle = runCycleDefaultSupply; }
            if (inkSettings.SupplySettings.Supply1.Settings.RunCycle <= 0) { inkSettings.SupplySettings.Supply1.Settings.RunCycle = runCycleDefaultSupply; }

            // Each cast goes through PIDSettingsElement's PIDSetting operator, which copies the
            // fields with the target still in degrees.
            this.settings.HeaterSettings.Heater0 = (PIDSetting)inkSettings.HeaterSettings.Heater0;
            this.settings.HeaterSettings.Heater1 = (PIDSetting)inkSettings.HeaterSettings.Heater1;
            this.settings.HeaterSettings.Heater2 = (PIDSetting)inkSettings.HeaterSettings.Heater2;
            this.settings.SupplySettings.Supply0Offset = inkSettings.SupplySettings.Supply0.SupplyHeaterOffset;
            this.settings.SupplySettings.Supply1Offset = inkSettings.SupplySettings.Supply1.SupplyHeaterOffset;
            this.settings.SupplySettings.Supply0 = (PIDSetting)inkSettings.SupplySettings.Supply0.Settings;
            this.settings.SupplySettings.Supply1 = (PIDSetting)inkSettings.SupplySettings.Supply1.Settings;

            // Seeded with two entries so GetData's count check passes before any
            // UpdateHeadTemperatures call.
            this.headTemps = new List<short>();
            this.headTemps.Add(30);
            this.headTemps.Add(30);
        }
          
        #region IDisposable Members

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IDisposable
        /// reference; it forwards to the base Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// The initialized flag stops a second Init from reopening or resending. On the first call,
        /// the heater configuration is sent before the supply configuration, once base.Init
        /// returns.
        /// </summary>
        public override void Init(string deviceIdString)
        {
            if (!this.initialized)
            {
                base.Init(deviceIdString);
                this.SetHeaterConfig(heaterCutOff, this.settings.HeaterSettings);
                this.SetSupplyConfig(heaterCutOff, this.settings.SupplySettings);
            }
        }

        /// <summary>
        /// Unlike the constructor, this does not replace zero or negative run cycles. The new
        /// values are stored and then pushed to the board through Reload.
        /// </summary>
        public void UpdateSettings(InkModuleSettings inkSettings)
        {
            this.settings.HeaterSettings.Heater0 = (PIDSetting)inkSettings.HeaterSettings.Heater0;
            this.settings.HeaterSettings.Heater1 = (PIDSetting)inkSettings.HeaterSettings.Heater1;
            this.settings.HeaterSettings.Heater2 = (PIDSetting)inkSettings.HeaterSettings.Heater2;
            this.settings.SupplySettings.Supply0Offset = inkSettings.SupplySettings.Supply0.SupplyHeaterOffset;
            this.settings.SupplySettings.Supply1Offset = inkSettings.SupplySettings.Supply1.SupplyHeaterOffset;
            this.settings.SupplySettings.Supply0 = (PIDSetting)inkSettings.SupplySettings.Supply0.Settings;
            this.settings.SupplySettings.Supply1 = (PIDSetting)inkSettings.SupplySettings.Supply1.Settings;
            this.Reload();
        }

        /// <summary>
        /// Turns on the ink heater and water heater 0 and leaves water heater 1 off; the response
        /// is returned to the caller as received.
        /// </summary>
        public IMSetEnableResponse EnableHeaters()
        {

            IMSetEnableRequest msg = new IMSetEnableRequest();
            msg.InkHeaterEnable = 1;
            msg.WaterHeater0Enable = 1;
            msg.WaterHeater1Enable = 0;
            IMSetEnableResponse response = (IMSetEnableResponse)SendReceiveMessage(msg, typeof(IMSetEnableResponse));
            return response;
        }

        /// <summary>
        /// Sends a zero enable flag for all three heaters.
        /// </summary>
        public IMSetEnableResponse DisableHeaters()
        {
            IMSetEnableRequest msg = new IMSetEnableRequest();
            msg.InkHeaterEnable = 0;
            msg.WaterHeater0Enable = 0;
            msg.WaterHeater1Enable = 0;
            IMSetEnableResponse response = (IMSetEnableResponse)SendReceiveMessage(msg, typeof(IMSetEnableResponse));
            return response;
        }

        /// <summary>
        /// Heater numbers share output indices in pairs: 0 and 1 map to index 0, 2 and 3 to 1, 4
        /// and 5 to 2. For example, heater 3 sets Index 1. The range check runs first, so the
        /// switch always assigns an index.
        /// </summary>
        public void TurnOnHeater(int heaterNumber)
        {
            if (heaterNumber < 0 || heaterNumber > 5) { throw new InkModuleException("Heater number must be between 0 and 5."); }
            IMSetOutputRequest msg = new IMSetOutputRequest();
            switch (heaterNumber)
            {
                case 0:
                case 1:
                    msg.Index = 0;
                    break;
                case 2:
                case 3:
                    msg.Index = 1;
                    break;
                case 4:
                case 5:
                    msg.Index = 2;
                    break;
            }
            msg.Output = 1;
            IMSetOutputResponse response = (IMSetOutputResponse)SendReceiveMessage(msg, typeof(IMSetOutputResponse));
        }

        /// <summary>
        /// Uses the same pairwise mapping as TurnOnHeater, but sets Output to 0.
        /// </summary>
        public void TurnOffHeater(int heaterNumber)
        {
            if (heaterNumber < 0 || heaterNumber > 5) { throw new InkModuleException("Heater number must be between 0 and 5."); }
            IMSetOutputRequest msg = new IMSetOutputRequest();
            switch (heaterNumber)
            {
                case 0:
                case 1:
                    msg.Index = 0;
                    break;
                case 2:
                case 3:
                    msg.Index = 1;
                    break;
                case 4:
                case 5:
                    msg.Index = 2;
                    break;
            }
            msg.Output = 0;
            IMSetOutputResponse response = (IMSetOutputResponse)SendReceiveMessage(msg, typeof(IMSetOutputResponse));
        }

        /// <summary>
        /// Works on a clone, so the stored Heater0 target is untouched. The next Reload,
        /// UpdateSettings or SetTankTemps call sends the stored target again.
        /// </summary>
        public void SetTemporaryTankTemps(double targetDegrees)
        {
            InternalHeaterSettings settingsCopy = this.settings.HeaterSettings.Clone();
            settingsCopy.Heater0.TargetDegrees = targetDegrees;
            this.SetHeaterConfig(heaterCutOff, settingsCopy);
        }

        /// <summary>
        /// Changes both supply targets on a clone only. SetSupplyConfig then adds the offset
        /// adjustment to the clone's targets before sending.
        /// </summary>
        public void SetTemporaryHeadTemps(double targetDegrees)
        {
            InternalSupplySettings settingsCopy = this.settings.SupplySettings.Clone();
            settingsCopy.Supply0.TargetDegrees = targetDegrees;
            settingsCopy.Supply1.TargetDegrees = targetDegrees;
            this.SetSupplyConfig(heaterCutOff, settingsCopy);
        }

        /// <summary>
        /// Changes the stored target, and Reload resends both the heater and supply configuration,
        /// not just the heater one.
        /// </summary>
        public void SetTankTemps(double targetDegrees)
        {
            this.settings.HeaterSettings.Heater0.TargetDegrees = targetDegrees;
            this.Reload();
        }

        /// <summary>
        /// Both supply targets get the same value; the per-supply offsets are still applied in
        /// SetSupplyConfig.
        /// </summary>
        public void SetHeadTemps(double targetDegrees)
        {
            this.settings.SupplySettings.Supply0.TargetDegrees = targetDegrees;
            this.settings.SupplySettings.Supply1.TargetDegrees = targetDegrees;
            this.Reload();
        }

        /// <summary>
        /// Sends only Heater0 to Heater2 together with the cutoff value taken from runCycle; every
        /// shown caller passes heaterCutOff.
        /// </summary>
        private IMHeaterConfigResponse SetHeaterConfig(short runCycle, InternalHeaterSettings heaterSettings)
        {
            IMSetHeaterConfigRequest msg = new IMSetHeaterConfigRequest();
            msg.HeaterCutoff = runCycle;
            msg.Heater0 = heaterSettings.Heater0;
            msg.Heater1 = heaterSettings.Heater1;
            msg.Heater2 = heaterSettings.Heater2;
            IMHeaterConfigResponse response = (IMHeaterConfigResponse)SendReceiveMessage(msg, typeof(IMHeaterConfigResponse));
            return response;
        }

        /// <summary>
        /// Reads back the heater configuration with an empty request; the reply type is the same
        /// one SetHeaterConfig receives.
        /// </summary>
        private IMHeaterConfigResponse GetHeaterConfig()
        {
            IMGetHeaterConfigRequest msg = new IMGetHeaterConfigRequest();
            IMHeaterConfigResponse response = (IMHeaterConfigResponse)SendReceiveMessage(msg, typeof(IMHeaterConfigResponse));
            return response;
        }

        /// <summary>
        /// The target sent is the configured target plus an adjustment looked up from that target
        /// and the supply's offset. For example, if GetOffsetTemperature returned 1.5 for a 40
        /// degree target, the request would carry 41.5.
        /// </summary>
        private IMSupplyConfigResponse SetSupplyConfig(short runCycle, InternalSupplySettings supplySettings)
        {
            IMSetSupplyConfigRequest msg = new IMSetSupplyConfigRequest();
            // Both adjustments are computed before the message fields are assigned, so each one is
            // based on the target as passed in.
            double adjusted0 = TemperatureResistanceLookup.GetOffsetTemperature(supplySettings.Supply0.TargetDegrees, supplySettings.Supply0Offset);
            double adjusted1 = TemperatureResistanceLookup.GetOffsetTemperature(supplySettings.Supply1.TargetDegrees, supplySettings.Supply1Offset);

            msg.Supply0HeaterOffset = supplySettings.Supply0Offset;
            msg.Supply0 = supplySettings.Supply0;
            
            msg.Supply0.TargetDegrees += adjusted0;
            msg.Supply1HeaterOffset = supplySettings.Supply1Offset;
            msg.Supply1 = supplySettings.Supply1;
            msg.Supply1.TargetDegrees += adjusted1;
            IMSupplyConfigResponse response = (IMSupplyConfigResponse)SendReceiveMessage(msg, typeof(IMSupplyConfigResponse));

            return response;
        }

        /// <summary>
        /// Reads back the supply configuration with an empty request, using the same reply type as
        /// SetSupplyConfig.
        /// </summary>
        private IMSupplyConfigResponse GetSupplyConfig()
        {
            IMGetSupplyConfigRequest msg = new IMGetSupplyConfigRequest();
            IMSupplyConfigResponse response = (IMSupplyConfigResponse)SendReceiveMessage(msg, typeof(IMSupplyConfigResponse));
            return response;
        }

        /// <summary>
        /// Pumps use the same output request as the heaters, at indices 3 and 4, just after heater
        /// indices 0 to 2.
        /// </summary>
        public void TurnOnPump(int pumpNumber)
        {
            if (pumpNumber < 0 || pumpNumber > 1) { throw new InkModuleException("Pump number must be 0 or 1."); }
            IMSetOutputRequest msg = new IMSetOutputRequest();
            switch (pumpNumber)
            {
                case 0:
                    msg.Index = 3;
                    break;
                case 1:
                    msg.Index = 4;
                    break;
            }
            msg.Output = 1;
            IMSetOutputResponse response = (IMSetOutputResponse)SendReceiveMessage(msg, typeof(IMSetOutputResponse));
        }

        /// <summary>
        /// Uses the same index mapping as TurnOnPump, but sets Output to 0.
        /// </summary>
        public void TurnOffPump(int pumpNumber)
        {
            if (pumpNumber < 0 || pumpNumber > 1) { throw new InkModuleException("Pump number must be 0 or 1."); }
            IMSetOutputRequest msg = new IMSetOutputRequest();
            switch (pumpNumber)
            {
                case 0:
                    msg.Index = 3;
                    break;
                case 1:
                    msg.Index = 4;
                    break;
            }
            msg.Output = 0;
            IMSetOutputResponse response = (IMSetOutputResponse)SendReceiveMessage(msg, typeof(IMSetOutputResponse));
        }

        /// <summary>
        /// Sends a single byte count; the same reply type is used by GetFilterCount.
        /// </summary>
        private IMFilterCountResponse SetFilterCount(byte filterCount)
        {
            IMSetFilterCountRequest msg = new IMSetFilterCountRequest();
            msg.FilterCount = filterCount;
            IMFilterCountResponse response = (IMFilterCountResponse)SendReceiveMessage(msg, typeof(IMFilterCountResponse));
            return response;
        }

        private IMFilterCountResponse GetFilterCount()
        {
            IMGetFilterCountRequest msg = new IMGetFilterCountRequest();
            IMFilterCountResponse response = (IMFilterCountResponse)SendReceiveMessage(msg, typeof(IMFilterCountResponse));
            return response;
        }

        /// <summary>
        /// The list is replaced only when the input is non-null and holds exactly two values;
        /// otherwise the previous counts are kept and nothing is reported.
        /// </summary>
        public void UpdateHeadTemperatures(List<short> tempListADC)
        {
            lock (this.temperatureSyncLock)
            {
                if (tempListADC != null && tempListADC.Count == headTempCount)
                {
                    this.headTemps.Clear();
                    this.headTemps.AddRange(tempListADC);
                }
            }
        }

        /// <summary>
        /// Array form of the ADC overload, with the same null and length rule.
        /// </summary>
        public void UpdateHeadTemperatures(short[] tempListADC)
        {
            lock (this.temperatureSyncLock)
            {
                if (tempListADC != null && tempListADC.Length == headTempCount)
                {
                    this.headTemps.Clear();
                    this.headTemps.AddRange(tempListADC);
                }
            }
        }

        /// <summary>
        /// Each degree value is truncated to int before being converted to a count. For example,
        /// 37.9 becomes TemperatureToCount(37), and the result is narrowed to short.
        /// </summary>
        public void UpdateHeadTemperatures(List<double> tempListDegrees)
        {
            lock (this.temperatureSyncLock)
            {
                if (tempListDegrees != null && tempListDegrees.Count == headTempCount)
                {
                    this.headTemps.Clear();
                    for (int i = 0; i < tempListDegrees.Count; i++)
                    {
                        // headTemps was already cleared above, so an exception during conversion
                        // would leave it short and make GetData throw.
                        this.headTemps.Add((short)TemperatureResistanceLookup.TemperatureToCount((int)tempListDegrees[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Array form of the degree overload, with the same conversion and length rule.
        /// </summary>
        public void UpdateHeadTemperatures(double[] tempListDegrees)
        {
            lock (this.temperatureSyncLock)
            {
                if (tempListDegrees != null && tempListDegrees.Length == headTempCount)
                {
                    this.headTemps.Clear();
                    for (int i = 0; i < tempListDegrees.Length; i++)
                    {
                        this.headTemps.Add((short)TemperatureResistanceLookup.TemperatureToCount((int)tempListDegrees[i]));
                    }
                }
            }
        }

        /// <summary>
        /// The lock is held for the whole send and receive, so an UpdateHeadTemperatures call waits
        /// until the reply arrives.
        /// </summary>
        public IMGetDataResponse GetData()
        {
            lock (this.temperatureSyncLock)
            {
                // The update overloads enforce the count, so this check mainly guards against the
                // list having been left partly filled.
                if (this.headTemps == null || this.headTemps.Count != headTempCount) { throw new InkModuleException(String.Format("Head temperature list must have exactly {0} entries.", headTempCount)); }

                IMGetDataRequest msg = new IMGetDataRequest();
                msg.Temp0 = this.headTemps[0];
                msg.Temp1 = this.headTemps[1];
                IMGetDataResponse response = (IMGetDataResponse)SendReceiveMessage(msg, typeof(IMGetDataResponse));

                return response;
            }
        }

        /// <summary>
        /// Sends the stored heater configuration first, then the stored supply configuration, each
        /// with heaterCutOff.
        /// </summary>
        public void Reload()
        {
            this.SetHeaterConfig(heaterCutOff, this.settings.HeaterSettings);
            this.SetSupplyConfig(heaterCutOff, this.settings.SupplySettings);
        }

        /// <summary>
        /// Clone copies each PIDSetting through its own Clone, which lets SetTemporaryTankTemps
        /// change a target without touching the stored settings.
        /// </summary>
        internal class InternalHeaterSettings
        {
            public PIDSetting Heater0;
            public PIDSetting Heater1;
            public PIDSetting Heater2;

            public InternalHeaterSettings Clone()
            {
                return new InternalHeaterSettings()
                {
                    Heater0 = this.Heater0.Clone(),
                    Heater1 = this.Heater1.Clone(),
                    Heater2 = this.Heater2.Clone()
                };
            }
        }
        /// <summary>
        /// The offsets are plain value copies; the PID settings are copied through Clone.
        /// </summary>
        internal class InternalSupplySettings
        {
            public short Supply0Offset;
            public short Supply1Offset;
            public PIDSetting Supply0;
            public PIDSetting Supply1;
            public InternalSupplySettings Clone()
            {
                return new InternalSupplySettings()
                {
                    Supply0Offset = this.Supply0Offset,
                    Supply0 = this.Supply0.Clone(),
                    Supply1Offset = this.Supply1Offset,
                    Supply1 = this.Supply1.Clone()
                };
            }
        }

        /// <summary>
        /// The constructor creates both containers so that IrisInkModule's constructor can assign
        /// their fields directly; the PID fields stay null until then.
        /// </summary>
        internal class InternalInkModuleSettings
        {
            public InternalHeaterSettings HeaterSettings;
            public InternalSupplySettings SupplySettings;

            public InternalInkModuleSettings()
            {
                this.HeaterSettings = new InternalHeaterSettings();
                this.SupplySettings = new InternalSupplySettings();
            }
        }
    }
}
