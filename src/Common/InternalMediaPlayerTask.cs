/*
 * Plays the media at URL full screen inside a popup over the current page, in landscape, with a
 * spinner shown while the media opens. The shared static flag InternalTaskManager.TaskIsOpen
 * prevents a second popup from opening while one is showing. Opening builds the visual tree, hooks
 * the page's back key, saves and overrides the page orientations, then swivels the popup in. Hide,
 * the end of the media, a media failure or the back key all run ClosePopup, which stops playback,
 * restores the orientations and swivels out. Only when that transition completes is the flag
 * cleared, the popup closed and every reference released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using NORROVIO.ScoreCenter.Common;
using Microsoft.Phone.Tasks;
using NORROVIO.ScoreCenter.Controls;

namespace NORROVIO.ScoreCenter.Common
{
    public class InternalMediaPlayerTask
    {
        /// <summary>
        /// Static and shared by every instance. Both events are raised with a null sender.
        /// </summary>
        public static EventHandler InternalMediaPlayerOpened;
        public static EventHandler InternalMediaPlayerClosed;

        private PerformancePopup _popup;
        private Border _border = null;
        private ProgressBar _progressBar;
        private MediaElement _mediaElement = null;       
        private PhoneApplicationPage _page;
        /// <summary>
        /// Saved on open and put back on close so the page returns to the orientations it allowed
        /// before.
        /// </summary>
        private SupportedPageOrientation _originalPageOrientations;

        public Uri URL { get; set; }

        public void Show()
        {
            OpenPopup();
        }

        public void Hide()
        {
            ClosePopup();
        }

        private void OpenPopup()
        {
            if (InternalTaskManager.TaskIsOpen) return;
            InternalTaskManager.TaskIsOpen = true;

            // AttachToPageEvents must run before the orientation lines, because it is what assigns
            // _page.
            BuildPopup();
            AttachToPageEvents();

            _originalPageOrientations = _page.SupportedOrientations;
            _page.SupportedOrientations = SupportedPageOrientation.Landscape;

            _popup.IsOpen = true;

            var transition = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardIn }.GetTransition(_border);

            ApplicationExtensions.InvokeOnCompositionTargetRendering(() => transition.Begin());

            SafeRaise.Raise(InternalMediaPlayerOpened, null);
        }

        private void ClosePopup()
        {
            // Nothing to close before Show or once the popup is torn down.
            if (_mediaElement == null)
                return;
            _mediaElement.Stop();          
            _mediaElement.Loaded -= _mediaElement_Loaded;
            _mediaElement.MediaOpened -= _mediaElement_MediaOpened;
            _mediaElement.MediaFailed -= _mediaElement_MediaFailed;
            _mediaElement.MediaEnded -= _mediaElement_MediaEnded;

            _page.SupportedOrientations = _originalPageOrientations;

            // The popup stays open while the swivel-out runs; FullScreenOutCompleted does the
            // teardown afterwards.
            var transition = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardOut }.GetTransition(_border);
            transition.Completed += new EventHandler(FullScreenOutCompleted);

            Deployment.Current.Dispatcher.BeginInvoke(() => transition.Begin());
        }

        private void FullScreenOutCompleted(object sender, EventArgs e)
        {
            // Guards against a second completion after _popup has already been set to null.
            if (_popup != null)
            {
                InternalTaskManager.TaskIsOpen = false;

                _popup.IsOpen = false;
                DetachFromPageEvents();

                _popup.Child = null;
                _border = null;
                // The spinner is stopped before the reference is dropped.
                _progressBar.IsIndeterminate = false;
                _progressBar = null;
                _mediaElement = null;
                _popup = null;
            }

            SafeRaise.Raise(InternalMediaPlayerClosed, null);
        }

        private void BuildPopup()
        {
            _popup = new PerformancePopup();
            _border = new Border();

            var grid = new Grid
            {
                Background = Application.Current.Resources[Constants.BackgroundBrush] as Brush
            };

            var foregroundBrush = Application.Current.Resources[Constants.ForegroundBrush] as Brush;

            _progressBar = new ProgressBar
            {
                Style = Application.Current.Resources[Constants.PerformanceProgressBarStyle] as Style,
                Foreground = foregroundBrush,
                Background = foregroundBrush,
                Visibility = Visibility.Collapsed
            };

            // AutoPlay starts playback as soon as the media opens, without any further call.
            _mediaElement = new MediaElement() 
            {                
                AutoPlay = true,
            };
            _mediaElement.Loaded +=new RoutedEventHandler(_mediaElement_Loaded);
            _mediaElement.MediaOpened +=new RoutedEventHandler(_mediaElement_MediaOpened);
            _mediaElement.MediaFailed +=new EventHandler<ExceptionRoutedEventArgs>(_mediaElement_MediaFailed);
            _mediaElement.MediaEnded +=new RoutedEventHandler(_mediaElement_MediaEnded);
            // Source is set after all four handlers are attached, so Loaded, MediaOpened and
            // failure events are not missed.
            _mediaElement.Source = URL;

            grid.Children.Add(_mediaElement);
            grid.Children.Add(_progressBar);

            _border.Child = grid;
            _popup.Child = _border;
        }

        /// <summary>
        /// Loaded fires before the media opens, so this is where the spinner starts. MediaOpened
        /// stops it again.
        /// </summary>
        void _mediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            _progressBar.IsIndeterminate = true;
            _progressBar.Visibility = Visibility.Visible;
        }

        void _mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            _progressBar.IsIndeterminate = false;
            _progressBar.Visibility = Visibility.Collapsed;
        }

        void _mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        void _mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ClosePopup();
        }

        private void AttachToPageEvents()
        {
            if(Application.Current.RootVisual is PhoneApplicationFrame)
            {
                _page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
                if (_page != null) _page.BackKeyPress += new EventHandler<CancelEventArgs>(page_BackKeyPress);
            }
        }

        private void DetachFromPageEvents()
        {
            if (_page != null)
            {
                // A new delegate instance still removes the handler, because delegates compare
                // equal by target and method.
                _page.BackKeyPress -= new EventHandler<CancelEventArgs>(page_BackKeyPress);
                _page = null;
            }
        }

        void page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the back press keeps the page from navigating away; the press dismisses
            // the player instead.
            e.Cancel = true;
            ClosePopup();
        }
    }
}
