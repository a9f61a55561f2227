/*
 * Tests that the shipped configuration loads into IrisGlobalConfigObject and that the remapping
 * file can be searched. Each load runs in a fresh application domain built by
 * IrisProgram.InDomain: the test calls Loader.Load across the domain boundary and gets back a
 * Loaded copy, and LoadIn then unloads the domain. The tests first copy the exe folder and may
 * edit or delete a file in the copy, then assert on the errors, message-box captions and values
 * that were read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VeltaDex.Iris;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// The shipped configuration files (002_VeltaDexIris/run, copied beside the test assembly
    /// through the project reference) as IrisGlobalConfigObject and the print data model read them.
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// Builds IrisGlobalConfigObject in a domain whose application config is VeltaDexIris.exe.config
        /// (IrisInkModuleSettings reads the InkModuleSettings section from there), closing every
        /// message box it shows and returning their captions.
        /// </summary>
        [Serializable]
        public class Loaded
        {
            /// <summary>
            /// Captions of the forms that the timer closed, in the order it closed them; an empty
            /// list means no message box was shown.
            /// </summary>
            public List<string> Boxes = new List<string>();
            public bool ConfigError;
            public double VacuumErrorRange, SleepStateHeadTemp;
            public TimeSpan HeadCoolingActiveTimeout, PostPrintTimeout;
            public int Heads, Alignments, PrintModes;
            public bool AllSections;
        }

        /// <summary>
        /// Loader derives from MarshalByRefObject, so Load runs inside the config domain, while the
        /// [Serializable] Loaded result is copied back to the test's domain.
        /// </summary>
        public class Loader : MarshalByRefObject
        {
            public Loaded Load(string folder, string workingFolder)
            {
                Loaded result = new Loaded();
                // Loading runs from whichever folder the caller passes; the another-folder test
                // passes the temp path to check that the configuration files are still found.
                Directory.SetCurrentDirectory(workingFolder);
                // These are static fields that the constructor reads, so they must be set first;
                // configError is cleared so that only errors from this load count.
                IrisGlobalConfigObject.executableFolderPath = folder + Path.DirectorySeparatorChar;
                IrisGlobalConfigObject.configError = false;
                // A Windows Forms timer ticks through the thread's message loop, and a modal
                // message box runs that loop, so the timer can close boxes the constructor raises
                // while the constructor is blocked.
                Timer closer = new Timer { Interval = 50 };
                closer.Tick += delegate {
                    // The open forms are copied into a list first, because closing a form removes
                    // it from Application.OpenForms while that collection would still be
                    // enumerated.
                    List<Form> open = new List<Form>();
                    foreach (Form f in Application.OpenForms) open.Add(f);
                    foreach (Form f in open)
                    {
                        result.Boxes.Add(f.Text);
                        f.Close();
                    }
                };
                closer.Start();
                IrisGlobalConfigObject config = new IrisGlobalConfigObject();
                // Stopped right after construction, so forms opened later are neither closed nor
                // counted.
                closer.Stop();
                result.ConfigError = IrisGlobalConfigObject.configError;
                // On a config error only ConfigError and Boxes are filled in; every other field
                // keeps its default.
                if (result.ConfigError) return result;
                result.AllSections = config.CarriageSettings != null && config.MotionSettings != null && config.GuiSettings != null
                    && config.HeadDefinitions != null && config.AlignmentSettings != null && config.InkModuleSettings.Settings != null;
                result.VacuumErrorRange = config.CarriageSettings.VacuumErrorRange;
                result.SleepStateHeadTemp = config.CarriageSettings.SleepStateHeadTemp;
                result.HeadCoolingActiveTimeout = config.CarriageSettings.HeadCoolingActiveTimeout;
                result.PostPrintTimeout = config.GuiSettings.PostPrintTimeout;
                result.Heads = config.HeadDefinitions.HeadProperties.Count;
                // HeadAlignments is only enumerated here, so the count is taken item by item.
                foreach (ZenlaVoHeadAlignment alignment in config.AlignmentSettings.HeadAlignments) result.Alignments++;
                result.PrintModes = config.PrintModes.Count;
                return result;
            }
        }

        /// <summary>
        /// workingFolder defaults to folder. The domain is unloaded in the finally block even if
        /// Load throws, so the static fields set in Load do not reach the next test.
        /// </summary>
        static Loaded LoadIn(string folder, string workingFolder = null)
        {
            AppDomain domain;
            Loader loader = IrisProgram.InDomain<Loader>(folder, out domain);
            try
            {
                return loader.Load(folder, workingFolder ?? folder);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ShippedFilesLoadAndCheckEntriesForcesItsValues()
        {
            string folder = IrisProgram.CopyExeFolder();
            // Values CheckEntries must correct: a short post-print timeout, no head cooling
            // active timeout, other vacuum and sleep values.
            string constants = File.ReadAllText(Path.Combine(folder, "constants.config"))
                .Replace("vacuumErrorRange=\"7\"", "vacuumErrorRange=\"3\"")
                .Replace("sleepStateHeadTemp=\"10\"", "sleepStateHeadTemp=\"30\"")
                .Replace(" headCoolingActiveTimeout=\"00:10:00\"", "")
                .Replace("postPrintTimeout=\"00:30:00\"", "postPrintTimeout=\"00:05:00\"");
            File.WriteAllText(Path.Combine(folder, "constants.config"), constants);

            Loaded loaded = LoadIn(folder);

            Assert.False(loaded.ConfigError);
            Assert.Empty(loaded.Boxes);
            Assert.True(loaded.AllSections);
            // Twelve head definitions and twelve head alignments are expected from the shipped
            // files.
            Assert.Equal(12, loaded.Heads);
            Assert.Equal(12, loaded.Alignments);
            Assert.True(loaded.PrintModes > 0);
            // Each edited value comes back as the shipped one: vacuum 3 becomes 7, sleep 30
            // becomes 10, the removed cooling timeout becomes 10 minutes, and a 5-minute
            // post-print timeout becomes 30 minutes.
            Assert.Equal(7.0, loaded.VacuumErrorRange);
            Assert.Equal(10.0, loaded.SleepStateHeadTemp);
            Assert.Equal(TimeSpan.FromMinutes(10), loaded.HeadCoolingActiveTimeout);
            Assert.Equal(TimeSpan.FromMinutes(30), loaded.PostPrintTimeout);
        }

        [Fact]
        public void ConstantsFileWithoutPostPrintTimeoutGetsTheDefault()
        {
            string folder = IrisProgram.CopyExeFolder();
            // The attribute is removed together with its leading space, so the element stays well
            // formed.
            IrisProgram.Edit(folder, "constants.config", " postPrintTimeout=\"00:30:00\"", "");

            Loaded loaded = LoadIn(folder);

            Assert.False(loaded.ConfigError);
            Assert.Equal(TimeSpan.FromMinutes(30), loaded.PostPrintTimeout);
        }

        [Fact]
        public void ShippedFilesLoadWhenStartedFromAnotherFolder()
        {
            string folder = IrisProgram.CopyExeFolder();

            Loaded loaded = LoadIn(folder, Path.GetTempPath());

            Assert.False(loaded.ConfigError);
            Assert.Empty(loaded.Boxes);
        }

        [Fact]
        public void MissingFileIsReportedAndStopsLoading()
        {
            string folder = IrisProgram.CopyExeFolder();
            // With qualitydefs.xml gone, the load must set configError and show exactly one box,
            // with that caption.
            File.Delete(Path.Combine(folder, "qualitydefs.xml"));

            Loaded loaded = LoadIn(folder);

            Assert.True(loaded.ConfigError);
            Assert.Equal(new[] { "Corrupt Installation!" }, loaded.Boxes);
        }

        [Fact]
        public void RemappingLoaderFindsEntryByResolutionAndQuality()
        {
            // This reads the shipped folder directly; no copy is needed because nothing is edited.
            RemappingLoader loader = new RemappingLoader(Path.Combine(IrisProgram.Shipped, "print_remappings.xml"));

            RemappingEntry entry = loader.GetRemappingEntry(604.7619049, 601.183432, 1);

            Assert.NotNull(entry);
            Assert.Equal("8 Pass Bidirectional", entry.BiPrintMode);
            // A quality with no entry, or a resolution with none, gives null instead of throwing.
            Assert.Null(loader.GetRemappingEntry(604.761905, 601.183432, 7));
            Assert.Null(loader.GetRemappingEntry(720.0, 720.0, 0));
        }
    }
}
