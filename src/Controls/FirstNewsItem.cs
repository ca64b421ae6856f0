/*
 * A presenter for a news item that adds a bottom margin when it has content and opens the item's
 * link in an in-app browser when tapped.
 */
using System.Windows;
using System.Windows.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    using Common;
    using Microsoft.Phone.Controls;
    using Models;

    public class FirstNewsItem : ContentPresenter
    {
        private GestureListener _gestureListener;

        public override void OnApplyTemplate()
        {
            // Update the margin
            if (Content != null) Margin = new Thickness(0, 0, 0, 18);

            // Add for tapping
            if (_gestureListener == null)
            {
                // The null check stops repeated template applications from subscribing the tap
                // handler more than once.
                _gestureListener = GestureService.GetGestureListener(this);
                _gestureListener.Tap += _gestureListener_Tap;
            }
        }

        private void _gestureListener_Tap(object sender, GestureEventArgs e)
        {
            var news = Content as NewsFeedItem;
            // Taps on content that is not a news feed item do nothing.
            if (news == null) return;

            var browser = new InternalWebBrowserTask { URL = news.LinkUrl };
            browser.Show();
        }
    }
}
