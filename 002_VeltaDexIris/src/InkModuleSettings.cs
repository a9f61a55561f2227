/*
 * Holds the ink module's heater and supply PID settings: they are read from the
 * "InkModuleSettings" configuration section and written back to a file through
 * XmlSerializerSectionHandler. The classes form a tree, InkModuleSettings → heater and supply
 * groups → PIDSettingsElement leaves, and the XmlAttribute names map each leaf field to an XML
 * attribute. Clone methods copy each level by calling Clone on the level below. Explicit operators
 * convert a PID element into either of two board-side PID setting types.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;
using VeltaDex.Global;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Loads the section once, in the constructor; Settings returns the same object that Save
    /// writes, so edits made through Settings are what get saved.
    /// </summary>
    public class IrisInkModuleSettings
    {
        private InkModuleSettings inkConfig;

        public IrisInkModuleSettings()
        {
            this.Load();
        }

        private void Load()
        {
            // ConfigurationManager.GetSection returns null when the section is absent, so Settings
            // can be null. The cast throws InvalidCastException if the section handler returns
            // another type.
            this.inkConfig = (InkModuleSettings)ConfigurationManager.GetSection("InkModuleSettings");
        }

        public void Save(String fileName)
        {
            XmlSerializerSectionHandler.SaveObjectToFile(fileName, this.inkConfig);
        }

        public InkModuleSettings Settings
        {
            get { return this.inkConfig; }
        }
    }

    public class InkModuleSettings
    {
        public HeaterSettings HeaterSettings;
        public SupplySettings SupplySettings;

        /// <summary>
        /// Clone dereferences every member, so a null HeaterSettings or SupplySettings, or any null
        /// element below them, throws NullReferenceException.
        /// </summary>
        public InkModuleSettings Clone()
        {
            return new InkModuleSettings()
            {
                HeaterSettings = this.HeaterSettings.Clone(),
                SupplySettings = this.SupplySettings.Clone()
            };
        }
    }

    [Serializable]
    public class HeaterSettings
    {
        public PIDSettingsElement Heater0;
        public PIDSettingsElement Heater1;
        public PIDSettingsElement Heater2;
        public PIDSettingsElement Heater3;

        /// <summary>
        /// Heater3 is loaded and cloned here. IrisInkModule never sends it to the board;
        /// T1000HeaterControl sends it as water heater 1.
        /// </summary>
        public HeaterSettings Clone()
        {
            return new HeaterSettings()
            {
                Heater0 = this.Heater0.Clone(),
                Heater1 = this.Heater1.Clone(),
                Heater2 = this.Heater2.Clone(),
                Heater3 = this.Heater3.Clone()
            };
        }
    }

    [Serializable]
    public class SupplySettings
    {
        public SupplySettingsElement Supply0;
        public SupplySettingsElement Supply1;

        public SupplySettings Clone()
        {
            return new SupplySettings()
            {
                Supply0 = this.Supply0.Clone(),
                Supply1 = this.Supply1.Clone()
            };
        }
    }

    [Serializable]
    public class SupplySettingsElement
    {
        /// <summary>
        /// The offset is serialized as an attribute of the supply element, while its PID values sit
        /// in a nested element.
        /// </summary>
        [XmlAttribute(AttributeName = "supplyHeaterOffset")]
        public short SupplyHeaterOffset;
        [XmlElement]
        public PIDSettingsElement Settings;

        public SupplySettingsElement Clone()
        {
            return new SupplySettingsElement()
            {
                SupplyHeaterOffset = this.SupplyHeaterOffset,
                Settings = this.Settings.Clone()
            };
        }
    }

    [Serializable]
    public class PIDSettingsElement
    {
        [XmlAttribute("runCycle")]
        public short RunCycle;
        [XmlAttribute("kp")]
        public byte Kp;
        [XmlAttribute("ki")]
        public byte Ki;
        [XmlAttribute("kd")]
        public byte Kd;
        [XmlAttribute("iLimit")]
        public short ILimit;
        [XmlAttribute("targetDegrees")]
        public double TargetDegrees;

        /// <summary>
        /// Copies every field one to one, with TargetDegrees kept in degrees.
        /// </summary>
        public static explicit operator PIDSetting(PIDSettingsElement convert)
        {
            return new PIDSetting()
            {
                RunCycle = convert.RunCycle,
                Kp = convert.Kp,
                Ki = convert.Ki,
                Kd = convert.Kd,
                ILimit = convert.ILimit,
                TargetDegrees = convert.TargetDegrees
            };
        }

        /// <summary>
        /// Unlike the other conversion, this one sends a sensor count instead of degrees. The (int)
        /// cast truncates toward zero before the lookup, so for example 59.9 degrees becomes
        /// TemperatureToCount(59).
        /// </summary>
        public static explicit operator DoubleBoardLib.HeaterDoubleBoard.PIDSetting(PIDSettingsElement convert)
        {
            return new DoubleBoardLib.HeaterDoubleBoard.PIDSetting()
            {
                RunCycle = convert.RunCycle,
                Kp = convert.Kp,
                Ki = convert.Ki,
                Kd = convert.Kd,
                ILimit = convert.ILimit,
                Target = DoubleBoardLib.TemperatureResistanceLookup.TemperatureToCount((int)convert.TargetDegrees)
            };
        }

        public PIDSettingsElement Clone()
        {
            return new PIDSettingsElement()
            {
                RunCycle = this.RunCycle,
                Kp = this.Kp,
                Ki = this.Ki,
                Kd = this.Kd,
                ILimit = this.ILimit,
                TargetDegrees = this.TargetDegrees
            };
        }
    }
}
