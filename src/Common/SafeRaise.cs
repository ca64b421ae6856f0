using System;

namespace NORROVIO.ScoreCenter.Common
{
    // Encapsulate checking for null so we can always safely raise the event.
    /// <summary>
    /// Defines methods to safely raise events.
    /// </summary>
    internal static class SafeRaise
    {
        /// <summary>
        /// Safely raises the <see cref="EventHandler"/> for the provided event.
        /// </summary>
        /// <param name="eventToRaise"><see cref="EventHandler"/> to raise.</param>
        /// <param name="sender">Sender object.</param>
        public static void Raise(EventHandler eventToRaise, object sender)
        {
            // The delegate is passed in by value, so a handler removed from the event after this
            // call has started may still run once.
            if (eventToRaise != null)
                eventToRaise(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Safely raises the <see cref="EventHandler"/>(of EventArgs) for the provided event.
        /// </summary>
        /// <param name="eventToRaise"><see cref="EventHandler"/> to raise.</param>
        /// <param name="sender">Sender object.</param>
        public static void Raise(EventHandler<EventArgs> eventToRaise, object sender)
        {
            // EventHandler<EventArgs> is routed through the generic overload with the shared empty
            // args instance.
            Raise<EventArgs>(eventToRaise, sender, EventArgs.Empty);
        }

        /// <summary>
        /// Safely raises the provided event.
        /// </summary>
        /// <typeparam name="T">Type of <see cref="EventArgs"/>.</typeparam>
        /// <param name="eventToRaise"><see cref="EventHandler"/> to raise.</param>
        /// <param name="sender">Sender object.</param>
        /// <param name="args"><see cref="EventArgs"/> to pass to the event.</param>
        public static void Raise<T>(EventHandler<T> eventToRaise, object sender, T args) where T : EventArgs
        {
            if (eventToRaise != null)
                eventToRaise(sender, args);
        }

        /// <summary>
        /// Safely raises the provided event, provided a function for computing the EventArgs.
        /// </summary>
        /// <typeparam name="T">Type of <see cref="EventArgs"/>.</typeparam>
        /// <param name="eventToRaise"><see cref="EventHandler"/> to raise.</param>
        /// <param name="sender">Sender object.</param>
        /// <param name="getEventArgs">The function to compute the EventArgs to pass the raised event, if needed.</param>
        public static void Raise<T>(EventHandler<T> eventToRaise, object sender, GetEventArgs<T> getEventArgs)
            where T : EventArgs
        {
            // The factory runs only when at least one handler is attached, so costly args are
            // never built for an event nobody listens to.
            if (eventToRaise != null)
                eventToRaise(sender, getEventArgs());
        }

        /// <summary>
        /// Safely raises the provided event.
        /// </summary>
        /// <param name="eventToRaise"><see cref="EventHandler"/> to raise.</param>
        /// <param name="sender">Sender object.</param>
        /// <param name="args"><see cref="EventArgs"/> to pass to the event.</param>
        public static void Raise(EventHandler eventToRaise, object sender, EventArgs args)
        {
            if (eventToRaise != null)
                eventToRaise(sender, args);
        }

        /// <summary>
        /// Factory used by the lazy overload; it must return a non-null args object of type T.
        /// </summary>
        public delegate T GetEventArgs<T>() where T : EventArgs;
    }
}
