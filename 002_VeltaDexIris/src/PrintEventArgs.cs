using System;

namespace VeltaDex.Iris {
    /// <summary>
    /// A print-control report (start, finish, stop, error) as a line of text for the log.
    /// </summary>
    public class PrintEventArgs : EventArgs {
        private string message;
        private DateTime time;

        public PrintEventArgs(string message, DateTime time) {
            this.message = message;
            this.time = time;
        }

        public string Message {
            get { return message; }
        }

        public DateTime Time {
            get { return time; }
        }
    }

    /// <summary>
    /// Carries the print about to start to the handlers that set up the heads for it.
    /// </summary>
    public class PrintInitEventArgs : EventArgs {
        private SinglePrintInfo currentPrint;

        public PrintInitEventArgs(SinglePrintInfo print) {
            this.currentPrint = print;
        }

        public SinglePrintInfo CurrentPrint {
            get { return currentPrint; }
        }
    }
}
