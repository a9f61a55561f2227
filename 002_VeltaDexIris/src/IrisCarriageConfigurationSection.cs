/*
 * Defines a typed configuration section of carriage settings. Each property reads and writes the
 * base ConfigurationSection indexer under the attribute name given in its ConfigurationProperty
 * attribute. When the file omits an attribute, the getter returns that attribute's DefaultValue.
 * TimeSpan defaults are written as "hh:mm:ss" strings, which System.Configuration converts to
 * TimeSpan when the section loads.
 */
using System;
using System.Configuration;

namespace VeltaDex.Iris {
    /// <summary>
    /// The CarriageConfigurationSection of constants.config: tending, vacuum, purge and spit
    /// settings. Attribute names are the camelCase property names; IrisGlobalConfigObject.CheckEntries
    /// edits some of them as raw XML before the file is opened, so those names must not change.
    /// </summary>
    public sealed class IrisCarriageConfigurationSection : ConfigurationSection {
        /// <summary>
        /// The configuration system creates sections by type through a public parameterless
        /// constructor, so this constructor must remain even though it does nothing.
        /// </summary>
        public IrisCarriageConfigurationSection() {
        }

        #region Vacuum
        /// <summary>
        /// The double defaults are written as 0.0 so that they box as double, matching the (double)
        /// unboxing cast in each getter.
        /// </summary>
        [ConfigurationProperty("vacuumTargetInches", DefaultValue = 0.0)]
        public double VacuumTargetInches {
            // The indexer key must be spelled exactly as the name in the attribute above it,
            // because nothing ties the two strings together except matching them by hand.
            get { return (double)this["vacuumTargetInches"]; }
            // A set only changes the section held in memory; the file changes only when the
            // Configuration that owns this section is saved.
            set { this["vacuumTargetInches"] = value; }
        }
        /// <summary>
        /// CheckEntries forces this to 7 on every start.
        /// </summary>
        [ConfigurationProperty("vacuumErrorRange", DefaultValue = 7.0)]
        public double VacuumErrorRange {
            get { return (double)this["vacuumErrorRange"]; }
            set { this["vacuumErrorRange"] = value; }
        }
        /// <summary>
        /// CheckEntries forces this to 8 on every start.
        /// </summary>
        [ConfigurationProperty("vacuumReadingFilter", DefaultValue = 8.0)]
        public double VacuumReadingFilter {
            get { return (double)this["vacuumReadingFilter"]; }
            set { this["vacuumReadingFilter"] = value; }
        }
        /// <summary>
        /// The white vacuum settings repeat the names and defaults of the three settings above, so
        /// the two sets can be tuned independently.
        /// </summary>
        [ConfigurationProperty("whiteVacuumTargetInches", DefaultValue = 0.0)]
        public double WhiteVacuumTargetInches {
            get { return (double)this["whiteVacuumTargetInches"]; }
            set { this["whiteVacuumTargetInches"] = value; }
        }
        [ConfigurationProperty("whiteVacuumErrorRange", DefaultValue = 7.0)]
        public double WhiteVacuumErrorRange {
            get { return (double)this["whiteVacuumErrorRange"]; }
            set { this["whiteVacuumErrorRange"] = value; }
        }
        [ConfigurationProperty("whiteVacuumReadingFilter", DefaultValue = 8.0)]
        public double WhiteVacuumReadingFilter {
            get { return (double)this["whiteVacuumReadingFilter"]; }
            set { this["whiteVacuumReadingFilter"] = value; }
        }
        #endregion

        #region Temperatures
        /// <summary>
        /// CheckEntries forces this to 10 on every start.
        /// </summary>
        [ConfigurationProperty("sleepStateHeadTemp", DefaultValue = 10.0)]
        public double SleepStateHeadTemp {
            // With no attribute in the file, the getter returns 10.0, the default declared above.
            get { return (double)this["sleepStateHeadTemp"]; }
            set { this["sleepStateHeadTemp"] = value; }
        }
        [ConfigurationProperty("sleepStateTankTemp", DefaultValue = 0.0)]
        public double SleepStateTankTemp {
            get { return (double)this["sleepStateTankTemp"]; }
            set { this["sleepStateTankTemp"] = value; }
        }
        /// <summary>
        /// The high and low offsets are two independent doubles, and the section itself does not
        /// check that high is at least low.
        /// </summary>
        [ConfigurationProperty("headPrintStartTemperatureOffsetHigh", DefaultValue = 0.0)]
        public double HeadPrintStartTemperatureOffsetHigh {
            get { return (double)this["headPrintStartTemperatureOffsetHigh"]; }
            set { this["headPrintStartTemperatureOffsetHigh"] = value; }
        }
        [ConfigurationProperty("headPrintStartTemperatureOffsetLow", DefaultValue = 0.0)]
        public double HeadPrintStartTemperatureOffsetLow {
            get { return (double)this["headPrintStartTemperatureOffsetLow"]; }
            set { this["headPrintStartTemperatureOffsetLow"] = value; }
        }
        /// <summary>
        /// A bool attribute missing from the file reads as false, so each of these switches is off
        /// unless the file turns it on.
        /// </summary>
        [ConfigurationProperty("thermalCompensationEnabled", DefaultValue = false)]
        public bool ThermalCompensationEnabled {
            get { return (bool)this["thermalCompensationEnabled"]; }
            set { this["thermalCompensationEnabled"] = value; }
        }
        [ConfigurationProperty("doPrintTempDelays", DefaultValue = false)]
        public bool DoPrintTempDelays {
            get { return (bool)this["doPrintTempDelays"]; }
            set { this["doPrintTempDelays"] = value; }
        }
        /// <summary>
        /// This delay is a plain double in milliseconds, unlike the TimeSpan durations around it,
        /// so a file value such as 250 means 250 ms.
        /// </summary>
        [ConfigurationProperty("printTempDelayMilliseconds", DefaultValue = 0.0)]
        public double PrintTempDelayMilliseconds {
            get { return (double)this["printTempDelayMilliseconds"]; }
            set { this["printTempDelayMilliseconds"] = value; }
        }
        [ConfigurationProperty("printTempDelayThresholdDegrees", DefaultValue = 0.0)]
        public double PrintTempDelayThresholdDegrees {
            get { return (double)this["printTempDelayThresholdDegrees"]; }
            set { this["printTempDelayThresholdDegrees"] = value; }
        }
        /// <summary>
        /// The default "00:00:30" converts to a TimeSpan of 30 seconds.
        /// </summary>
        [ConfigurationProperty("printHeaterDisableDuration", DefaultValue = "00:00:30")]
        public TimeSpan PrintHeaterDisableDuration {
            get { return (TimeSpan)this["printHeaterDisableDuration"]; }
            set { this["printHeaterDisableDuration"] = value; }
        }
        #endregion

        #region Timers
        /// <summary>
        /// The default "01:00:00" is one hour, six times the ten-minute default of the active
        /// timeout below.
        /// </summary>
        [ConfigurationProperty("headCoolingTimeout", DefaultValue = "01:00:00")]
        public TimeSpan HeadCoolingTimeout {
            get { return (TimeSpan)this["headCoolingTimeout"]; }
            set { this["headCoolingTimeout"] = value; }
        }
        /// <summary>
        /// CheckEntries adds this as 00:10:00 when the attribute is missing.
        /// </summary>
        [ConfigurationProperty("headCoolingActiveTimeout", DefaultValue = "00:10:00")]
        public TimeSpan HeadCoolingActiveTimeout {
            get { return (TimeSpan)this["headCoolingActiveTimeout"]; }
            set { this["headCoolingActiveTimeout"] = value; }
        }
        /// <summary>
        /// The tank timeout has the same one-hour default as the head timeout but is read
        /// separately.
        /// </summary>
        [ConfigurationProperty("tankCoolingTimeout", DefaultValue = "01:00:00")]
        public TimeSpan TankCoolingTimeout {
            get { return (TimeSpan)this["tankCoolingTimeout"]; }
            set { this["tankCoolingTimeout"] = value; }
        }
        /// <summary>
        /// The two intervals both default to "00:05:00", five minutes, and can be set separately.
        /// </summary>
        [ConfigurationProperty("restJetInterval", DefaultValue = "00:05:00")]
        public TimeSpan RestJetInterval {
            get { return (TimeSpan)this["restJetInterval"]; }
            set { this["restJetInterval"] = value; }
        }
        [ConfigurationProperty("inkOutInterval", DefaultValue = "00:05:00")]
        public TimeSpan InkOutInterval {
            get { return (TimeSpan)this["inkOutInterval"]; }
            set { this["inkOutInterval"] = value; }
        }
        #endregion

        #region Purge, spit and fill
        /// <summary>
        /// The defaults of "00:00:02" and "00:00:05" give a two-second purge and a five-second long
        /// purge.
        /// </summary>
        [ConfigurationProperty("purgeDuration", DefaultValue = "00:00:02")]
        public TimeSpan PurgeDuration {
            get { return (TimeSpan)this["purgeDuration"]; }
            set { this["purgeDuration"] = value; }
        }
        [ConfigurationProperty("longPurgeDuration", DefaultValue = "00:00:05")]
        public TimeSpan LongPurgeDuration {
            get { return (TimeSpan)this["longPurgeDuration"]; }
            set { this["longPurgeDuration"] = value; }
        }
        /// <summary>
        /// The spit counts are whole numbers, so they use an int default that matches the (int)
        /// cast in each getter.
        /// </summary>
        [ConfigurationProperty("restJetSpitCount", DefaultValue = 0)]
        public int RestJetSpitCount {
            get { return (int)this["restJetSpitCount"]; }
            set { this["restJetSpitCount"] = value; }
        }
        [ConfigurationProperty("prePrintSpitCount", DefaultValue = 0)]
        public int PrePrintSpitCount {
            get { return (int)this["prePrintSpitCount"]; }
            set { this["prePrintSpitCount"] = value; }
        }
        [ConfigurationProperty("prePrintWhiteSpitCount", DefaultValue = 0)]
        public int PrePrintWhiteSpitCount {
            get { return (int)this["prePrintWhiteSpitCount"]; }
            set { this["prePrintWhiteSpitCount"] = value; }
        }
        /// <summary>
        /// Both switches default to false.
        /// </summary>
        [ConfigurationProperty("autoFillEnabled", DefaultValue = false)]
        public bool AutoFillEnabled {
            get { return (bool)this["autoFillEnabled"]; }
            set { this["autoFillEnabled"] = value; }
        }
        [ConfigurationProperty("whiteRecirculationEnabled", DefaultValue = false)]
        public bool WhiteRecirculationEnabled {
            get { return (bool)this["whiteRecirculationEnabled"]; }
            set { this["whiteRecirculationEnabled"] = value; }
        }
        #endregion

        /// <summary>
        /// NaN means "never calibrated": CheckEntries replaces a NaN in the file by 5900.0 and asks
        /// the user to recalibrate the carriage.
        /// </summary>
        [ConfigurationProperty("carriageMotorStepsPerInch", DefaultValue = double.NaN)]
        public double CarriageMotorStepsPerInch {
            // NaN never compares equal to anything, itself included, so code testing this value
            // must use double.IsNaN rather than ==.
            get { return (double)this["carriageMotorStepsPerInch"]; }
            set { this["carriageMotorStepsPerInch"] = value; }
        }
    }
}
