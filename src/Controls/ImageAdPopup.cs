/*
 * Shows a full-screen image inside a popup as a single tappable button, passes taps on to Click,
 * and closes itself when the hardware back key is pressed. Show builds the content, hooks the
 * active page's BackKeyPress, then opens the popup. Hide unhooks that handler, detaches the
 * content, clears every reference and raises Closed. Source must hold an absolute URI string
 * before Show is called.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Controls
{
    public class ImageAdPopup
    {
        static readonly double _screenWidth = Application.Current.Host.Content.ActualWidth;
        static readonly double _screenHeight = Application.Current.Host.Content.ActualHeight;

        PhoneApplicationPage _page;
        PerformancePopup _popup;
        HyperlinkButton _hyperlinkButton;

        /// <summary>
        /// The Source of the image
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// Invoked when the image is selected.
        /// </summary>
        public RoutedEventHandler Click;
        /// <summary>
        /// Invoked when the popup is closed.
        /// </summary>
        public RoutedEventHandler Closed;
        /// <summary>
        /// Show the popup.
        /// </summary>
        public void Show()
        {
            BuildPopup();
            AttachToPageEvents();
            _popup.IsOpen = true;
        }
        /// <summary>
        /// Hide/close the popup.
        /// </summary>
        public void Hide()
        {
            // Nothing to hide once closed; with no active page when shown, no handler was added.
            if (_popup == null)
                return;
            // Removing a freshly created delegate works because delegates compare equal when they
            // have the same target and method.
            if (_page != null)
                _page.BackKeyPress -= new EventHandler<CancelEventArgs>(page_BackKeyPress);
            _popup.IsOpen = false;
            _hyperlinkButton = null;
            // Detaching the child unparents the button, so a later Show can build fresh content.
            _popup.Child = null;
            _popup = null;
            _page = null;
            // Closed is raised only after all state is cleared.
            if (Closed != null)
                Closed(this, new RoutedEventArgs());
        }
        /// <summary>
        /// Create the _popup and setup its content.
        /// </summary>
        void BuildPopup()
        {
            _popup = new PerformancePopup();
            _hyperlinkButton = new HyperlinkButton
            {
                Background = new SolidColorBrush(Colors.Black),
                Style = Application.Current.Resources["HyperlinkButtonBase"] as Style
            };
            _hyperlinkButton.Click += new RoutedEventHandler(_hyperlinkButton_Click);
            Image image = new Image
            {
                Width = Application.Current.Host.Content.ActualWidth,
                Height = Application.Current.Host.Content.ActualHeight,
                Source = new BitmapImage(new System.Uri(this.Source))
            };
            _hyperlinkButton.Content = image;
            _popup.Child = _hyperlinkButton;
        }
        void AttachToPageEvents()
        {
            // If there is no active page, no back-key handler is added, and only Hide or a caller
            // can close the popup.
            _page = Application.Current.GetActivePage();
            if (_page != null)
                _page.BackKeyPress += new EventHandler<CancelEventArgs>(page_BackKeyPress);
        }
        void page_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the page from handling the back key itself, so the back key only
            // closes the popup.
            e.Cancel = true;
            Hide();
        }
        void _hyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }
}
