using System;

namespace VeltaDex.Iris {
    /// <summary>
    /// EventArgs object for events that need to give the user a tending toplayer.
    /// </summary>
    public class TendingInkOutEventArgs : EventArgs {
        /// <summary>
        /// Names the tank's color and how long it has been empty.
        /// </summary>
        public string EmptyColor;
        public TimeSpan EmptyLength;

        public TendingInkOutEventArgs(string emptyColor, TimeSpan emptyLength) {
            EmptyColor = emptyColor;
            EmptyLength = emptyLength;
        }
    }
}
