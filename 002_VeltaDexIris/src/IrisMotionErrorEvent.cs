using System;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Carries the text of a motion error that IrisDMCMotion met off the caller's thread (for
    /// example while watching a carriage home finish).
    /// </summary>
    public class IrisMotionErrorEvent : EventArgs
    {
        private string message;

        public IrisMotionErrorEvent(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// What went wrong.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
        }
    }
}
