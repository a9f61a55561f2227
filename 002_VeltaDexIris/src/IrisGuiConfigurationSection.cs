/*
 * Maps the attributes of one configuration section onto typed properties. Each property reads and
 * writes the base class value store under the key named in its attribute, so the attribute name
 * and both indexer keys must stay identical. A missing attribute falls back to the attribute's
 * default. The TimeSpan defaults are written as hh:mm:ss text and converted to TimeSpan when the
 * section is built, which is what lets the getters cast straight to TimeSpan.
 * MiscellaneousSetupDialog edits MetricMachine and BulbOnTimeout in place through these setters.
 */
using System;
using System.Configuration;

namespace VeltaDex.Iris {
    /// <summary>
    /// The GuiConfigurationSection of constants.config: window title, event log, lamp timings and
    /// the values the main form writes back (chosen lamp modes, last media position).
    /// </summary>
    public sealed class IrisGuiConfigurationSection : ConfigurationSection {
        /// <summary>
        /// The configuration system creates the section through this parameterless constructor; no
        /// state is kept here, since every value lives in the base class store.
        /// </summary>
        public IrisGuiConfigurationSection() {
        }
        /// <summary>
        /// An empty default means a missing attribute yields an empty string rather than null.
        /// </summary>
        [ConfigurationProperty("formTitle", DefaultValue = "")]
        public string FormTitle {
            get { return (string)this["formTitle"]; }
            set { this["formTitle"] = value; }
        }
        [ConfigurationProperty("eventLogSource", DefaultValue = "")]
        public string EventLogSource {
            get { return (string)this["eventLogSource"]; }
            set { this["eventLogSource"] = value; }
        }
        [ConfigurationProperty("eventLogName", DefaultValue = "")]
        public string EventLogName {
            get { return (string)this["eventLogName"]; }
            set { this["eventLogName"] = value; }
        }
        /// <summary>
        /// CheckEntries raises this to at least 00:30:00 on every start, and fails to start when it
        /// does not parse.
        /// </summary>
        [ConfigurationProperty("postPrintTimeout", DefaultValue = "00:30:00")]
        public TimeSpan PostPrintTimeout {
            // The default text 00:30:00 becomes a TimeSpan of 30 minutes.
            get { return (TimeSpan)this["postPrintTimeout"]; }
            set { this["postPrintTimeout"] = value; }
        }
        /// <summary>
        /// MiscellaneousSetupDialog sets this from its Metric machine check box when OK is pressed.
        /// </summary>
        [ConfigurationProperty("metricMachine", DefaultValue = false)]
        public bool MetricMachine {
            get { return (bool)this["metricMachine"]; }
            set { this["metricMachine"] = value; }
        }
        [ConfigurationProperty("loadPositionsFromPrintFile", DefaultValue = false)]
        public bool LoadPositionsFromPrintFile {
            get { return (bool)this["loadPositionsFromPrintFile"]; }
            set { this["loadPositionsFromPrintFile"] = value; }
        }
        [ConfigurationProperty("inkReferenceTemperature", DefaultValue = 0.0)]
        public double InkReferenceTemperature {
            get { return (double)this["inkReferenceTemperature"]; }
            set { this["inkReferenceTemperature"] = value; }
        }

        #region Lamp modes and timings
        /// <summary>
        /// Names of the lamp modes (bulbModes.xml) last chosen for each direction.
        /// </summary>
        [ConfigurationProperty("uniBulbMode", DefaultValue = "")]
        public string UniBulbMode {
            get { return (string)this["uniBulbMode"]; }
            set { this["uniBulbMode"] = value; }
        }
        [ConfigurationProperty("biBulbMode", DefaultValue = "")]
        public string BiBulbMode {
            get { return (string)this["biBulbMode"]; }
            set { this["biBulbMode"] = value; }
        }
        /// <summary>
        /// The default 01:00:00 is one hour. MiscellaneousSetupDialog shows it as 60.0 minutes,
        /// rounded to one decimal, and writes back whatever minute count the operator leaves there.
        /// </summary>
        [ConfigurationProperty("bulbOnTimeout", DefaultValue = "01:00:00")]
        public TimeSpan BulbOnTimeout {
            get { return (TimeSpan)this["bulbOnTimeout"]; }
            set { this["bulbOnTimeout"] = value; }
        }
        /// <summary>
        /// The default 00:00:10 is ten seconds; the lamp intervals below use the same hh:mm:ss
        /// form, so 00:02:00 is two minutes.
        /// </summary>
        [ConfigurationProperty("bulbIgnitionInterval", DefaultValue = "00:00:10")]
        public TimeSpan BulbIgnitionInterval {
            get { return (TimeSpan)this["bulbIgnitionInterval"]; }
            set { this["bulbIgnitionInterval"] = value; }
        }
        [ConfigurationProperty("bulbWarmingInterval", DefaultValue = "00:01:00")]
        public TimeSpan BulbWarmingInterval {
            get { return (TimeSpan)this["bulbWarmingInterval"]; }
            set { this["bulbWarmingInterval"] = value; }
        }
        [ConfigurationProperty("bulbFanCoolingInterval", DefaultValue = "00:02:00")]
        public TimeSpan BulbFanCoolingInterval {
            get { return (TimeSpan)this["bulbFanCoolingInterval"]; }
            set { this["bulbFanCoolingInterval"] = value; }
        }
        [ConfigurationProperty("bulbNoIgnitionCoolingInterval", DefaultValue = "00:02:00")]
        public TimeSpan BulbNoIgnitionCoolingInterval {
            get { return (TimeSpan)this["bulbNoIgnitionCoolingInterval"]; }
            set { this["bulbNoIgnitionCoolingInterval"] = value; }
        }
        [ConfigurationProperty("bulbNoIgnitionFanOnInterval", DefaultValue = "00:02:00")]
        public TimeSpan BulbNoIgnitionFanOnInterval {
            get { return (TimeSpan)this["bulbNoIgnitionFanOnInterval"]; }
            set { this["bulbNoIgnitionFanOnInterval"] = value; }
        }
        #endregion

        #region Saved media position (inches)
        /// <summary>
        /// The 0.0 default is a double literal, matching the double the getter casts to.
        /// </summary>
        [ConfigurationProperty("savedLeftPosition", DefaultValue = 0.0)]
        public double SavedLeftPosition {
            get { return (double)this["savedLeftPosition"]; }
            set { this["savedLeftPosition"] = value; }
        }
        [ConfigurationProperty("savedTopPosition", DefaultValue = 0.0)]
        public double SavedTopPosition {
            get { return (double)this["savedTopPosition"]; }
            set { this["savedTopPosition"] = value; }
        }
        #endregion
    }
}
