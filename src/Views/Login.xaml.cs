using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Controls;
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.ViewModels;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Views
{
    public partial class Login : PhoneApplicationPage
    {
        /// <summary>
        /// ITransition used for animation
        /// </summary>
        private ITransition _transition;

        /// <summary>
        /// Boolean indicating whether navigating away. Keeps us from handling back key press multiple times.
        /// </summary>
        private bool _isNavigating;

        /// <summary>
        /// Boolean indicating whether or not the InternalWebBrowser is open
        /// </summary>
        private bool _isWebTaskOpen;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public Login()
        {
            InitializeComponent();
            // The page starts invisible; the turnstile-in transition started in OnLoaded is what
            // brings it into view.
            LayoutRoot.Opacity = 0;
        }

        /// <summary>
        /// Handles the Loaded event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _transition = new BetterTurnstileTransition { Mode = TurnstileTransitionMode.ForwardIn }.GetTransition(LayoutRoot);
            _transition.Completed += OnForwardInStoryboardCompleted;
            // Starting the transition is queued on the dispatcher instead of running inside
            // Loaded.
            Dispatcher.BeginInvoke(() => _transition.Begin());
        }

        /// <summary>
        /// Handles the animation Completed event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void OnForwardInStoryboardCompleted(object sender, EventArgs e)
        {
            _transition.Completed -= OnForwardInStoryboardCompleted;
        }

        /// <summary>
        /// Handles the OnNavigatedFrom event
        /// </summary>
        /// <param name="e">Args related to the event</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Every handler added in OnNavigatedTo is removed here, so a revisit does not stack
            // duplicate handlers on the static events and the shared settings object.
            InternalWebBrowserTask.InternalWebBrowserClosed -= InternalWebBrowserClosed;
            InternalWebBrowserTask.InternalWebBrowserOpened -= InternalWebBrowserOpened;
            ShellViewModel.Instance.Settings.PropertyChanged -= OnSettingsPropertyChanged;

            // Cleared so that after returning to this page the back key can start the exit
            // transition again.
            _isNavigating = false;
        }

        /// <summary>
        /// Handles the OnNavigatedTo event
        /// </summary>
        /// <param name="e">Args related to the event</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Application.Current.SetBackgroundColor(Colors.Black);

            InternalWebBrowserTask.InternalWebBrowserClosed += InternalWebBrowserClosed;
            InternalWebBrowserTask.InternalWebBrowserOpened += InternalWebBrowserOpened;
            ShellViewModel.Instance.Settings.PropertyChanged += OnSettingsPropertyChanged;

            // Both "title" and "uri" must be in the query string; the indexer throws when either
            // is absent.
            txtTitle.Text = NavigationContext.QueryString["title"];
            ShellViewModel.Instance.Settings.LoadLoginFeed(new Uri(NavigationContext.QueryString["uri"], UriKind.Absolute));
        }

        /// <summary>
        /// Handles the PropertyChanged event for when SettingsViewModel settings properties change
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SettingsViewModel.LoginFeedPropertyName)
            {
                InitializeUI();
            }
            else if(e.PropertyName == SettingsViewModel.LoginFeedErrorPropertyName && !string.IsNullOrEmpty(ShellViewModel.Instance.Settings.LoginFeedError))
            {
                LoadingIndicator.IsRunning = true;
                LoadingIndicator.ErrorMessage = ShellViewModel.Instance.Settings.LoginFeedError;
            }
        }

        /// <summary>
        /// Handles the InternalWebBrowser.InternalWebBrowserClosed event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void InternalWebBrowserClosed(object sender, EventArgs e)
        {
            _isWebTaskOpen = false;
        }

        /// <summary>
        /// Handles the InternalWebBrowser.InternalWebBrowserOpened event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void InternalWebBrowserOpened(object sender, EventArgs e)
        {
            _isWebTaskOpen = true;
        }

        /// <summary>
        /// Handles the BackKeyPress event
        /// </summary>
        /// <param name="e">Args for BackKeyPress event</param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // While the browser popup is open, the popup's own handler consumes the back key; this
            // page then only reloads the settings and the login feed.
            if (!_isWebTaskOpen)
            {
                // The navigation is cancelled so that GoBack runs only after the exit animation
                // completes.
                e.Cancel = true;
                // Repeated back presses during the exit animation start it only once.
                if (!_isNavigating)
                {
                    _isNavigating = true;
                    _transition = new BetterTurnstileTransition { Mode = TurnstileTransitionMode.BackwardOut }.GetTransition(LayoutRoot);
                    _transition.Completed += OnBackwardOutStoryboardCompleted;
                    Dispatcher.BeginInvoke(() => _transition.Begin());
                }
            }
            else
            {
                ShellViewModel.Instance.Settings.Refresh();
                ShellViewModel.Instance.Settings.LoadLoginFeed(new Uri(NavigationContext.QueryString["uri"], UriKind.Absolute));
            }
        }
        
        /// <summary>
        /// Handles the animation Completed event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void OnBackwardOutStoryboardCompleted(object sender, EventArgs e)
        {
            _transition.Completed -= OnBackwardOutStoryboardCompleted;
            // Navigation is deferred until the exit animation finishes.
            NavigationService.GoBack();
        }

        /// <summary>
        /// Initializes the UI depending on whether the user is signed in or not
        /// </summary>
        private void InitializeUI()
        {
            LoadingIndicator.IsRunning = false;

            var feed = ShellViewModel.Instance.Settings.LoginFeed;
            if (feed != null)
            {
                // the feed item with a username indicates that the user is logged in
                if (feed.Any((x) => !string.IsNullOrEmpty(x.Username)))
                {
                    txtLoggedInAs.Text = StringLibrary.LabelSignedInAs + " " + feed.First((x) => !string.IsNullOrEmpty(x.Username)).Username;
                    pnlLogout.Visibility = Visibility.Visible;
                    pnlLogin.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Only the username is cleared here; the password is cleared after each
                    // sign-in attempt instead.
                    txtUsername.Text = string.Empty;
                    pnlLogin.Visibility = Visibility.Visible;
                    pnlLogout.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Handle the Forgot Password button's click event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void btnForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            // LoginFeed is not null-checked here, unlike in InitializeUI.
            if (ShellViewModel.Instance.Settings.LoginFeed.Any((x) => !string.IsNullOrEmpty(x.ForgotURL)))
            {
                OpenWebView(ShellViewModel.Instance.Settings.LoginFeed.First((x) => !string.IsNullOrEmpty(x.ForgotURL)).ForgotURL);
            }
        }

        /// <summary>
        /// Handle the Register (Create Account) button's click event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (ShellViewModel.Instance.Settings.LoginFeed.Any((x) => !string.IsNullOrEmpty(x.CreateURL)))
            {
                OpenWebView(ShellViewModel.Instance.Settings.LoginFeed.First((x) => !string.IsNullOrEmpty(x.CreateURL)).CreateURL);
            }
        }

        /// <summary>
        /// Handles the Sign Out button's click event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void btnSignOut_Click(object sender, RoutedEventArgs e)
        {
            // The logout panel is hidden while the request runs, so the loading indicator is the
            // only visible control and sign-out cannot be pressed again.
            pnlLogout.Visibility = Visibility.Collapsed;

            LoadingIndicator.IsRunning = true;
            ShellViewModel.Instance.Settings.Logout((success) =>
            {
                // The callback may arrive off the UI thread, so the controls are updated through
                // the dispatcher.
                Dispatcher.BeginInvoke(() => {
                    LoadingIndicator.IsRunning = false;

                    if (success)
                    {
                        pnlLogin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        pnlLogout.Visibility = Visibility.Visible;
                    }
                });
            });
        }

        /// <summary>
        /// Handles the Login button's click event
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-blank after trimming; otherwise the click does nothing. The
            // trimmed values are what gets sent.
            if (!string.IsNullOrEmpty(txtUsername.Text.Trim()) && !string.IsNullOrEmpty(txtPassword.Password.Trim()))
            {
                pnlLogin.Visibility = Visibility.Collapsed;
                
                LoadingIndicator.IsRunning = true;
                ShellViewModel.Instance.Settings.Login(txtUsername.Text.Trim(), txtPassword.Password.Trim(), (success) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        LoadingIndicator.IsRunning = false;

                        if (success)
                        {
                            // The shown name is read from the text box when the callback runs, not
                            // from the value that was sent.
                            txtLoggedInAs.Text = StringLibrary.LabelSignedInAs + " " + txtUsername.Text.Trim();
                            pnlLogout.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            pnlLogin.Visibility = Visibility.Visible;
                        }
                        this.txtPassword.Password = string.Empty;
                    });
                });
            }
        }

        private void OpenWebView(string uriString)
        {
            Uri uri;
            // Only absolute URIs are accepted, and a link is ignored while a browser task is
            // already open.
            if (!string.IsNullOrEmpty(uriString) && !_isWebTaskOpen && Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                InternalWebBrowserTask browser = new InternalWebBrowserTask();
                browser.URL = uri;
                // Back closes the popup immediately rather than walking the browser history.
                browser.IgnoreBackStack = true;
                browser.Show();
            }
        }

        /// <summary>
        /// Handles Tap event for the LoadingIndicator
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Args related to the event</param>
        private void LoadingIndicator_Tap(object sender, EventArgs e)
        {
            ShellViewModel.Instance.Settings.LoadLoginFeed(new Uri(NavigationContext.QueryString["uri"], UriKind.Absolute));
            // Cleared after the reload request is issued.
            LoadingIndicator.ErrorMessage = string.Empty;
        }
    }
}
