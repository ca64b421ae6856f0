/*
 * Runs the app's main page. It follows the shared ShellViewModel and, whenever the selected card
 * changes, rebuilds the content area as one of three things: a Pivot of feed lists, a
 * login/add-teams panel, or a script-enabled WebBrowser. Pivots and their items are cached by
 * sport, so a card can be shown again without rebuilding it; item content is detached when a pivot
 * is removed and reattached from a side dictionary. The ad, bottom-line and view-model refreshers
 * are paused while the frame is obscured, the internal browser is open or the card selector is
 * open, and Resume restarts them only once every one of those flags is clear. Page State keys
 * record whether the return from Settings should play the reverse turnstile, and which
 * internal-browser URL to reopen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Controls;
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace NORROVIO.ScoreCenter.Views
{
	public partial class Home : PhoneApplicationPage
	{
        /// <summary>
        /// Stays true until the first OnNavigatedFrom. OnLoaded uses it to run view-model
        /// subscription, frame hooks and the initial card load once per instance. OnNavigatedTo
        /// uses it to show the splash extras only for a fresh page.
        /// </summary>
        private bool _isNewPage = true;

        #region State Key Declarations
        /// <summary>
        /// Page State key holding bool.TrueString or bool.FalseString. OnNavigatedFrom writes it;
        /// OnLoaded and OnNavigatedTo read it to choose between playing the BackwardIn turnstile
        /// and resuming at once.
        /// </summary>
        private const string NeedsBackwardInAnimationKey = "NeedsBackwardInAnimation";
        /// <summary>
        /// Page State key for the open internal-browser URL. It is written when the browser opens
        /// and overwritten with an empty string when it closes, and OnLoaded reopens the browser
        /// only if the value parses as an absolute URI.
        /// </summary>
        private const string UrlKey = "Url";
        #endregion

        /// <summary>
        /// Pivots keyed by the card's Title.Sport, so cards that share a sport also share one
        /// pivot. Filled by CreatePivot and wiped when the shell feed changes.
        /// </summary>
        private readonly Dictionary<string, Pivot> _pivots = new Dictionary<string, Pivot>();
        /// <summary>
        /// Pivot item lists under the same sport keys as _pivots; the two are always added and
        /// cleared together.
        /// </summary>
        private readonly Dictionary<string, List<PivotItem>> _pivotItems = new Dictionary<string, List<PivotItem>>();
        /// <summary>
        /// Original content of every created pivot item. RemovePivot sets item.Content to null to
        /// take it out of the visual tree, and RestorePivotContent puts it back from here.
        /// </summary>
        private readonly Dictionary<PivotItem, object> _pivotItemContent = new Dictionary<PivotItem, object>();

        /// <summary>
        /// Theme foreground brush, read once in the constructor and given to new pivots and the
        /// generated link text.
        /// </summary>
        private readonly Brush _foregroundBrush;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom; while it is false, Resume does nothing.
        /// </summary>
        private bool _isCurrentPage;
        /// <summary>
        /// Blocks NavigateToSettings from starting a second transition or navigation until
        /// OnNavigatedFrom clears it.
        /// </summary>
        private bool _isNavigating;
        /// <summary>
        /// Set by btnEdit_Click in filter mode, so that the next CardViewClosed opens a
        /// SettingsSelector instead of ending the selector session.
        /// </summary>
        private bool _openSettingsSelector;
        /// <summary>
        /// This flag, _internalWebBrowserOpen and _rootFrameObscured each block Resume while true,
        /// so refreshers restart only after the last overlay is gone.
        /// </summary>
        private bool _cardSelectorOpen;
        private bool _internalWebBrowserOpen;
        private bool _rootFrameObscured;
        /// <summary>
        /// The card whose AutoRefreshing and AutoRefreshCompleted events this page listens to.
        /// LoadCard unsubscribes from the previous card before replacing it.
        /// </summary>
        private CardViewModel _selectedCard;

        /// <summary>
        /// The turnstile currently playing, either ForwardOut toward Settings or BackwardIn on
        /// return. Each completion handler removes itself from it.
        /// </summary>
        private ITransition _transition;

        /// <summary>
        /// Web view created for cards without a native view. It starts with zero opacity and
        /// becomes visible only when its first load completes.
        /// </summary>
        private WebBrowser _webBrowser;
        private LoadingIndicator _wbLoadingIndicator;

        /// <summary>
        /// The pivot on screen for a native card, along with its cached item list. RemovePivot
        /// detaches both before another card is loaded.
        /// </summary>
        private Pivot _currentPivot;
        private List<PivotItem> _currentPivotItems;

		public Home()
		{
            InitializeComponent();

            // The as cast yields null if the resource is not a Brush.
            _foregroundBrush = Application.Current.Resources[Constants.ForegroundBrush] as Brush;
        }

        /// <summary>
        /// Loaded can fire again when this same instance is shown after a back navigation, so the
        /// one-time setup below is gated on _isNewPage. The return animation and the browser
        /// restore, by contrast, are checked on every load.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Play the return zoom animation on startup if returning from settings
            if( _isCurrentPage &&
                State.ContainsKey( NeedsBackwardInAnimationKey ) &&
                bool.Parse( State[NeedsBackwardInAnimationKey].ToString() ) )
            {
                // OnNavigatedTo has already set LayoutRoot.Opacity to 0 under this same condition.
                // Begin is posted to the dispatcher so it runs after the current load pass, and
                // its completion handler clears the background and resumes refreshers.
                var turnstile = new BetterTurnstileTransition { Mode = TurnstileTransitionMode.BackwardIn };
                _transition = turnstile.GetTransition( LayoutRoot );
                _transition.Completed += OnBackwardInStoryboardCompleted;
                Dispatcher.BeginInvoke( () => _transition.Begin() );
            }

            // Localize the application bar
            ( ApplicationBar.Buttons[0] as ApplicationBarIconButton ).Text = StringLibrary.ButtonEditList;

            // Only a new page instance needs to hook the Obscured event
            // and potentially load a card.
            if( _isNewPage )
            {
                // The page binds straight to the shared singleton. The handler added next reacts
                // to feed, card and start-up error changes for as long as this instance lives.
                DataContext = ShellViewModel.Instance;
                ShellViewModel.Instance.PropertyChanged += ShellViewModelPropertyChanged;
                // A start-up failure reported before this page loaded is shown as well.
                if( ShellViewModel.Instance.StartupError )
                {
                    // Covers an error raised before this page subscribed, since no change
                    // notification for it will follow.
                    startupError.Visibility = Visibility.Visible;
                }

                // Pause refreshes while the root frame is obscured
                var rootFrame = (PhoneApplicationFrame)Application.Current.RootVisual;
                // These handlers are attached only once per instance, because this block runs only
                // while _isNewPage is true.
                rootFrame.Obscured += rootFrame_Obscured;
                rootFrame.Unobscured += rootFrame_Unobscured;

                // If we already have a selected card to load, do so
                if( ShellViewModel.Instance.ShellFeed != null )
                {
                    // If the feed is already present, the card is loaded now instead of waiting
                    // for a SelectedCard change notification.
                    LoadCard();
                }
            }

            // Check for any backward navigation parameters to determine if we need to start the internal
            // browser
            if( State.ContainsKey( UrlKey ) )
            {
                Uri uri;

                // An empty or relative value fails TryCreate. This is how the empty string written
                // by InternalWebBrowserClosed keeps the browser from reopening.
                if( Uri.TryCreate( State[UrlKey].ToString(), UriKind.Absolute, out uri ) )
                {
                    var browserTask = new InternalWebBrowserTask { URL = uri };
                    browserTask.Show();
                }
            }
        }

        /// <summary>
        /// Completion of the ForwardOut turnstile started by NavigateToSettings. Navigation happens
        /// only after the page has finished animating out.
        /// </summary>
        private void OnForwardOutStoryboardCompleted( object sender, EventArgs e )
        {
            _transition.Completed -= OnForwardOutStoryboardCompleted;
            NavigationService.Navigate( new Uri( "/Views/Settings.xaml", UriKind.Relative ) );
        }

        private void OnBackwardInStoryboardCompleted( object sender, EventArgs e )
        {
            _transition.Completed -= OnBackwardInStoryboardCompleted;
            // Clears the black app background set in NavigateToSettings, then tries to resume
            // refreshers, subject to Resume's own checks.
            ResetState();
        }

        private void ResetState()
        {
            Application.Current.SetBackgroundColor( null );
            Resume( false );
        }

        /// <summary>
        /// Switches on the singleton's property names; any other property change is ignored.
        /// </summary>
        private void ShellViewModelPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            switch( e.PropertyName )
            {
                case ShellViewModel.ShellFeedPropertyName:
                    {
                        // A new shell feed makes every cached pivot, item list and stored content
                        // stale, so the next CreatePivot builds fresh ones. The pivot on screen
                        // stays until LoadCard runs again.
                        _pivots.Clear();
                        _pivotItems.Clear();
                        _pivotItemContent.Clear();
                        break;
                    }

                case ShellViewModel.SelectedCardPropertyName:
                    {
                        // Rebuilds the whole content area for the newly selected card.
                        LoadCard();
                        break;
                    }
                case ShellViewModel.StartupErrorPropertyName:
                    {
                        startupError.Visibility = Visibility.Visible;
                        break;
                    }
            }
        }

        protected override void OnNavigatedFrom( NavigationEventArgs e )
        {
            base.OnNavigatedFrom( e );

            _isCurrentPage = false;

            // Check to see if we're navigating away from the page to an external source. If so,
            // pause the refresh.
            if( e.Uri != null && !e.Uri.OriginalString.Equals( Constants.ExternalUri ) )
            {
                // Any navigation with a Uri other than Constants.ExternalUri is treated as an
                // in-app move, so the return plays the turnstile. A null Uri or the external one
                // takes the else branch, which leaves the flag false and pauses the ticker and
                // ads.
                State[NeedsBackwardInAnimationKey] = bool.TrueString;
            }
            else
            {
                State[NeedsBackwardInAnimationKey] = bool.FalseString;

                // Pause refreshes while we're navigated away
                bottomLine.Pause();
                // Only the ticker and ad refresh stop here. The view-model timers are paused only
                // through Pause, which NavigateToSettings calls before leaving.
                adViewer.DisableRefresh();
            }

            _isNavigating = false;
            // From now on, OnLoaded treats this instance as a returning page and skips the
            // one-time setup.
            _isNewPage = false;

            // The static browser events are dropped while away so that a hidden instance gets no
            // callbacks; OnNavigatedTo adds them back on each visit.
            InternalWebBrowserTask.InternalWebBrowserClosed -= InternalWebBrowserClosed;
            InternalWebBrowserTask.InternalWebBrowserOpened -= InternalWebBrowserOpened;

        }


        protected override void OnNavigatedTo( NavigationEventArgs e )
        {
            base.OnNavigatedTo( e );

            _isCurrentPage = true;

            // This section sets up our transition from the Splash Page
            if( App.Settings.HasShownHelpSplash )
            {
                // Once the help splash has been seen, the overlay is removed and the pivot accepts
                // touches here. Otherwise, hit testing is turned on only by hlbHelpSplash_Click.
                hlbHelpSplash.Visibility = Visibility.Collapsed;

                // Pivot navigation through cards may now commence
                PivotRoot.IsHitTestVisible = true;
            }

            ApplicationBar.IsVisible = false;

            // Start play when we navigate from Settings back to Home via the TurnstileTransition
            if( State.ContainsKey( NeedsBackwardInAnimationKey ) &&
                bool.Parse( State[NeedsBackwardInAnimationKey].ToString() ) )
            {
                LayoutRoot.Opacity = 0; // Prevent the Home screen from appearing before animation completes
            }
            else // If not navigating from Settings, immediately start the refresh timer, mask multiple timers
            {
                // Resume checks _isCurrentPage and every overlay flag itself, so this call does
                // nothing while an overlay is still open.
                Resume( false );
            }

            // Display splash screen if this is a new page on activation
            if( PhoneApplicationService.Current.StartupMode == StartupMode.Activate && _isNewPage )
            {
                // The splash extras appear only when the app is activated and this is a new page
                // instance. DropSplash hides them once content is ready.
                if( !string.IsNullOrEmpty( App.Settings.DidYouKnow ) )
                {
                    didYouKnowPanel.Visibility = Visibility.Visible;
                    txtDidYouKnow.Text = App.Settings.DidYouKnow;
                    labelDidYouKnow.Text = StringLibrary.LabelDidYouKnow;
                }

                // Get Version Number from the assembly name
                txtVersion.Visibility = Visibility.Visible;
                var regex = new Regex( @"Version=([0-9.]*[1-9])(\.|,)" );
                var match = regex.Match( Assembly.GetExecutingAssembly().FullName );

                txtVersion.Text = "Version " + match.Groups[1].Value;
            }
            else
            {
                // Hide splash screen
                splash.Visibility = Visibility.Collapsed;
            }

            if( _webBrowser != null )
            {
                // A web view left over from an earlier card is made transparent on arrival.
                _webBrowser.Opacity = 0;
            }

            // Subscribe to InternalWebBrowserTask events
            InternalWebBrowserTask.InternalWebBrowserClosed += InternalWebBrowserClosed;
            // Paired with the removals in OnNavigatedFrom, so each visit holds one subscription to
            // each static event.
            InternalWebBrowserTask.InternalWebBrowserOpened += InternalWebBrowserOpened;
        }

        /// <summary>
        /// Stops all three refreshers unconditionally. Callers set their overlay flag first, so a
        /// later Resume cannot restart them while that overlay is open.
        /// </summary>
        private void Pause()
        {
            adViewer.DisableRefresh();
            bottomLine.Pause();
            ShellViewModel.Instance.PauseRefreshTimers();
        }

        private void Resume( bool delayRefresh )
        {
            // For example, if the frame is unobscured while the card selector is open,
            // _rootFrameObscured becomes false but _cardSelectorOpen is still true, so nothing
            // restarts until CardViewClosed or SelectorClosed calls Resume(true).
            if( _isCurrentPage && !_rootFrameObscured && !_internalWebBrowserOpen && !_cardSelectorOpen )
            {
                adViewer.EnableRefresh();
                bottomLine.Resume();
                // delayRefresh is passed through to the view model. It is true after an overlay
                // closes and false after navigation, unobscuring or the return animation.
                ShellViewModel.Instance.ResumeRefreshTimers( delayRefresh );
            }
        }

        private void rootFrame_Obscured( object sender, ObscuredEventArgs e )
        {
            // The flag is set before pausing, so any Resume arriving in between is refused.
            _rootFrameObscured = true;
            Pause();
        }

        private void rootFrame_Unobscured( object sender, EventArgs e )
        {
            _rootFrameObscured = false;
            Resume( false );
        }

        private void InternalWebBrowserOpened( object sender, EventArgs e )
        {
            _internalWebBrowserOpen = true;

            // sender is expected to be the task; any other sender leaves the stored URL unchanged.
            var task = sender as InternalWebBrowserTask;

            if( task != null && task.URL != null )
            {
                // Stored so that a page rebuilt from State can reopen this URL in OnLoaded.
                State[UrlKey] = task.URL.OriginalString;
            }

            Pause();
        }

        private void InternalWebBrowserClosed( object sender, EventArgs e )
        {
            _internalWebBrowserOpen = false;
            // Overwritten with an empty string rather than removed, which OnLoaded then fails to
            // parse, so the browser is not reopened.
            State[UrlKey] = string.Empty;
            Resume( true );
        }

        private void CardViewOpened( object sender, CardViewOpenedEventArgs e )
        {
            _cardSelectorOpen = true;
            Pause();
        }

        private void CardViewClosed( object sender, CardViewClosedEventArgs e )
        {
            // Closing the card view either leads into the settings selector, when btnEdit_Click
            // asked for it, or ends the selector session.
            if( _openSettingsSelector )
            {
                _openSettingsSelector = false;
                // _cardSelectorOpen stays true while the SettingsSelector is open, so refreshers
                // stay paused until SelectorClosed.
                var settingsSelector = new SettingsSelector( _selectedCard.Card.Title.Sport );

                // The selector follows the settings view model's branch feed, loading flag and
                // error through bindings. This is how the LoadBranchFeed call in btnEdit_Click
                // reaches it.
                settingsSelector.SetBinding( SettingsSelector.DataProperty,
                                             new Binding( "BranchFeed" ) { Source = ShellViewModel.Instance.Settings } );
                settingsSelector.SetBinding( SettingsSelector.IsLoadingProperty,
                                             new Binding( "LoadingBranch" ) { Source = ShellViewModel.Instance.Settings } );
                settingsSelector.SetBinding( SettingsSelector.LoadingErrorProperty,
                                             new Binding( "BranchFeedError" ) { Source = ShellViewModel.Instance.Settings } );

                settingsSelector.SelectorClosed += SelectorClosed;
                settingsSelector.OpenPopup();
            }
            else
            {
                _cardSelectorOpen = false;
                // CreatePivot skips restoring content while the selector is open, so the content
                // is put back here before resuming.
                RestorePivotContent();
                Resume( true );
            }
        }

        private void SelectorClosed( object sender, SelectorClosedEventArgs e )
        {
            _cardSelectorOpen = false;
            RestorePivotContent();
            Resume( true );
        }

        private void cardSelector_FilterChanged( object sender, SelectedItemChangedEventArgs e )
        {
            // An item that is not a NativeViewGroupFilter sets the filter to null.
            ShellViewModel.Instance.SelectedCard.SelectedFilter = e.Item as NativeViewGroupFilter;
        }

        private void cardSelector_CardChanged( object sender, SelectedItemChangedEventArgs e )
        {
            ShellViewModel.Instance.SelectedCard = cardSelector.SelectedCard;
            // The ad is hidden whenever a different card is picked.
            adViewer.Hide();
        }

        /// <summary>
        /// Moves the auto-refresh subscriptions to the view model's selected card and syncs the
        /// selector. It then clears PivotRoot and builds a pivot, a login/add-teams panel or a web
        /// view. It assumes SelectedCard is not null.
        /// </summary>
        private void LoadCard()
        {
            if( _selectedCard != null )
            {
                _selectedCard.AutoRefreshing -= _selectedCard_AutoRefreshing;
                _selectedCard.AutoRefreshCompleted -= _selectedCard_AutoRefreshCompleted;
            }

            _selectedCard = ShellViewModel.Instance.SelectedCard;
            cardSelector.SelectedCard = _selectedCard;
            cardSelector.SelectedFilter = _selectedCard.SelectedFilter;

            _selectedCard.AutoRefreshing += _selectedCard_AutoRefreshing;
            _selectedCard.AutoRefreshCompleted += _selectedCard_AutoRefreshCompleted;

            // RemovePivot detaches the old pivot's content before PivotRoot is cleared, so cached
            // items can be reattached when their sport comes back.
            RemovePivot();
            PivotRoot.Children.Clear();

            if( _selectedCard.Card.NativeView != null )
            {
                // Native cards recolor the shared application brushes, so every control that uses
                // these resources picks up the card's colors.
                Application.Current.SetResourceBrushColor( Constants.SubHeaderBrush, ShellViewModel.Instance.SelectedCard.Card.NativeView.SubheaderColor );
                Application.Current.SetResourceBrushColor( Constants.HeaderBrush, ShellViewModel.Instance.SelectedCard.Card.NativeView.HeaderColor );
                Application.Current.SetResourceBrushColor( Constants.HighlightBrush, ShellViewModel.Instance.SelectedCard.Card.NativeView.HighlightColor );
                Application.Current.SetResourceBrushColor( Constants.SubtleHighlightBrush, ShellViewModel.Instance.SelectedCard.Card.NativeView.HighlightColor, "66" );
                Application.Current.SetResourceBrushColor( Constants.CardBrush, ShellViewModel.Instance.SelectedCard.Card.NativeView.CardBackgroundColor );

                LayoutRoot.SetBackgroundColor( ShellViewModel.Instance.SelectedCard.Card.NativeView.CardBackgroundColor );

                CreatePivot();
            }
            else
            {
                Application.Current.SetResourceBrushColor( Constants.SubHeaderBrush, null );

                // The My Teams card without a native view shows login and add-teams links; every
                // other non-native card is shown as a web page.
                if( _selectedCard == ShellViewModel.Instance.MyTeamsCard )
                {
                    CreateSettingsButton();
                }
                else
                {
                    CreateWebView();
                }

                // Native cards drop the splash later, from OnPivotItemLoaded, once an item has
                // loaded.
                DropSplash();
            }
        }

        private void DropSplash()
        {
            // The visibility check means hiding is queued only while the splash is shown. The work
            // is deferred through InvokeOnCompositionTargetRendering instead of running at once.
            if( splash.Visibility == Visibility.Visible )
            {
                ApplicationExtensions.InvokeOnCompositionTargetRendering( () =>
                                                                        {
                                                                            didYouKnowPanel.Visibility = Visibility.Collapsed;
                                                                            splash.Visibility = Visibility.Collapsed;
                                                                            txtVersion.Visibility = Visibility.Collapsed;
                                                                        }
                    );
            }
        }

        /// <summary>
        /// Builds the My Teams panel of two large text links: one to the login page and one to
        /// Settings with the turnstile. It is placed first in PivotRoot.
        /// </summary>
        private void CreateSettingsButton()
        {
            LayoutRoot.SetBackgroundColor( Colors.Black );

            var loginButton = new HyperlinkButton
            {
                Style = Application.Current.Resources["HyperlinkButtonBase"] as Style,
                Margin = new Thickness( 12, 12, 12, 12 ),
                VerticalAlignment = VerticalAlignment.Top,
                Content = new TextBlock
                {
                    Style = Application.Current.Resources["NORROVIOTextLargeStyle"] as Style,
                    Foreground = _foregroundBrush,
                    TextWrapping = TextWrapping.Wrap,
                    Text = StringLibrary.LabelLogin
                }
            };

            var btnOpenSettings = new HyperlinkButton
            {
                Style = Application.Current.Resources["HyperlinkButtonBase"] as Style,
                Margin = new Thickness( 12, 20, 12, 12 ),
                VerticalAlignment = VerticalAlignment.Top,
                Content = new TextBlock
                {
                    Style = Application.Current.Resources["NORROVIOTextLargeStyle"] as Style,
                    Foreground = _foregroundBrush,
                    TextWrapping = TextWrapping.Wrap,
                    Text = StringLibrary.LabelAddTeams
                }
            };

            // Both buttons get tilt feedback. Their clicks go through the same navigation helpers
            // as the rest of the page, so the _isNavigating guard applies.
            loginButton.Click += ( sender, e ) => NavigateToLogin();
            TiltEffect.SetIsTiltEnabled( loginButton, true );

            btnOpenSettings.Click += ( sender, e ) => NavigateToSettings( true );
            TiltEffect.SetIsTiltEnabled( btnOpenSettings, true );

            var panel = new StackPanel();
            panel.Children.Add( loginButton );
            panel.Children.Add( btnOpenSettings );

            PivotRoot.Children.Insert( 0, panel );
        }

        private void CreateWebView()
        {
            // An empty card color falls back to black for both the shared card brush and the
            // layout background.
            if( string.IsNullOrEmpty( _selectedCard.Card.CardBackgroundColor ) )
            {
                Application.Current.SetResourceBrushColor( Constants.CardBrush, "#000000" );
                LayoutRoot.SetBackgroundColor( Colors.Black );
            }
            else
            {
                Application.Current.SetResourceBrushColor( Constants.CardBrush, _selectedCard.Card.CardBackgroundColor );
                LayoutRoot.SetBackgroundColor( _selectedCard.Card.CardBackgroundColor );
            }

            _wbLoadingIndicator = new LoadingIndicator { Margin = new Thickness( 12, 60, 0, 0 ) };
            // Scripts are enabled so the page can raise ScriptNotify. The control stays
            // transparent until _webBrowser_LoadCompleted shows it and stops the indicator.
            _webBrowser = new WebBrowser { Source = _selectedCard.Card.Url, IsScriptEnabled = true, Opacity = 0 };
            _webBrowser.Loaded += _webBrowser_Loaded;
            _webBrowser.LoadCompleted += _webBrowser_LoadCompleted;
            _webBrowser.ScriptNotify += _webBrowser_ScriptNotify;
            PivotRoot.Children.Insert( 0, _webBrowser );
            // Both are inserted at index 0, so the indicator ends up first and the browser second
            // among PivotRoot's children.
            PivotRoot.Children.Insert( 0, _wbLoadingIndicator );
        }

        void _webBrowser_ScriptNotify( object sender, NotifyEventArgs e )
        {
            try
            {
                // Page script can open a link in the internal browser by sending any string that
                // starts with http, in any case. Other messages are ignored, and the empty catch
                // drops any exception, such as a malformed URI thrown by new Uri.
                if( e.Value.StartsWith( "http", StringComparison.InvariantCultureIgnoreCase ) )
                {
                    var browserTask = new InternalWebBrowserTask { URL = new Uri( e.Value ) };
                    browserTask.Show();
                }
            }
            catch( Exception ) { }
        }

        private void _webBrowser_Loaded( object sender, RoutedEventArgs e )
        {
            // If Source has not taken effect by the time the control is loaded, navigation is
            // started explicitly with the indicator running.
            if( _webBrowser.Source == null )
            {
                _webBrowser.LoadCompleted += _webBrowser_LoadCompleted;
                _wbLoadingIndicator.IsRunning = true;
                _webBrowser.Navigate( _selectedCard.Card.Url );
            }
        }

        private void _webBrowser_LoadCompleted( object sender, NavigationEventArgs e )
        {
            // The handler removes itself, so later navigations inside the page leave the opacity
            // and the indicator alone.
            _webBrowser.LoadCompleted -= _webBrowser_LoadCompleted;
            _wbLoadingIndicator.IsRunning = false;
            _webBrowser.Opacity = 1;
        }

        /// <summary>
        /// Takes the current pivot off LayoutRoot and nulls each item's Content so the controls are
        /// free to be attached again. The pivot itself stays in _pivots for reuse.
        /// </summary>
        private void RemovePivot()
        {
            if( _currentPivot != null )
            {
                if( LayoutRoot.Children.Contains( _currentPivot ) )
                {
                    LayoutRoot.Children.Remove( _currentPivot );
                }

                // Removed pivot items from the visual tree
                foreach( PivotItem currentItem in _currentPivotItems )
                {
                    currentItem.Content = null;
                }

                // Handlers are removed here and added back by CreatePivot and OnPivotLoaded, so a
                // reused pivot never holds duplicates.
                _currentPivot.Loaded -= OnPivotLoaded;
                _currentPivot.LoadedPivotItem -= OnPivotItemLoaded;
                _currentPivot.SelectionChanged -= OnPivotSelectionChanged;
            }
        }

        /// <summary>
        /// For example, moving to a second card with the same Title.Sport reuses the first card's
        /// pivot and items instead of building new ones from NativeView.Tabs.
        /// </summary>
        private void CreatePivot()
        {
            // If the current card we're trying to create already exists, load it
            if( _pivots.ContainsKey( _selectedCard.Card.Title.Sport ) )
            {
                _currentPivot = _pivots[_selectedCard.Card.Title.Sport];
                _currentPivotItems = _pivotItems[_selectedCard.Card.Title.Sport];

                if( !cardSelector.IsOpen ) // If the card selector is open, we're currently selecting the filter
                {
                    RestorePivotContent();
                }
            }
            else
            {
                _currentPivot = new Pivot { Margin = new Thickness( 0, -37, 0, 0 ), Foreground = _foregroundBrush };
                _currentPivotItems = new List<PivotItem>();

                foreach( Tab tab in ShellViewModel.Instance.SelectedCard.Card.NativeView.Tabs )
                {
                    CreatePivotItem( tab );
                }

                // Add cannot hit a duplicate key here, because the branch above catches any sport
                // already cached.
                _pivots.Add( _selectedCard.Card.Title.Sport, _currentPivot );
                _pivotItems.Add( _selectedCard.Card.Title.Sport, _currentPivotItems );
            }

            // Added on both paths, because RemovePivot detached them from a cached pivot.
            // SelectionChanged is added later, in OnPivotLoaded.
            _currentPivot.Loaded += OnPivotLoaded;
            _currentPivot.LoadedPivotItem += OnPivotItemLoaded;
            PivotRoot.Children.Insert( 0, _currentPivot );
        }

        private void CreatePivotItem( Tab tab )
        {
            // Each tab type becomes its list control, bound by property name to the selected
            // card's feed and error. A TabType outside these six cases leaves Content null, and
            // that null is still recorded in _pivotItemContent.
            var item = new PivotItem { Header = tab.Title.ToLower() };

            switch( tab.TabType )
            {
                case TabType.Scores:
                    {
                        var control = new ScoresList
                        {
                            ChicletType = ShellViewModel.Instance.SelectedCard.Card.NativeView.ChicletType,
                            PopupCommon = ShellViewModel.Instance.SelectedCard.Card.PopupCommon
                        };

                        control.SetBinding( ScoresList.DataProperty,
                                            new Binding( "ScoreFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( ScoresList.RefreshDataProperty,
                            new Binding( "ScoreRefreshFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( ScoresList.ErrorMessageProperty,
                                            new Binding( "ScoresError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        // Starts collapsed; OnPivotItemLoaded makes it visible on a later
                        // dispatcher pass once its item loads.
                        control.Visibility = Visibility.Collapsed;
                        // RefreshNeeded from any tab control goes through TabRefreshNeeded, which
                        // asks the view model's currently selected card to refresh.
                        control.RefreshNeeded += TabRefreshNeeded;
                        
                        item.Content = control;
                        break;
                    }
                case TabType.News:
                    {
                        var control = new NewsList
                        {
                            ShowTeamLogo =
                                ShellViewModel.Instance.SelectedCard == ShellViewModel.Instance.MyTeamsCard
                        };

                        control.SetBinding( NewsList.DataProperty,
                                            new Binding( "NewsFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( NewsList.ErrorMessageProperty,
                                            new Binding( "NewsError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        control.Visibility = Visibility.Collapsed;
                        control.RefreshNeeded += TabRefreshNeeded;

                        item.Content = control;
                        break;
                    }
                case TabType.Standings:
                    {
                        var control = new StandingsList();
                        control.SetBinding( StandingsList.DataProperty,
                                            new Binding( "StandingsFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( StandingsList.ErrorMessageProperty,
                                            new Binding( "StandingsError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        control.Visibility = Visibility.Collapsed;
                        control.RefreshNeeded += TabRefreshNeeded;

                        item.Content = control;
                        break;
                    }
                case TabType.Video:
                    {
                        var control = new VideoList();
                        control.SetBinding( VideoList.DataProperty,
                                            new Binding( "VideoFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( VideoList.ErrorMessageProperty,
                                            new Binding( "VideoError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        control.Visibility = Visibility.Collapsed;
                        control.RefreshNeeded += TabRefreshNeeded;
                        
                        item.Content = control;
                        break;
                    }
                case TabType.Twitter:
                    {
                        var control = new TwitterList();
                        control.SetBinding( TwitterList.DataProperty,
                                            new Binding( "TwitterFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( TwitterList.ErrorMessageProperty,
                                            new Binding( "TwitterError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        control.Visibility = Visibility.Collapsed;
                        control.RefreshNeeded += TabRefreshNeeded;
                        
                        item.Content = control;
                        break;
                    }
                case TabType.Tracker:
                    {
                        var control = new TrackerList
                        {
                            Sport = ShellViewModel.Instance.SelectedCard.Card.PopupCommon.Sport
                        };

                        control.SetBinding( TrackerList.DataProperty,
                                            new Binding( "TrackerFeed" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        control.SetBinding( TrackerList.ErrorMessageProperty,
                                            new Binding( "TrackerError" ) { Source = ShellViewModel.Instance.SelectedCard } );
                        
                        control.Visibility = Visibility.Collapsed;
                        control.RefreshNeeded += TabRefreshNeeded;
                        
                        item.Content = control;
                        break;
                    }
            }

            // Tag keeps the source Tab so that OnPivotLoaded and OnPivotSelectionChanged can map
            // between pivot items and the view model's SelectedTab.
            item.Tag = tab;
            // Each call makes a new PivotItem, so this Add never meets a duplicate key.
            _pivotItemContent.Add( item, item.Content );
            _currentPivotItems.Add( item );
            _currentPivot.Items.Add( item );
        }

        private void TabRefreshNeeded( object sender, EventArgs e )
        {
            ShellViewModel.Instance.SelectedCard.RefreshTab();
        }

        private void OnPivotLoaded( object sender, RoutedEventArgs e )
        {
            // Set the SelectedIndex
            if( ShellViewModel.Instance.SelectedCard.SelectedTab != null )
            {
                // If the remembered tab is not among these items, FirstOrDefault returns null,
                // IndexOf gives -1, and the selection is left alone.
                var item =
                    _currentPivotItems.FirstOrDefault(
                        x => ( x.Tag as Tab ) == ShellViewModel.Instance.SelectedCard.SelectedTab );
                int index = _currentPivotItems.IndexOf( item );

                if( index >= 0 )
                {
                    // The index is applied on a later layout update instead of immediately.
                    _currentPivot.InvokeOnLayoutUpdated( () => _currentPivot.SelectedIndex = index );
                }
            }

            // RemovePivot removes this handler, and it is added again each time the pivot loads.
            _currentPivot.SelectionChanged += OnPivotSelectionChanged;
        }

        private void OnPivotItemLoaded( object sender, PivotItemEventArgs e )
        {
            // Make the content visible again on the next layout change
            var content = e.Item.Content as FrameworkElement;

            if( content != null && content.Visibility == Visibility.Collapsed )
            {
                Dispatcher.BeginInvoke( () => content.Visibility = Visibility.Visible );
            }
               
            // Every item load calls DropSplash, which does nothing once the splash is collapsed.
            DropSplash();
        }

        private void OnPivotSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Writes the Tab stored in Tag back, so the view model remembers the tab for the next
            // time this card's pivot loads.
            ShellViewModel.Instance.SelectedCard.SelectedTab =
                ( _currentPivot.SelectedItem as PivotItem ).Tag as Tab;
        }

        private void RestorePivotContent()
        {
            // No pivot has been built yet, so there is nothing to restore.
            if( _currentPivotItems == null )
            {
                return;
            }

            foreach( PivotItem item in _currentPivotItems )
            {
                // Only items with null Content are refilled, so repeated calls change nothing.
                if( item.Content == null && _pivotItemContent.ContainsKey( item ) )
                {
                    item.Content = _pivotItemContent[item];
                }
            }
        }

        private void hlbSettings_Click( object sender, RoutedEventArgs e )
        {
            NavigateToSettings( true );
        }

        private void NavigateToSettings( bool useTransition )
        {
            // Repeated taps are ignored until OnNavigatedFrom clears _isNavigating.
            if( !_isNavigating )
            {
                _isNavigating = true;

                // On return, refreshers restart from OnNavigatedTo, or from ResetState after the
                // BackwardIn animation.
                Pause();

                if( useTransition )
                {
                    // The app background turns black for the animation, and ResetState clears it
                    // after the return.
                    Application.Current.SetBackgroundColor( Colors.Black );
                    var turnstile = new BetterTurnstileTransition { Mode = TurnstileTransitionMode.ForwardOut };
                    _transition = turnstile.GetTransition( LayoutRoot );
                    _transition.Completed += OnForwardOutStoryboardCompleted;
                    Dispatcher.BeginInvoke( () => _transition.Begin() );
                }
                else
                {
                    // Without a transition, the navigation goes through Application.Current
                    // instead of this page's NavigationService.
                    Application.Current.Navigate( new Uri( "/Views/Settings.xaml", UriKind.Relative ) );
                }
            }
        }

        private void NavigateToLogin()
        {
            // Does nothing when the shell feed has no login feed. The feed URI is escaped so its
            // own query characters stay inside the single uri parameter.
            if( ShellViewModel.Instance.ShellFeed.Feeds.LoginFeed != null )
            {
                NavigationService.Navigate(
                    new Uri( string.Format( "/Views/Login.xaml?title={0}&uri={1}",
                                            StringLibrary.LabelMyNORROVIO,
                                            Uri.EscapeDataString( ShellViewModel.Instance.ShellFeed.Feeds.LoginFeed.OriginalString ) ),
                             UriKind.Relative ) );
            }
        }

        private void btnEdit_Click( object sender, EventArgs e )
        {
            // In card mode, the edit button goes straight to Settings without the turnstile.
            // Otherwise it sets _openSettingsSelector and starts loading the branch feed, and
            // CardViewClosed reads the flag to open the SettingsSelector.
            cardSelector.CloseCardView();

            if( cardSelector.CurrentMode == CardSelector.Mode.Cards )
            {
                NavigateToSettings( false );
            }
            else
            {
                _openSettingsSelector = true;
                ShellViewModel.Instance.Settings.LoadBranchFeed( _selectedCard.Card.NativeView.Groups.SettingUrl );
            }
        }

        private void hlbHelpSplash_Click( object sender, RoutedEventArgs e )
        {
            // Enables the pivot and stores the setting, so later visits to OnNavigatedTo skip the
            // help overlay.
            PivotRoot.IsHitTestVisible = true;
            App.Settings.HasShownHelpSplash = true;
            hlbHelpSplash.FadeOut();
        }

        void _selectedCard_AutoRefreshing( object sender, EventArgs e )
        {
            // Posted to the UI dispatcher, so the progress bar is touched only on the UI thread,
            // whichever thread raises the card event.
            Deployment.Current.Dispatcher.BeginInvoke( () =>
                                                       {
                                                           backgroundProgressBar.Visibility = Visibility.Visible;
                                                           backgroundProgressBar.IsIndeterminate = true;
                                                       } );
        }

        void _selectedCard_AutoRefreshCompleted( object sender, EventArgs e )
        {
            // Undoes the AutoRefreshing handler's changes, again through the UI dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke( () =>
                                                       {
                                                           backgroundProgressBar.Visibility = Visibility.Collapsed;
                                                           backgroundProgressBar.IsIndeterminate = false;
                                                       } );
        }
	}
}
