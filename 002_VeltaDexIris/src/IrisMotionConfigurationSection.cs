using System;
using System.Configuration;

namespace VeltaDex.Iris {
    /// <summary>
    /// The MotionConfigurationSection of constants.config: table size, print origin and home
    /// positions, all in inches except the orthogonality measurement. CarriageHomePositionInches is
    /// written back after every carriage home.
    /// </summary>
    public sealed class IrisMotionConfigurationSection : ConfigurationSection {
        public IrisMotionConfigurationSection() {
        }
        [ConfigurationProperty("carriageHomePositionInches", DefaultValue = 0.0)]
        public double CarriageHomePositionInches {
            get { return (double)this["carriageHomePositionInches"]; }
            set { this["carriageHomePositionInches"] = value; }
        }
        [ConfigurationProperty("gantryHomePositionInches", DefaultValue = 0.0)]
        public double GantryHomePositionInches {
            get { return (double)this["gantryHomePositionInches"]; }
            set { this["gantryHomePositionInches"] = value; }
        }
        /// <summary>
        /// The Y gantry side's offset from the X side, in microns; added to the Y destination when
        /// motor counts are taken from the profile.
        /// </summary>
        [ConfigurationProperty("gantryOrthagonalityMeasurementMicrons", DefaultValue = 0)]
        public int GantryOrthagonalityMeasurementMicrons {
            get { return (int)this["gantryOrthagonalityMeasurementMicrons"]; }
            set { this["gantryOrthagonalityMeasurementMicrons"] = value; }
        }
        [ConfigurationProperty("maxPrintX", DefaultValue = 0.0)]
        public double MaxPrintX {
            get { return (double)this["maxPrintX"]; }
            set { this["maxPrintX"] = value; }
        }
        [ConfigurationProperty("maxPrintY", DefaultValue = 0.0)]
        public double MaxPrintY {
            get { return (double)this["maxPrintY"]; }
            set { this["maxPrintY"] = value; }
        }
        [ConfigurationProperty("printOriginX", DefaultValue = 0.0)]
        public double PrintOriginX {
            get { return (double)this["printOriginX"]; }
            set { this["printOriginX"] = value; }
        }
        [ConfigurationProperty("printOriginY", DefaultValue = 0.0)]
        public double PrintOriginY {
            get { return (double)this["printOriginY"]; }
            set { this["printOriginY"] = value; }
        }
    }
}
