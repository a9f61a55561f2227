/*
 * Loads, checks and holds the printer's configuration files from the executable's folder, and
 * exposes their sections and lists through properties. The constructor first checks that the data
 * files exist, then patches outdated entries in the constants file as raw XML, then opens the
 * head, alignment and constants files as mapped .NET configurations and takes typed sections from
 * them. It finishes by loading ink-module, print-mode and voltage-calibration data. Each failure
 * shows a message box and sets the static configError flag, and the constructor returns at the
 * first load failure, so later fields stay null. Most Init and Save methods return true on failure
 * and false on success.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using VeltaDex.Global;

namespace VeltaDex.Iris {
    public class IrisGlobalConfigObject {
        /// <summary>
        /// File names are relative; methods append them to executableFolderPath, which already ends
        /// in a backslash, to build full paths.
        /// </summary>
        public static string AlignmentFile = "alignments.config";
        public static string BulbModeFile = "bulbModes.xml";
        public static string ConstantsFile = "constants.config";
        public static string HeadFile = "headdefs.config";
        public static string HeaterFile = "heaterSettings.config";
        public static string PrintRemappingsFile = "print_remappings.xml";
        public static string PrintAlignmentsFile = "printAlignments.xml";
        public static string PrintModeFile = "PrintModes.xml";
        public static string ProfilePath = "profile.xml";
        public static string QualitySetsFile = "qualitydefs.xml";
        public static string SequenceFile = "sequencemappings.xml";
        public static string TankDefsFile = "tankdefs.xml";
        public static string VoltageCalibrationFile = "voltageCalibration.xml";
        public static string WaveformFile = "waveformmaps.xml";

        /// <summary>
        /// Static, so a failure in one instance is visible to every caller that checks it; the
        /// methods here only ever set it to true, and nothing in this class clears it.
        /// </summary>
        public static bool configError = false;

        public IrisGlobalConfigObject() {
            // The folder is taken from the static executableFolderPath, which is already
            // initialized before any constructor runs.
            DirectoryInfo di = new DirectoryInfo(executableFolderPath);

            // Takes the parent of the executable's folder and appends a backslash; for example, a
            // startup folder X\bin gives X\.
            installFolderPath = di.Parent.FullName + "\\";
            // check for missing xml data files
            if (!File.Exists(executableFolderPath + AlignmentFile)) ConfigFileNotFound(AlignmentFile);
            if (!File.Exists(executableFolderPath + BulbModeFile)) ConfigFileNotFound(BulbModeFile);
            if (!File.Exists(executableFolderPath + ConstantsFile)) ConfigFileNotFound(ConstantsFile);
            if (!File.Exists(executableFolderPath + HeadFile)) ConfigFileNotFound(HeadFile);
            if (!File.Exists(executableFolderPath + HeaterFile)) ConfigFileNotFound(HeaterFile);
            if (!File.Exists(executableFolderPath + PrintRemappingsFile)) ConfigFileNotFound(PrintRemappingsFile);
            if (!File.Exists(executableFolderPath + PrintAlignmentsFile)) ConfigFileNotFound(PrintAlignmentsFile);
            if (!File.Exists(executableFolderPath + PrintModeFile)) ConfigFileNotFound(PrintModeFile);
            if (!File.Exists(executableFolderPath + ProfilePath)) ConfigFileNotFound(ProfilePath);
            if (!File.Exists(executableFolderPath + QualitySetsFile)) ConfigFileNotFound(QualitySetsFile);
            if (!File.Exists(executableFolderPath + SequenceFile)) ConfigFileNotFound(SequenceFile);
            if (!File.Exists(executableFolderPath + VoltageCalibrationFile)) ConfigFileNotFound(VoltageCalibrationFile);
            if (!File.Exists(executableFolderPath + WaveformFile)) ConfigFileNotFound(WaveformFile);

            // Stops before opening anything if a file was missing; because the flag is static, an
            // error recorded by an earlier instance also stops this one.
            if (configError) return;

            // update any outdated entries
            if (CheckEntries()) return;

            // CheckEntries has already rewritten the constants file on disk, so the Configuration
            // objects opened from here on see the patched attributes.
            headConfigs = new ExeConfigurationFileMap();
            headConfigs.ExeConfigFilename = executableFolderPath + HeadFile;
            try {
                // OpenMappedExeConfiguration can throw on malformed XML. A throw, a null result
                // and a missing file are all reported the same way, and each one returns early.
                config = ConfigurationManager.OpenMappedExeConfiguration(headConfigs, System.Configuration.ConfigurationUserLevel.None);
            } catch (Exception ex) {
                ConfigFileLoadFailure(HeadFile);
                return;
            }
            if (config == null) {
                ConfigFileLoadFailure(HeadFile);
                return;
            }
            // HasFile is false when no file exists behind the mapping, which would otherwise leave
            // an empty in-memory configuration in use.
            if (!config.HasFile) {
                ConfigFileLoadFailure(HeadFile);
                return;
            }

            // Uses the same open-and-verify steps as the head file, applied to the alignment file.
            alignmentConfigs = new ExeConfigurationFileMap();
            alignmentConfigs.ExeConfigFilename = executableFolderPath + AlignmentFile;
            try {
                alignments = ConfigurationManager.OpenMappedExeConfiguration(alignmentConfigs, System.Configuration.ConfigurationUserLevel.None);
            } catch (Exception ex) {
                ConfigFileLoadFailure(AlignmentFile);
                return;
            }
            if (alignments == null) {
                ConfigFileLoadFailure(AlignmentFile);
                return;
            }
            if (!alignments.HasFile) {
                ConfigFileLoadFailure(AlignmentFile);
                return;
            }

            // Uses the same open-and-verify steps for the constants file; the carriage, motion and
            // GUI sections are read from it.
            constantConfigs = new ExeConfigurationFileMap();
            constantConfigs.ExeConfigFilename = executableFolderPath + ConstantsFile;
            try {
                constants = ConfigurationManager.OpenMappedExeConfiguration(constantConfigs, System.Configuration.ConfigurationUserLevel.None);
            } catch (Exception ex) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }
            if (constants == null) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }
            if (!constants.HasFile) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }

            // Any exception, a null Settings object, or a missing heater or supply block is
            // reported against HeaterFile.
            try {
                inkModuleSettings = new IrisInkModuleSettings();
            } catch (Exception ex) {
                ConfigFileLoadFailure(HeaterFile);
                return;
            }
            if (inkModuleSettings.Settings == null) {
                ConfigFileLoadFailure(HeaterFile);
                return;
            }
            if (inkModuleSettings.Settings.HeaterSettings == null || inkModuleSettings.Settings.SupplySettings == null) {
                ConfigFileLoadFailure(HeaterFile);
                return;
            }

            // Each Init method returns true on failure and depends on the Configuration objects
            // opened above. The carriage, motion and GUI sections come from constants, head
            // definitions from config, and the alignment section from alignments; each failure
            // names the file that holds the section.
            if (InitCarriageSection()) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }
            if (InitHeadSection()) {
                ConfigFileLoadFailure(HeadFile);
                return;
            }
            if (InitMotionSection()) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }
            if (InitAlignments()) {
                ConfigFileLoadFailure(AlignmentFile);
                return;
            }
            if (InitGuiSettings()) {
                ConfigFileLoadFailure(ConstantsFile);
                return;
            }

            // Print modes and voltage calibration are loaded as XML lists and must each contain at
            // least one entry to count as loaded.
            if (InitPrintModes()) {
                ConfigFileLoadFailure(PrintModeFile);
                return;
            }

            if (InitVoltageCalibration()) {
                ConfigFileLoadFailure(VoltageCalibrationFile);
                return;
            }
        }

        /// <summary>
        /// Only warns and sets the flag; the process keeps running, so callers must check
        /// configError. Path.GetFileName keeps folder paths out of the message.
        /// </summary>
        public void ConfigFileNotFound(string configFile) {
            MessageBox.Show(String.Format("{0} could not be found.  The program must shut down.", Path.GetFileName(configFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            configError = true;
        }

        /// <summary>
        /// Behaves like ConfigFileNotFound but with load wording; the constructor and CheckEntries
        /// use it for parse, open, section and rewrite errors.
        /// </summary>
        public void ConfigFileLoadFailure(string configFile) {
            MessageBox.Show(String.Format("{0} could not be loaded.  The program must shut down.", Path.GetFileName(configFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            configError = true;
        }

        public void ConfigFileSaveFailure(string configFile) {
            MessageBox.Show(String.Format("{0} could not be saved.  The program must shut down.", Path.GetFileName(configFile)), "Corrupt Installation!", MessageBoxButtons.OK);
            configError = true;
        }

        public void ConfigTwoFileSaveFailure(string configFile1, string configFile2) {
            MessageBox.Show(String.Format("{0} or {1} could not be saved.  The program must shut down.", Path.GetFileName(configFile1), Path.GetFileName(configFile2)), "Corrupt Installation!", MessageBoxButtons.OK);
            configError = true;
        }

        /// <summary>
        /// Writes only the constants configuration, so changes to the head or alignment
        /// configurations are not saved here. ConfigurationSaveMode.Full writes every property,
        /// including those still at their defaults. Returns true on failure.
        /// </summary>
        public bool Save() {
            bool saveFailed = false;

            if ((constants != null) && constants.HasFile) {
                try {
                    constants.Save(ConfigurationSaveMode.Full);
                }
                catch (Exception ex) {
                    // Clearing the reference makes later Save calls skip the write, because the
                    // null check above fails.
                    constants = null;
                    saveFailed = true;
                }
            }

            return saveFailed;
        }

        /// <summary>
        /// Writes the ink-module settings back to HeaterFile. Does nothing and reports success when
        /// no settings are loaded, and returns true on failure.
        /// </summary>
        public bool inkModuleSettingsSave() {
            bool saveFailed = false;

            if ((inkModuleSettings != null) && (inkModuleSettings.Settings != null)) {
                try {
                    inkModuleSettings.Save(executableFolderPath + HeaterFile);
                }
                catch (Exception) {
                    // After a failed save, the InkModuleSettings property returns null, so callers
                    // must handle that case.
                    inkModuleSettings = null;
                    saveFailed = true;
                }
            }

            return saveFailed;
        }

        /// <summary>
        /// Patches the constants file as plain XML before it is opened as a Configuration. It
        /// forces fixed values for some carriage attributes, removes headPrintStartTemperature,
        /// fills in defaults for an uncalibrated step count and a missing cooling timeout, and
        /// raises postPrintTimeout to at least thirty minutes. Returns true, after reporting, when
        /// the file cannot be loaded or saved.
        /// </summary>
        private bool CheckEntries() {
            // load entire settings file
            XmlDocument doc = new XmlDocument();
            // With a null resolver, the parser does not fetch external DTDs or entities referenced
            // by the file.
            doc.XmlResolver = null;
            try {
                doc.Load(executableFolderPath + IrisGlobalConfigObject.ConstantsFile);
            }
            catch (Exception ex) {
                ConfigFileLoadFailure(IrisGlobalConfigObject.ConstantsFile);
                return true;
            }

            // The XPath starts from the document root; this is the same element that
            // InitCarriageSection later reads as a configuration section.
            XmlNode CarriageConfigurationSection = doc.SelectSingleNode("//configuration/CarriageConfigurationSection");
            CarriageConfigurationSection.Attributes.RemoveNamedItem("headPrintStartTemperature");
            (CarriageConfigurationSection as XmlElement).SetAttribute("vacuumErrorRange", "7");
            (CarriageConfigurationSection as XmlElement).SetAttribute("vacuumReadingFilter", "8");
            (CarriageConfigurationSection as XmlElement).SetAttribute("sleepStateHeadTemp", "10");
            // GetAttribute returns an empty string for an absent attribute, so only a literal NaN
            // value triggers the default and the recalibration prompt.
            string tempEntry = (CarriageConfigurationSection as XmlElement).GetAttribute("carriageMotorStepsPerInch");
            if (tempEntry == "NaN") {
                // if it's defaulted, it needs to be calibrated, but have a value
                (CarriageConfigurationSection as XmlElement).SetAttribute("carriageMotorStepsPerInch", "5900.0");
                MessageBox.Show("The carriage needs to be recalibrated.  Click the 'Calibrate Carriage' button on the Service tab.", "Recalibrate Carriage!");
            }
            tempEntry = (CarriageConfigurationSection as XmlElement).GetAttribute("headCoolingActiveTimeout");
            // An empty result means the attribute is absent or blank; it is then added with a
            // value of ten minutes.
            if (tempEntry == "") {
                XmlAttribute attrib = doc.CreateAttribute("headCoolingActiveTimeout");
                attrib.Value = "00:10:00";
                CarriageConfigurationSection.Attributes.SetNamedItem(attrib);
            }
            (CarriageConfigurationSection as XmlElement).SetAttribute("sleepStateHeadTemp", "10");

            XmlNode GuiConfigurationSection = doc.SelectSingleNode("//configuration/GuiConfigurationSection");
            tempEntry = (GuiConfigurationSection as XmlElement).GetAttribute("postPrintTimeout");
            // A missing or malformed postPrintTimeout is treated as zero, so the minimum below
            // writes the default.
            TimeSpan current;
            if (!TimeSpan.TryParse(tempEntry, out current)) current = TimeSpan.Zero;
            TimeSpan min = TimeSpan.Parse("00:30:00");
            // For example, 00:10:00 gives 10 minutes, which is under 30, so it is replaced;
            // 01:00:00 gives 60 and is kept.
            if (current.TotalMinutes < min.TotalMinutes) (GuiConfigurationSection as XmlElement).SetAttribute("postPrintTimeout", "00:30:00");
            
            try {
                // Saving before the constructor opens this file as a Configuration is what makes
                // these edits visible to the section objects.
                doc.Save(executableFolderPath + IrisGlobalConfigObject.ConstantsFile);
            }
            catch (Exception ex) {
                // A save failure is reported with the load wording and stops the constructor
                // through the true return.
                ConfigFileLoadFailure(IrisGlobalConfigObject.ConstantsFile);
                return true;
            }

            return false;
        }
        
        public bool LoadConfig(string configName) {
            return false;
        }

        /// <summary>
        /// Reads a gantry profile made of position elements with no root element. Returns null when
        /// the file is missing, cannot be opened, or any node fails to parse, so a partly filled
        /// list is never returned.
        /// </summary>
        public List<IrisGantryProfilePosition> LoadGantryProfile(string path) {
            List<IrisGantryProfilePosition> global_gantryProfile = null;
            if (File.Exists(path)) {
                global_gantryProfile = new List<IrisGantryProfilePosition>();
                FileStream stm;
                XmlReader rdr;

                //create file stream, return null if there is a file IO error
                try {
                    stm = new FileStream(path, FileMode.Open, FileAccess.Read);
                }
                catch (Exception ex) {
                    return null;
                }
                //create xml reader settings. need to use a fragment since there is no root element
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                // Skipping whitespace and comments keeps those nodes from reaching ReadPosition,
                // where they would fail the numeric conversions.
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                //create xml reader. load the global profile until end of file. return null if there is a parse error.
                rdr = XmlReader.Create(stm, settings);
                IrisGantryProfilePosition pos;
                try {
                    // Each node reached by the outer Read goes to ReadPosition and adds one entry
                    // to the list.
                    while (rdr.Read()) {
                        try {
                            ReadPosition(rdr, out pos);
                        }
                        catch (Exception ex) {
                            // The finally block still runs after this return, so the reader and
                            // stream are closed on every path.
                            rdr.Close();
                            stm.Close();
                            return null;
                        }
                        global_gantryProfile.Add(pos);
                    }
                }
                catch { return null; }
                finally {
                    rdr.Close();
                    stm.Close();
                }

            }
            else return null;
            return global_gantryProfile;

        }
        //read in individual positions from elements embedded in attributes
        private void ReadPosition(XmlReader reader, out IrisGantryProfilePosition pos) {
            // Missing attributes become 0, because Convert.ToInt64 of a null string returns 0. The
            // Read call then moves to the first child element, so the two ReadElementContentAsLong
            // calls take the X and Y motor counts in that order.
            pos.EncoderPositionX = Convert.ToInt64(reader.GetAttribute("encoderX")); //Read in positions as ints. They are from left to right or bottom to top
            pos.EncoderPositionY = Convert.ToInt64(reader.GetAttribute("encoderY")); // for some reason the file appears to fail if ReadElementContentAs Functions are called
            reader.Read();													         //before reading the attribute. Reading into a dummy variable before calling bc.
            pos.XMotorCounts = reader.ReadElementContentAsLong();
            pos.YMotorCounts = reader.ReadElementContentAsLong();
        }

        /// <summary>
        /// Copies the head definition file, not the constants file, to configName; File.Copy throws
        /// if configName already exists, because overwriting is not requested.
        /// </summary>
        public void SavePrintConfig(string configName) {
            File.Copy(config.FilePath, configName);
        }

        /// <summary>
        /// Returns true when the print-mode file is missing, fails to parse, or produces a null or
        /// empty list.
        /// </summary>
        private bool InitPrintModes() {
            if (!File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintModeFile)) return true;
            try {
                printModes = XmlFileLoader.LoadFile<PrintMode>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintModeFile);
            }
            catch (Exception ex) {
                return true;
            }
            if (printModes == null) return true;
            if (printModes.Count == 0) return true;

            return false;
        }

        /// <summary>
        /// Unlike InitPrintModes, an empty load also resets waveformMaps to null, so WaveformMaps
        /// returns null rather than an empty list. A thrown exception leaves the previous value in
        /// place.
        /// </summary>
        public bool InitWaveformMaps() {
            if (!File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.WaveformFile)) return true;
            try {
                waveformMaps = XmlFileLoader.LoadFile<WaveformMap>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.WaveformFile);
            }
            catch (Exception ex) {
                return true;
            }

            if (waveformMaps == null) return true;
            if (waveformMaps.Count == 0) {
                waveformMaps = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Makes sure printAlignments holds an entry for the resolution pair below, compared to
        /// three decimals. If none matches, it builds one from the first stored entry with its
        /// voltage and color adjustments zeroed, appends it and saves the file. Returns true on a
        /// load or save failure.
        /// </summary>
        public bool InitPrintAlignments() {
            PrintAlignment oldUserAlignments;
            HeadWaveformAdjustments oldAdjustments;
            ColorAdjustment oldColorAdjustment;

            double tempHRes = 302.380952;

            double tempVRes = 601.183432;

            if (!File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintAlignmentsFile)) return true;
            try {
                printAlignments = XmlFileLoader.LoadFile<PrintAlignment>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintAlignmentsFile);
            }
            catch (Exception ex) {
                return true;
            }

            if (printAlignments == null) return true;
            if (printAlignments.Count == 0) return true;

            PrintAlignment userAlignment = printAlignments.Find(
                delegate(PrintAlignment alignment) {
                    // For example, 302.380952 rounds to 302.381, so a stored HResolution of
                    // 302.38096 matches while 302.3804, which rounds to 302.380, does not.
                    return (Math.Round(tempHRes, 3) == Math.Round(alignment.HResolution, 3) && Math.Round(tempVRes, 3) == Math.Round(alignment.VResolution, 3));
                }
            );

            if (userAlignment == null) {
                // Only the first stored alignment serves as the template; the new entry's
                // LeftRightAdjustment starts at 0.0.
                oldUserAlignments = printAlignments[0];

                userAlignment = new PrintAlignment();
                userAlignment.HResolution = tempHRes;
                userAlignment.VResolution = tempVRes;
                userAlignment.LeftRightAdjustment = 0.0;

                // Head and color adjustments keep their other fields from the template; only the
                // adjustment values set below are reset to zero.
                foreach (HeadWaveformAdjustments adjustment in oldUserAlignments.HeadAdjustments) {
                    oldAdjustments = (HeadWaveformAdjustments)adjustment;
                    oldAdjustments.VoltageAdjustment = 0.0;
                    userAlignment.HeadAdjustments.Add(oldAdjustments);
                }

                foreach (ColorAdjustment colorAdjustment in oldUserAlignments.ColorAdjustments) {
                    oldColorAdjustment = (ColorAdjustment)colorAdjustment;
                    oldColorAdjustment.ColorToColorAdjustment = 0.0;
                    oldColorAdjustment.ColorToColorAdjustmentReverse = 0.0;
                    oldColorAdjustment.HalfheadAlignmentAdjustment = 0.0;
                    oldColorAdjustment.HalfheadAlignmentAdjustmentReverse = 0.0;
                    userAlignment.ColorAdjustments.Add(oldColorAdjustment);
                }
            
                // If the save fails, the new entry stays in the in-memory list anyway.
                printAlignments.Add(userAlignment);

                if (SavePrintAlignments()) return true;
            }

            return false;
        }

        /// <summary>
        /// Has no existence check and no catch, so any load error reaches the caller.
        /// </summary>
        private void InitTankDefs() {
            tankGroups = XmlFileLoader.LoadFile<TankGroup>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.TankDefsFile);
        }

        /// <summary>
        /// Overwrites PrintAlignmentsFile with whatever list PrintAlignments currently holds;
        /// returns true on failure.
        /// </summary>
        public bool SavePrintAlignments() {
            try {
                XmlFileSaver.SaveFile<PrintAlignment>(printAlignments, IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.PrintAlignmentsFile);
            } catch (Exception ex) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same rules as InitPrintModes: a missing file, a parse error, or a null or
        /// empty list returns true.
        /// </summary>
        public bool InitVoltageCalibration() {
            if (!File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.VoltageCalibrationFile)) return true;
            try {
                voltageCalibrationElements = XmlFileLoader.LoadFile<VoltageCalibrationElement>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.VoltageCalibrationFile);
            }
            catch (Exception ex) {
                return true;
            }

            if (voltageCalibrationElements == null) return true;
            if (voltageCalibrationElements.Count == 0) return true;

            return false;
        }

        /// <summary>
        /// A thrown or empty load leaves qualitySets null, so QualitySets is null after any failure
        /// here.
        /// </summary>
        public bool InitQualitySets() {
            if (!File.Exists(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.QualitySetsFile)) return true;
            try {
                qualitySets = XmlFileLoader.LoadFile<QualitySet>(IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.QualitySetsFile);
            } catch (Exception ex) {
                qualitySets = null;
                return true;
            }
            if (qualitySets.Count == 0) {
                qualitySets = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the carriage section from constants and registers a default one when the file has
        /// none. Returns true on any exception, including a failed cast when the stored section has
        /// a different type.
        /// </summary>
        private bool InitCarriageSection() {
            try {
                if (constants.Sections["CarriageConfigurationSection"] == null) {
                    carriageSettingsSection = new IrisCarriageConfigurationSection();
                    constants.Sections.Add("CarriageConfigurationSection", carriageSettingsSection);
                    // Fetching again through GetSection makes the field point at the instance the
                    // Configuration tracks. ForceSave makes the new section be written on the next
                    // Save even though it holds only defaults.
                    carriageSettingsSection = (IrisCarriageConfigurationSection)constants.GetSection("CarriageConfigurationSection");
                    carriageSettingsSection.SectionInformation.ForceSave = true;
                }
                else carriageSettingsSection = (IrisCarriageConfigurationSection)constants.GetSection("CarriageConfigurationSection");
            }
            catch {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as InitCarriageSection, but against config, which is opened from
        /// HeadFile.
        /// </summary>
        private bool InitHeadSection() {
            try {
                if (config.Sections["HeadDefinitionConfigurationSection"] == null) {
                    headDefinitionSection = new IrisHeadDefinitionConfigurationSection();
                    config.Sections.Add("HeadDefinitionConfigurationSection", headDefinitionSection);
                    headDefinitionSection = (IrisHeadDefinitionConfigurationSection)config.GetSection("HeadDefinitionConfigurationSection");
                    headDefinitionSection.SectionInformation.ForceSave = true;
                }
                else headDefinitionSection = (IrisHeadDefinitionConfigurationSection)config.GetSection("HeadDefinitionConfigurationSection");
            }
            catch {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as InitCarriageSection, for the motion section in constants.
        /// </summary>
        private bool InitMotionSection() {
            try {
                if (constants.Sections["MotionConfigurationSection"] == null) {
                    motionSettingsSection = new IrisMotionConfigurationSection();
                    constants.Sections.Add("MotionConfigurationSection", motionSettingsSection);
                    motionSettingsSection = (IrisMotionConfigurationSection)constants.GetSection("MotionConfigurationSection");
                    motionSettingsSection.SectionInformation.ForceSave = true;
                }
                else motionSettingsSection = (IrisMotionConfigurationSection)constants.GetSection("MotionConfigurationSection");
            }
            catch {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as InitCarriageSection, against alignments, which is opened from
        /// AlignmentFile.
        /// </summary>
        private bool InitAlignments() {
            try {
                if (alignments.Sections["ZenlaVoHeadAlignmentConfigurationSection"] == null) {
                    zenlaVoHeadAlignmentSection = new ZenlaVoHeadAlignmentConfigurationSection();
                    alignments.Sections.Add("ZenlaVoHeadAlignmentConfigurationSection", zenlaVoHeadAlignmentSection);
                    zenlaVoHeadAlignmentSection = (ZenlaVoHeadAlignmentConfigurationSection)alignments.GetSection("ZenlaVoHeadAlignmentConfigurationSection");
                    zenlaVoHeadAlignmentSection.SectionInformation.ForceSave = true;
                }
                else zenlaVoHeadAlignmentSection = (ZenlaVoHeadAlignmentConfigurationSection)alignments.GetSection("ZenlaVoHeadAlignmentConfigurationSection");
            }
            catch {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as InitCarriageSection, for the GUI section in constants that
        /// CheckEntries patched.
        /// </summary>
        private bool InitGuiSettings() {
            try {
                if (constants.Sections["GuiConfigurationSection"] == null) {
                    guiSettingsSection = new IrisGuiConfigurationSection();
                    constants.Sections.Add("GuiConfigurationSection", guiSettingsSection);
                    guiSettingsSection = (IrisGuiConfigurationSection)constants.GetSection("GuiConfigurationSection");
                    guiSettingsSection.SectionInformation.ForceSave = true;
                }
                else guiSettingsSection = (IrisGuiConfigurationSection)constants.GetSection("GuiConfigurationSection");
            } catch {
                return true;
            }
            return false;
        }

        public IrisInkModuleSettings InkModuleSettings {
            get {
                return inkModuleSettings;
            }
        }
        /// <summary>
        /// Set by the constructor and cleared by a failed inkModuleSettingsSave.
        /// </summary>
        private IrisInkModuleSettings inkModuleSettings;

        public ZenlaVoHeadAlignmentConfigurationSection AlignmentSettings {
            get {
                return zenlaVoHeadAlignmentSection;
            }
        }

        public IrisCarriageConfigurationSection CarriageSettings {
            get {
                return carriageSettingsSection;
            }
        }

        public IrisHeadDefinitionConfigurationSection HeadDefinitions {
            get {
                return headDefinitionSection;
            }
        }

        public IrisMotionConfigurationSection MotionSettings {
            get {
                return motionSettingsSection;
            }
        }

        public IrisGuiConfigurationSection GuiSettings {
            get {
                return guiSettingsSection;
            }
        }

        public List<PrintMode> PrintModes {
            get {
                return printModes;
            }
        }

        public List<WaveformMap> WaveformMaps {
            get {
                return waveformMaps;
            }
            set {
                waveformMaps = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole list; SavePrintAlignments writes whichever list is held at
        /// the time it is called.
        /// </summary>
        public List<PrintAlignment> PrintAlignments {
            get {
                return printAlignments;
            }
            set {
                printAlignments = value;
            }
        }

        public List<VoltageCalibrationElement> VoltageCalibrationElements {
            get {
                return voltageCalibrationElements;
            }
        }

        public List<QualitySet> QualitySets {
            get {
                return qualitySets;
            }
        }

        public List<TankGroup> TankGroups {
            get {
                return tankGroups;
            }
        }

        private ExeConfigurationFileMap alignmentConfigs;
        private ExeConfigurationFileMap constantConfigs;
        private ExeConfigurationFileMap headConfigs;

        /// <summary>
        /// Public so callers can reach the raw configurations: config is opened from HeadFile,
        /// alignments from AlignmentFile and constants from ConstantsFile.
        /// </summary>
        public Configuration config;
        public Configuration alignments;
        public Configuration constants;

        private IrisMotionConfigurationSection motionSettingsSection;
        private ZenlaVoHeadAlignmentConfigurationSection zenlaVoHeadAlignmentSection;
        private IrisCarriageConfigurationSection carriageSettingsSection;
        private IrisGuiConfigurationSection guiSettingsSection;
        private IrisHeadDefinitionConfigurationSection headDefinitionSection;

        private List<PrintMode> printModes;
        private List<WaveformMap> waveformMaps;
        private List<PrintAlignment> printAlignments;
        private List<VoltageCalibrationElement> voltageCalibrationElements;
        private List<QualitySet> qualitySets;
        private List<TankGroup> tankGroups;

        /// <summary>
        /// A static initializer runs before any constructor, so the path is ready when the file
        /// checks run; the trailing backslash lets file names be appended directly.
        /// </summary>
        public static string executableFolderPath = Application.StartupPath + "\\";
        /// <summary>
        /// Assigned by each constructor call and null until the first one runs.
        /// </summary>
        public static string installFolderPath;
    }
}
