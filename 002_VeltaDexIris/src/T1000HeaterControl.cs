using System;
using System.Collections.Generic;
using DoubleBoardLib;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The T1000 heater board as the tending loop uses it. It keeps the heater and supply configs
    /// built from InkModuleSettings (Heater0/1 = colour/white ink tanks, Heater2/3 = colour/white
    /// water heaters, Supply0/1 = colour/white heads) and the last head temperatures, which travel
    /// to the board inside every data request. Every bool result keeps the board's convention:
    /// true means the board did not answer.
    /// </summary>
    public class T1000HeaterControl : HeaterDoubleBoard
    {
        private HeaterConfig heaterConfig;
        private SupplyConfig supplyConfig;
        /// <summary>
        /// Colour and white head temperatures in degrees, sent with the next GetData.
        /// </summary>
        private List<int> headTemps;
        private object temperatureSyncLock = new object();

        /// <summary>
        /// Targets are converted to counts here; the caller's settings object is not kept.
        /// </summary>
        public T1000HeaterControl(InkModuleSettings inkSettings)
        {
            heaterConfig = new HeaterConfig(heaterCutOffLimit,
                (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater0,
                (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater1,
                (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater2,
                (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater3);
            supplyConfig = new SupplyConfig(
                inkSettings.SupplySettings.Supply0.SupplyHeaterOffset,
                (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply0.Settings,
                inkSettings.SupplySettings.Supply1.SupplyHeaterOffset,
                (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply1.Settings);

            // Until the first reading arrives the heads are reported at their targets.
            headTemps = new List<int>();
            headTemps.Add((int)inkSettings.SupplySettings.Supply0.Settings.TargetDegrees);
            headTemps.Add((int)inkSettings.SupplySettings.Supply1.Settings.TargetDegrees);
        }

        /// <summary>
        /// Opens the board and pushes both configs. True when the board is absent or does not
        /// answer.
        /// </summary>
        public bool Init()
        {
            try
            {
                base.Init(T1000Wiring.HeaterBoardId);
            }
            catch (USBExpressDeviceException)
            {
                return true;
            }
            return Reload();
        }

        /// <summary>
        /// Resends the stored configs, which ends any temporary targets.
        /// </summary>
        public bool Reload()
        {
            bool gotErrors = SetHeaterConfigs(heaterConfig);
            gotErrors |= SetSupplyConfigs(supplyConfig);
            return gotErrors;
        }

        /// <summary>
        /// Sends both ink tank heaters a target without storing it; Reload brings the stored one
        /// back.
        /// </summary>
        public bool SetTemporaryTankTemps(int temperature)
        {
            HeaterConfig config = heaterConfig.Clone();
            config.InkHeater0.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            config.InkHeater1.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            return SetHeaterConfigs(config);
        }

        /// <summary>
        /// Sends both head supplies a target without storing it.
        /// </summary>
        public bool SetTemporaryHeadTemps(int temperature)
        {
            SupplyConfig config = supplyConfig.Clone();
            config.Supply0.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            config.Supply1.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            return SetSupplyConfigs(config);
        }

        /// <summary>
        /// Stores the target of both ink tank heaters and resends both configs.
        /// </summary>
        public bool SetTankTemps(int temperature)
        {
            heaterConfig.InkHeater0.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            heaterConfig.InkHeater1.Target = TemperatureResistanceLookup.TemperatureToCount(temperature);
            return Reload();
        }

        /// <summary>
        /// Stores the colour (group 0) and white (group 1) head targets and resends both configs.
        /// </summary>
        public bool SetHeadTemps(int group0, int group1)
        {
            supplyConfig.Supply0.Target = TemperatureResistanceLookup.TemperatureToCount(group0);
            supplyConfig.Supply1.Target = TemperatureResistanceLookup.TemperatureToCount(group1);
            return Reload();
        }

        /// <summary>
        /// Polls the board, handing it the last head temperatures. Null when no reply came.
        /// </summary>
        public HeaterData GetData()
        {
            BoardData? board;
            lock (temperatureSyncLock)
            {
                try
                {
                    board = GetBoardData(headTemps[0], headTemps[1]);
                }
                catch (USBExpressDeviceException)
                {
                    return null;
                }
            }

            if (board == null)
            {
                return null;
            }
            return new HeaterData(board.Value);
        }

        /// <summary>
        /// Takes the colour and white head temperatures in degrees. A null list or one of another
        /// length is ignored.
        /// </summary>
        public void UpdateHeadTemperatures(List<int> values)
        {
            lock (temperatureSyncLock)
            {
                if (values != null && values.Count == headTemps.Count)
                {
                    headTemps.Clear();
                    headTemps.AddRange(values);
                }
            }
        }
    }
}
