/*
 * Event argument types for a selector: an empty one for opening, one carrying the newly changed
 * item, and one for closing that adds a settable Handled flag.
 */
namespace NORROVIO.ScoreCenter.Controls
{
    using System;

    public class SelectorOpenedEventArgs : EventArgs
    {
        internal SelectorOpenedEventArgs () : base () { }
    }

    public class SelectorItemChangedEventArgs : EventArgs
    {
        public SelectorItemChangedEventArgs(object item) : base()
        {
            this.Item = item;
        }

        public object Item { get; private set; }
    }

    public class SelectorClosedEventArgs : EventArgs
    {
        internal SelectorClosedEventArgs() : base() { }

        public bool Handled { get; set; }
    }
}
