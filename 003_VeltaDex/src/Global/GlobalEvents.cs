/*
 * Defines a generic event delegate whose argument type must derive from EventArgs. It also defines
 * an argument class that carries what one event-log entry needs: source text, message, a
 * System.Diagnostics EventLogEntryType, a numeric event ID and category, and a flag for also
 * showing the entry in a status window. All values come in through the constructors. Afterwards
 * only the message and the entry type can be changed, so code holding the arguments can rewrite
 * the text or the severity while the source, ID, category and display flag stay fixed.
 */
using System.Diagnostics;
using System;

namespace VeltaDex.Global
{
    /// <summary>
    /// The EventArgs constraint lets EventExtensions.Fire&lt;T&gt; accept any argument class
    /// derived from it, such as LogEventArgs.
    /// </summary>
    public delegate void GenericEventHandler<T>(object sender, T args) where T : EventArgs;

    public class LogEventArgs : EventArgs
    {
        private EventLogEntryType			logEntryType;
        private string						source;
        private string						message;
        private int							eventID;
        private short                       category;
        /// <summary>
        /// This is read-only after construction. The short constructor always sets it to true.
        /// </summary>
        private bool                        displayInStatusWindow;

        /// <summary>
        /// Arguments are stored as given, with no null or range checks.
        /// </summary>
        public LogEventArgs(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay)
        {
            this.source = eventSource;
            this.message = eventMessage;
            this.logEntryType = eventEntryType;
            this.eventID = id;
            this.category = eventCategory;
            this.displayInStatusWindow = statusDisplay;
        }

        /// <summary>
        /// An entry with event ID 0 and category 0, shown in the status window (its callers warn the
        /// operator).
        /// </summary>
        public LogEventArgs(string eventSource, string eventMessage, EventLogEntryType eventEntryType)
            : this(eventSource, eventMessage, eventEntryType, 0, 0, true)
        {
        }

        public bool DisplayInStatusWindow
        {
            get
            {
                return this.displayInStatusWindow;
            }
        }

        public string Source
        {
            get
            {
                return this.source;
            }
        }

        /// <summary>
        /// This is settable, unlike Source, EventID and Category, so the text can be changed after
        /// the arguments are built.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }
            set 
            {
                this.message = value;
            }
        }

        public int EventID
        {
            get
            {
                return this.eventID;
            }
        }

		public short Category
		{
			get
			{
				return this.category;
			}
		}

        /// <summary>
        /// This is settable, so the severity of an entry can be raised or lowered after
        /// construction.
        /// </summary>
        public EventLogEntryType LogEntryType
        {
            get
            {
                return this.logEntryType;
            }
            set 
            {
                this.logEntryType = value;
            }
        }
    }
}
