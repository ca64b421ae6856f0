using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using NORROVIO.ScoreCenter.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Navigation;
using System.Collections.Generic;


namespace NORROVIO.ScoreCenter.Common
{
    /// <summary>
    /// Displays a popup window that loads the specified URL or HTML strings.
    /// </summary>
    /// <remarks>
    /// An instance of the PerformancePopup control is used to display the browser.
    /// Because the WebBrowser control always appears on top of all other controls,
    /// we can't show a browser control on the same page as a modal popup. Also, we cannot
    /// use a normal Popup control because the WebBrowser still rises above the popup.
    /// The user may also go back through the page history, by pressing the back key.
    /// When the back key is pressed, the popup closes.
    /// </remarks>
    public class InternalWebBrowserTask
    {
        /// <summary>
        /// Holds the sources of completed page loads that contain a body tag; the top is the page
        /// currently shown. Back navigation peeks at or pops this stack instead of using the
        /// browser's own history.
        /// </summary>
        private readonly Stack<Uri> _browserBackStack = new Stack<Uri>();

        /// <summary>
        /// Matches "&lt;body" in any casing, so a response without a body element is not counted as
        /// a page load.
        /// </summary>
        private static readonly Regex _bodyTagRegex = new Regex("<body", RegexOptions.IgnoreCase);

        /// <summary>
        /// The InternalWebBrowserOpened event is raised when the browser popup opens.
        /// </summary>
        public static EventHandler InternalWebBrowserOpened;

        /// <summary>
        /// The InternalWebBrowserClosed event is raised when the browser popup closes.
        /// </summary>
        public static EventHandler InternalWebBrowserClosed;

        /// <summary>
        /// Gets or sets the URI to display in the WebBrowser.
        /// </summary>
        public Uri URL { get; set; }

        /// <summary>
        /// Gets or sets whether the user can navigate through the page history.
        /// </summary>
        /// <value>If true, the user will not be able to navigate through the page history.</value>
        public bool IgnoreBackStack { get; set; }

        /// <summary>
        /// Gets or sets the HTML to display in the WebBrowser.
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Set by Navigating and cleared by LoadCompleted, so it is true only while a forward load
        /// is still in flight.
        /// </summary>
        private bool _isNavigatingForward;
        /// <summary>
        /// Set while the back key drives a navigation, so the page loaded by it is not pushed onto
        /// the back stack again.
        /// </summary>
        private bool _isNavigatingBackward;
        private PerformancePopup _popup;
        private Border _border;
        private Grid _grid;
        private ProgressBar _progressBar;
        private WebBrowser _browser;
        private PhoneApplicationPage _page;
        private ITransition _transition;
        private SupportedPageOrientation _originalPageOrientations;

        /// <summary>
        /// Shows the browser popup if it is not already open.
        /// </summary>
        /// <remarks>
        /// Either the URL or HTML properties must be set before calling this method.
        /// </remarks>
        public void Show()
        {
            OpenPopup();
        }

        /// <summary>
        /// Closes the browser popup if it is open.
        /// </summary>
        public void Hide()
        {
            ClosePopup();
        }

        private void OpenPopup()
        {
            // Only one internal task may be open app-wide; a second Show while one is open does
            // nothing, and no Opened event is raised.
            if (InternalTaskManager.TaskIsOpen)
            {
                return;
            }

            InternalTaskManager.TaskIsOpen = true;
            BuildPopup();
            AttachToPageEvents();

            // The page's orientations are saved here and restored in ClosePopup, which needs _page
            // from AttachToPageEvents; if the frame holds no PhoneApplicationPage, _page is null
            // and this line throws.
            _originalPageOrientations = _page.SupportedOrientations;
            _page.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
            _popup.IsOpen = true;

            // delays starting the opening transition until after the popup has opened
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            SafeRaise.Raise(InternalWebBrowserOpened, this);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unsubscribe first so the transition starts on only the first rendered frame.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;

            _transition.Begin();
        }

        private void ClosePopup()
        {
            // Nothing to close before Show or once the popup is torn down.
            if (_popup == null)
                return;
            // Orientation is restored before the close animation runs, not after it completes.
            _page.SupportedOrientations = _originalPageOrientations;
            // Replaces the opening transition with a closing swivel on the same border; the popup
            // is torn down only when this transition completes.
            _transition = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardOut }.GetTransition(_border);
            _transition.Completed += FullScreenOutCompleted;
            // Deferring Begin lets a call from the BackKeyPress handler return before the
            // animation starts.
            Deployment.Current.Dispatcher.BeginInvoke(() => _transition.Begin());
        }

        private void FullScreenOutCompleted(object sender, EventArgs e)
        {
            if (_transition != null)
            {
                _transition.Completed -= FullScreenOutCompleted;
            }

            _transition = null;
            // Teardown runs only if the popup still exists, so a second completion leaves the
            // shared open flag alone. The Closed event is still raised every time.
            if (_popup != null)
            {
                InternalTaskManager.TaskIsOpen = false;
                _popup.IsOpen = false;
                DetachFromPageEvents();
                _popup.Child = null;
                _border = null;
                _grid = null;
                // The progress bar is stopped before release so its indeterminate animation does
                // not keep running.
                _progressBar.IsIndeterminate = false;
                _progressBar = null;
                _browser.LoadCompleted -= _browser_LoadCompleted;
                _browser = null;
                _popup = null;
                // A later Show starts with its own page history.
                _browserBackStack.Clear();
            }

            SafeRaise.Raise(InternalWebBrowserClosed, null);
        }

        private void BuildPopup()
        {
            _popup = new PerformancePopup();
            _border = new Border();
            _grid = new Grid();
            _progressBar = new ProgressBar();
            _progressBar.Style = Application.Current.Resources[Constants.PerformanceProgressBarStyle] as Style;
            Brush backgroundBrush = Application.Current.Resources[Constants.BackgroundBrush] as Brush;
            _progressBar.Foreground = backgroundBrush;
            _progressBar.Background = backgroundBrush;
            _progressBar.Visibility = Visibility.Collapsed;

            _browser = new WebBrowser();
            _browser.IsScriptEnabled = true;
            _browser.Loaded += _browser_Loaded;
            _browser.LoadCompleted += _browser_LoadCompleted;
            _browser.Navigating += _browser_Navigating;

            _transition = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardIn }.GetTransition(_border);

            _grid.Children.Add(_browser);
            _grid.Children.Add(_progressBar);

            _border.Child = _grid;
            _popup.Child = _border;
        }

        private void _browser_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only on the first Loaded; a later Loaded would otherwise restart the initial
            // navigation.
            _browser.Loaded -= _browser_Loaded;

            // Html takes precedence over URL whenever it is non-empty.
            if (!String.IsNullOrEmpty(Html))
            {
                _browser.NavigateToString(Html);
            }
            else
            {
                _browser.Source = URL;
            }

            _progressBar.IsIndeterminate = true;
            _progressBar.Visibility = Visibility.Visible;
        }

        private void _browser_Navigating(object sender, NavigatingEventArgs e)
        {
            if (!_isNavigatingBackward)
            {
                _isNavigatingForward = true;
            }
        }
        private void _browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Pages reached by the back key are already on the stack, and bodiless responses are
            // skipped, so neither is pushed.
            if (!_isNavigatingBackward && IsNonRedirectPage())
            {
                _browserBackStack.Push(_browser.Source);
            }

            _isNavigatingForward = false;
            _isNavigatingBackward = false;

            // The bar can already be null if a load completes after teardown, and it is only shown
            // for the first load.
            if (_progressBar != null && _progressBar.Visibility == Visibility.Visible)
            {
                _progressBar.Visibility = Visibility.Collapsed;
                _progressBar.IsIndeterminate = false;
            }
        }

        private bool IsNonRedirectPage()
        {
            // redirects typically pass back pages without any HTML
            // we can use this to determine whether or not it is a true page load
            return _bodyTagRegex.IsMatch(_browser.SaveToString());
        }

        private void AttachToPageEvents()
        {
            PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null)
            {
                _page = frame.Content as PhoneApplicationPage;
                if (_page != null)
                {
                    _page.BackKeyPress += page_BackKeyPress;
                }
            }
        }

        private void DetachFromPageEvents()
        {
            if (_page != null)
            {
                _page.BackKeyPress -= page_BackKeyPress;
                _page = null;
            }
        }

        private void page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The page's back key is always consumed while the popup is open, so it never
            // navigates the app away.
            e.Cancel = true;

            // With IgnoreBackStack set, the back key just closes the popup regardless of the
            // browser history.
            if (IgnoreBackStack)
            {
                ClosePopup();
                return;
            }

            // A forward load is still in flight, so the top of the stack is still the page shown:
            // reload it without popping.
            if (_isNavigatingForward && _browserBackStack.Count >= 1)
            {
                _isNavigatingForward = false;
                _isNavigatingBackward = true;
                _browser.Navigate(_browserBackStack.Peek());
            }
            else if (_browserBackStack.Count >= 2)
            {
                _isNavigatingForward = false;
                _isNavigatingBackward = true;
                _browserBackStack.Pop();
                _browser.Navigate(_browserBackStack.Peek());
            }
            else
            {
                // The first page or nothing is left, so the back key closes the popup.
                ClosePopup();
            }
        }
    }
}
