// Stand-in for the size policy of the Windows event log. On Mono, System.Diagnostics.EventLog
// throws NotSupportedException from the MaximumKilobytes setter and from ModifyOverflowPolicy,
// which the program's InitLog calls. Code in namespace VeltaDex.Iris finds this class before the
// one imported by "using System.Diagnostics": it takes the size policy the program asks for and
// hands everything else to Mono's event log (MONO_EVENTLOG_TYPE=local:<dir> writes one file per
// entry under <dir>).
using System.Diagnostics;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The program's application log: Mono's event log, with the size policy taken here.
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

        /// <summary>
        /// Mono's local event log keeps every entry and never fills, so there is no overflow for
        /// the policy to act on.
        /// </summary>
        public void ModifyOverflowPolicy(OverflowAction action, int retentionDays)
        {
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID, short category)
        {
            log.WriteEntry(message, type, eventID, category);
        }
    }
}
