/*
 * Handles ink-tending actions for the Iris form: it sends meniscus vacuum settings from the
 * configuration to the ink control, purges heads, and reacts to head temperature edits. Each purge
 * helper that checks tanks refuses to start while a relevant tank float reports LOW. Purges stop
 * restJetTimer while the ink control works. Calls on tendingManager.InkControl return true to
 * signal an error, which is then raised through tendingManager.GenerateInkControlError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using DoubleBoardLib;

using global = VeltaDex.Global;
using iris = VeltaDex.Iris;

namespace VeltaDex.Iris
{
    public partial class IrisGUI : Form
    {
        #region delegate
        /// <summary>
        /// Delegate type taking the Exception handed to a shutdown handler.
        /// </summary>
        private delegate void ShutdownDelegate(Exception e);
        #endregion

        /// <summary>
        /// Static lock objects, so one instance of each is shared by every IrisGUI form in the
        /// process.
        /// </summary>
        private static object headDataGridSyncLock = new object();
        private static object tankDataGridSyncLock = new object();
        private static object stateSyncLock = new object();
        private static object statusSyncLock = new object();
        private static object restJetSyncLock = new object();
        private static object purgeLock = new object();

        /// <summary>
        /// Reads the normal and white meniscus vacuum target, error range and reading filter from
        /// CarriageSettings and sends all six to the ink control in one call. It then saves the
        /// configuration, firing the save-failure event when Save returns true. Only after saving
        /// does it raise an ink control error if the update reported one.
        /// </summary>
        private void UpdateVacuumSettings()
        {
            bool tendingError;

            // Meniscus vacuum settings
            double menVacTarget = configObject.CarriageSettings.VacuumTargetInches;
            // Convert.ToInt16 throws OverflowException when the value falls outside -32768..32767,
            // so in that case nothing is sent or saved.
            Int16 menVacWindow = Convert.ToInt16(configObject.CarriageSettings.VacuumErrorRange);
            Int16 menVacFilter = Convert.ToInt16(configObject.CarriageSettings.VacuumReadingFilter);

            // White meniscus vacuum settings
            double whiteMenVacTarget = configObject.CarriageSettings.WhiteVacuumTargetInches;
            Int16 whiteMenVacWindow = Convert.ToInt16(configObject.CarriageSettings.WhiteVacuumErrorRange);
            Int16 whiteMenVacFilter = Convert.ToInt16(configObject.CarriageSettings.WhiteVacuumReadingFilter);

            // send values to the tend control
            tendingError = tendingManager.InkControl.UpdateMeniscusVacuumSettings(menVacTarget, menVacWindow, menVacFilter, whiteMenVacTarget, whiteMenVacWindow, whiteMenVacFilter);

            // update the configuration object
            if (configObject.Save())
                global.EventExtensions.Fire(ConstantsSaveFailureEvent, this);

            // generate an error if one happened
            if (tendingError == true)
                tendingManager.GenerateInkControlError();
        }



        // Helper function to purge all the heads.  Before it begins, it will ensure that no tank level is low.
        private void PurgeAll(int durationMilliseconds)
        {
            // Every tank is checked, whatever its color, because both the cmyk and w groups are
            // purged. A single LOW tank logs a warning and returns before the timer is touched.
            foreach (KeyValuePair<string, IrisTank> pair in tendingManager.TankModules)
                if (pair.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.LOW)
                {
                    LogEvent(new global.LogEventArgs("VELVOVO", String.Format("WARNING:  Cannot purge, because tank {0} is low.", pair.Key), EventLogEntryType.Warning));
                    return;
                }

            // Example: durationMilliseconds 5000 logs "Purging all heads for 5 seconds.", while
            // PurgeHeads asks the ink control for 7 seconds.
            LogEvent(new global.LogEventArgs("VELVOVO", String.Format("INFO:  Purging all heads for {0} seconds.", TimeSpan.FromMilliseconds(durationMilliseconds).TotalSeconds), EventLogEntryType.Information));

            restJetTimer.Stop();
            PurgeHeads(durationMilliseconds);
            restJetTimer.Start();
        }


        
        // Helper function to purge all the heads.
        private void PurgeHeads(int durationMilliseconds)
        {
            // PurgeHeads does no tank-level check of its own, so a caller that needs one, such as
            // PurgeAll, must do it first.
            restJetTimer.Stop();

            List<string> colorPrefix = new List<string>(new string[] { "cmyk", "w" });

            // The ink control gets 2000 ms more than requested, so 3000 ms becomes a 5 second
            // TimeSpan covering both prefix groups in one call.
            bool andIrisError = tendingManager.InkControl.PurgeMultiple(colorPrefix, TimeSpan.FromMilliseconds(durationMilliseconds + 2000));
            // A true result means the purge reported an error. The timer then stays stopped and
            // the error is raised.
            if (andIrisError)
                tendingManager.GenerateInkControlError();
            else
                restJetTimer.Start();
        }


        // Helper function to purge a color.  Before it begins, it will ensure that no tank level is low.
        private void PurgeWhite(TimeSpan duration)
        {
            // skip if one of the ink levels is low
            foreach (KeyValuePair<string, IrisTank> pair in tendingManager.TankModules)
                if (pair.Value.Color.ToLower().Contains("white"))
                    if (pair.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.LOW)
                    {
                        LogEvent(new global.LogEventArgs("VELVOVO", String.Format("WARNING:  Cannot purge, because tank {0} is low.", pair.Key), EventLogEntryType.Warning));
                        return;
                    }

            restJetTimer.Stop();
            // Only tanks whose Color contains "white", ignoring case, were checked above, and only
            // the "w" prefix is purged, for exactly the given duration.
            bool andIrisError = tendingManager.InkControl.Purge("w", duration);
            if (andIrisError)
                tendingManager.GenerateInkControlError();
            else
                restJetTimer.Start();
        }


        // Helper function to purge a color.  Before it begins, it will ensure that no tank level is low.
        private void PurgeColor(TimeSpan duration)
        {
            // skip if one of the ink levels is low
            foreach (KeyValuePair<string, IrisTank> pair in tendingManager.TankModules)
                if (pair.Value.Color.ToLower().Contains("white") == false)
                    if (pair.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.LOW)
                    {
                        LogEvent(new global.LogEventArgs("VELVOVO", String.Format("WARNING:  Cannot purge, because tank {0} is low.", pair.Key), EventLogEntryType.Warning));
                        return;
                    }

            restJetTimer.Stop();
            // Mirrors PurgeWhite: only tanks whose Color lacks "white" were checked, so a low
            // white tank does not block this "cmyk" purge.
            bool andIrisError = tendingManager.InkControl.Purge("cmyk", duration);
            if (andIrisError)
                tendingManager.GenerateInkControlError();
            else
                restJetTimer.Start();
        }


        #region Print > Heat Control > Head Temp handler
        /// <summary>
        /// The handler does nothing while initializing is true. Otherwise it sends both
        /// temperatures, saves them, and fires the heater save-failure event when
        /// inkModuleSettingsSave returns true.
        /// </summary>
        private void headTempSetting_NumericTextBoxes_ValueChanged(object sender, EventArgs e)
        {
            if (initializing == false)
            {
                // send temps to Tend
                tendingManager.UpdateHeadTemps(headTemp0Setting_NumericTextBox.Value, headTemp1Setting_NumericTextBox.Value);

                // save the settings
                if (configObject.inkModuleSettingsSave() == true)
                    global.EventExtensions.Fire(HeaterSaveFailureEvent, this);
                // Runs after the save attempt whether or not the save failed; idle timers restart
                // afterwards.
                ReactivateTemps();

                // reset idle timeouts
                RestartIdleTimers();
            }
        }
        #endregion Print > Heat Control > Head Temp handler
    }
}
