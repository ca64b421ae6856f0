/*
 * Event argument types for the card selector: notices that the view opened or closed, and a
 * selection notice carrying the picked item.
 */
using System;

namespace NORROVIO.ScoreCenter.Controls
{
    public class CardViewOpenedEventArgs : EventArgs
    {
        internal CardViewOpenedEventArgs()
        {

        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object item)
        {
            this.Item = item;
        }

        /// <summary>
        /// The card, filter or list item that was picked; set only through the constructor.
        /// </summary>
        public object Item { get; private set; }
    }

    public class CardViewClosedEventArgs : EventArgs
    {
        internal CardViewClosedEventArgs()
        {

        }

        public bool Handled { get; set; }
    }
}
