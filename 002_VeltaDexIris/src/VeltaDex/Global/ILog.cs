using System;
using System.Diagnostics;

namespace VeltaDex.Global
{
    /// <summary>
    /// Handler of a log event; the main form subscribes one that writes the event log and the
    /// status window.
    /// </summary>
    public delegate void LogEventDelegate<T>(object sender, T e) where T : EventArgs;

    /// <summary>
    /// A class that reports log messages to whoever subscribes to its LogEvent.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Add/Remove handler for adding function to update event viewers and log files
        /// </summary>
        event LogEventDelegate<LogEventArgs> LogEvent;

        /// <summary>
        /// Calls the log event delegate with a ready-made entry.
        /// </summary>
        void FireLogEvent(LogEventArgs e);

        /// <summary>
        /// Calls the log event delegate with an entry built from the given parts.
        /// </summary>
        void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay);
    }
}
