/*
 * Helpers that invoke a delegate only when it is non-null, so raising an event with no subscribers
 * does nothing.
 */
using System;

namespace VeltaDex.Global
{
    public static class EventExtensions
    {
        /// <summary>
        /// This is declared without this, so it is called as a static method and not as an
        /// extension.
        /// </summary>
        public static void Fire<T>(GenericEventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if(handler != null)
            {
                handler(sender, args);
            }
        }

        public static void Fire(this EventHandler handler, object sender)
        {
            if(handler != null)
            {
                // Subscribers receive null as the EventArgs, not EventArgs.Empty.
                handler(sender, null);
            }
        }
    }
}
