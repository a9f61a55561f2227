// Stand-in for the size policy of the Windows event log. On Mono, System.Diagnostics.EventLog
// throws NotSupportedException from the MaximumKilobytes setter and from ModifyOverflowPolicy,
// which the program's InitLog calls. Code in namespace VeltaDex.Iris finds this class before the
// one imported by "using System.Diagnostics": it keeps the size policy the program asks for and
// hands everything else to Mono's event log (MONO_EVENTLOG_TYPE=local:<dir> writes one file per
// entry under <dir>).
using System.Diagnostics;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The program's application log: Mono's event log, with the size policy kept here.
    /// </summary>
    public class EventLog
    {
        private readonly System.Diagnostics.EventLog log = new System.Diagnostics.EventLog();

        public static bool SourceExists(string source)
        {
            return System.Diagnostics.EventLog.SourceExists(source);
        }

        public static void CreateEventSource(string source, string logName)
        {
            System.Diagnostics.EventLog.CreateEventSource(source, logName);
        }

        public string Source
        {
            get { return log.Source; }
            set { log.Source = value; }
        }

        /// <summary>Largest size of the log the program asked for; Mono's log does not limit its size.</summary>
        public long MaximumKilobytes { get; set; } = 512;

        /// <summary>What happens when the log is full, as last set by ModifyOverflowPolicy.</summary>
        public OverflowAction OverflowAction { get; private set; } = OverflowAction.OverwriteOlder;

        /// <summary>Days an entry is kept at least, as last set by ModifyOverflowPolicy.</summary>
        public int MinimumRetentionDays { get; private set; } = 7;

        public void ModifyOverflowPolicy(OverflowAction action, int retentionDays)
        {
            OverflowAction = action;
            MinimumRetentionDays = retentionDays;
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID, short category)
        {
            log.WriteEntry(message, type, eventID, category);
        }
    }
}
