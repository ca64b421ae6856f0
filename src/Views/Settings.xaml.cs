/*
 * Settings page whose content is generated from the settings feed held by
 * ShellViewModel.Instance.Settings. On each arrival it subscribes to web browser and view-model
 * events, starts a Load, and rebuilds the UI both immediately and again whenever the feed property
 * changes. A section with a Toggle list becomes a Pivot whose items hold their own sections, and
 * every other section becomes either a sortable list or a stack of toggles and hyperlink cells.
 * Generated controls are recorded in tracking lists so that ResetUI can detach the page's handlers
 * before each rebuild. Turnstile transitions on LayoutRoot frame every page change: the back key
 * plays BackwardOut and then calls GoBack, while a login cell plays ForwardOut and then navigates
 * to the login page.
 */
namespace NORROVIO.ScoreCenter.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using Microsoft.Phone.Controls;
    using Common;
    using NORROVIO.ScoreCenter.Controls;
    using Models;
    using Services;
    using Utilities;
    using ViewModels;

    public partial class Settings
    {
        /// <summary>
        /// Page State key holding the last selected pivot index as a string; pivot_Loaded reads it
        /// back.
        /// </summary>
        private const string SelectedPivotIndexKey = "SelectedPivotIndex";
        /// <summary>
        /// Page State key written by OnNavigatedFrom that tells OnLoaded whether to play the
        /// BackwardIn turnstile instead of ForwardIn.
        /// </summary>
        private const string NeedsBackwardInAnimationKey = "NeedsBackwardInAnimation";

        /// <summary>
        /// Branch selector opened from a Branch cell; OnBackKeyPress cancels the back key while it
        /// is open.
        /// </summary>
        private SettingsSelector _selector;
        /// <summary>
        /// Transition currently playing; each Completed handler removes itself from it, so every
        /// handler fires once per transition.
        /// </summary>
        private ITransition _transition;
        /// <summary>
        /// Set when a BackwardOut or login ForwardOut starts, so repeated back presses during the
        /// animation start nothing new; cleared in OnNavigatedFrom.
        /// </summary>
        private bool _isNavigating;
        /// <summary>
        /// Tracked through the InternalWebBrowserTask events; while true the back key passes
        /// through uncancelled and OpenWebView does nothing.
        /// </summary>
        private bool _isWebTaskOpen;
        private bool _isContextMenuOpen;
        /// <summary>
        /// Header of the section whose first cell is a Login cell; if several such sections exist,
        /// the last one built wins.
        /// </summary>
        private string _loginTitle;
        /// <summary>
        /// Relative path taken from the clicked login cell; it is appended to the feed's BaseURL
        /// when navigating.
        /// </summary>
        private string _loginUrl;

        /// <summary>
        /// Controls built by the current UI, kept only so ResetUI can unsubscribe the page's
        /// handlers from them.
        /// </summary>
        private readonly List<SortableList> _currentSortableLists = new List<SortableList>();
        private readonly List<HyperlinkButton> _currentHlbs = new List<HyperlinkButton>();
        private readonly List<ToggleSwitch> _currentToggles = new List<ToggleSwitch>();
        private readonly List<Pivot> _currentPivots = new List<Pivot>();

        public Settings()
        {
            InitializeComponent();
            // The layout starts fully transparent, before OnLoaded chooses an entry transition for
            // LayoutRoot and begins it.
            LayoutRoot.Opacity = 0;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The flag is True only after leaving to a page other than Constants.ExternalUri. For
            // example, coming back from the login page plays BackwardIn, while a first arrival has
            // no key and plays ForwardIn.
            if (this.State.ContainsKey(NeedsBackwardInAnimationKey) && bool.Parse(this.State[NeedsBackwardInAnimationKey].ToString()))
            {
                var turnstile = new BetterTurnstileTransition
                {
                    
                    Mode = TurnstileTransitionMode.BackwardIn
                };

                _transition = turnstile.GetTransition(LayoutRoot);
                _transition.Completed += OnBackwardInStoryboardCompleted;

                // The Dispatcher defers Begin until after the Loaded handling returns.
                this.Dispatcher.BeginInvoke(() => this._transition.Begin());
            }

            else
            {
                var turnstile = new BetterTurnstileTransition
                {
                    
                    Mode = TurnstileTransitionMode.ForwardIn
                };

                _transition = turnstile.GetTransition(LayoutRoot);
                _transition.Completed += OnForwardInStoryboardCompleted;

                this.Dispatcher.BeginInvoke(() => this._transition.Begin());
            }
        }

        private void OnForwardOutStoryboardCompleted(object sender, EventArgs e)
        {
            // After the forward-out animation, the page navigates to the login page; both values
            // are escaped so that characters such as "&" cannot break the query string.
            this._transition.Completed -= OnForwardOutStoryboardCompleted;
            // The login page gets its title and its address escaped as data strings, the address
            // built from the feed's base URL plus the relative path stored from the clicked cell.
            this.NavigationService.Navigate(new Uri(string.Format("/Views/Login.xaml?title={0}&uri={1}", 
                Uri.EscapeDataString(_loginTitle), Uri.EscapeDataString(ShellViewModel.Instance.Settings.SettingsFeed.SettingsScreenFeed.BaseURL + this._loginUrl)), 
                                                                                                                        UriKind.Relative));
        }

        private void OnForwardInStoryboardCompleted(object sender, EventArgs e)
        {
            this._transition.Completed -= OnForwardInStoryboardCompleted;
        }

        private void OnBackwardInStoryboardCompleted(object sender, EventArgs e)
        {
            this._transition.Completed -= OnBackwardInStoryboardCompleted;
        }

        private void OnBackwardOutStoryboardCompleted(object sender, EventArgs e)
        {
            this._transition.Completed -= OnBackwardOutStoryboardCompleted;
            // This is the real back navigation: OnBackKeyPress cancelled the system press and only
            // started the BackwardOut animation.
            this.NavigationService.GoBack();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // These handlers are removed on every departure and added again in OnNavigatedTo, so
            // an off-screen page does not react to browser or feed events.
            InternalWebBrowserTask.InternalWebBrowserClosed -= InternalWebBrowserClosed;
            InternalWebBrowserTask.InternalWebBrowserOpened -= InternalWebBrowserOpened;
            ShellViewModel.Instance.Settings.PropertyChanged -= OnSettingsPropertyChanged;

            // A null Uri or the external URI stores False, so the next load plays ForwardIn rather
            // than BackwardIn.
            if (e.Uri != null && !e.Uri.OriginalString.Equals(Constants.ExternalUri))
                this.State[NeedsBackwardInAnimationKey] = bool.TrueString;
            else
                this.State[NeedsBackwardInAnimationKey] = bool.FalseString;

            // Cleared so that, after returning, a back press can start a new BackwardOut.
            this._isNavigating = false;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Application.Current.SetBackgroundColor(Colors.Black);
            InternalWebBrowserTask.InternalWebBrowserClosed += InternalWebBrowserClosed;
            InternalWebBrowserTask.InternalWebBrowserOpened += InternalWebBrowserOpened;
            ShellViewModel.Instance.Settings.PropertyChanged += OnSettingsPropertyChanged;
            // The UI is built right away from whatever feed is already held; if it is still null,
            // CreateSettingsUI keeps the loading indicator running until the SettingsFeed change
            // triggers a rebuild.
            ShellViewModel.Instance.Settings.Load();
            this.CreateSettingsUI();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new feed rebuilds the whole UI, while a non-empty error clears it and shows the
            // message in the loading indicator, where a tap retries the load.
            if (e.PropertyName == SettingsViewModel.SettingsFeedPropertyName)
                this.CreateSettingsUI();

            else if (e.PropertyName == SettingsViewModel.SettingsErrorPropertyName && !string.IsNullOrEmpty(ShellViewModel.Instance.Settings.SettingsError))
            {
                this.ResetUI();
                LoadingIndicator.IsRunning = true;
                LoadingIndicator.ErrorMessage = ShellViewModel.Instance.Settings.SettingsError;
            }
        }

        private void InternalWebBrowserClosed(object sender, EventArgs e)
        {
            this._isWebTaskOpen = false;
        }

        private void InternalWebBrowserOpened(object sender, EventArgs e)
        {
            this._isWebTaskOpen = true;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Checks run in order: an open context menu, then an open selector, each swallowing
            // the press without any transition.
            if (this._isContextMenuOpen)
            {
                e.Cancel = true;
                return;
            }

            if (this._selector != null && this._selector.IsOpen)
            {
                e.Cancel = true;
                return;
            }

            // With no web task open, the page cancels the system back and plays BackwardOut
            // itself; OnBackwardOutStoryboardCompleted then calls GoBack.
            if (!this._isWebTaskOpen)
            {
                e.Cancel = true;

                // While a transition is already leaving the page, further presses are cancelled
                // and ignored.
                if (!this._isNavigating)
                {
                    this._isNavigating = true;
                    var turnstile = new BetterTurnstileTransition
                    {
                        Mode = TurnstileTransitionMode.BackwardOut
                    };
                    this._transition = turnstile.GetTransition(LayoutRoot);
                    this._transition.Completed += OnBackwardOutStoryboardCompleted;

                    this.Dispatcher.BeginInvoke(() => this._transition.Begin());
                }
            }
        }

        private void CreateSettingsUI()
        {
            // Old controls lose their handlers before new ones are built, so rebuilding twice
            // never leaves duplicate subscriptions on tracked controls.
            this.ResetUI();

            if (ShellViewModel.Instance.Settings.SettingsFeed != null)
            {

                this.LoadingIndicator.IsRunning = false;
                this.LoadingIndicator.ErrorMessage = string.Empty;

                foreach (var section in ShellViewModel.Instance.Settings.SettingsFeed.SettingsScreenFeed.Sections)
                {
                    // Sections carrying a Toggle list become pivots and the rest become plain
                    // sections; a null result, from an empty section, is skipped.
                    var output = section.Toggle != null ? this.CreatePivot(section) : this.CreateSection(section);
                    if (output != null)
                        this.DynamicRoot.Children.Add(output);
                }
            }
            else
                this.LoadingIndicator.IsRunning = true;
        }

        private UIElement CreateSection(SectionItem element)
        {
            // An empty Contents list yields no UI.
            if (element.Contents.Any() == false)
                return null;

            // The first cell decides the section's form: if it is Editable, the whole Contents
            // list goes to a sortable list and the types of the later cells are ignored.
            if (element.Contents.First().CellTypeEnum == CellType.Editable)
            {
                var sortableList = new SortableList { Data = element.Contents };
                sortableList.GestureStarted += this.sortList_GestureStarted;
                sortableList.GestureCompleted += this.sortList_GestureCompleted;
                sortableList.MenuOpened += this.sortList_MenuOpened;
                sortableList.MenuClosed += this.sortList_MenuClosed;
                return sortableList;
            }

            if (element.Contents.First().CellTypeEnum == CellType.Login)
                this._loginTitle = element.Header;

            var layoutRoot = new StackPanel();
            foreach (var item in element.Contents)
                layoutRoot.Children.Add(this.CreateItem(item));

            return layoutRoot;
        }

        private UIElement CreateItem(ContentsItem item)
        {
            switch (item.CellTypeEnum)
            {
                // A toggle is on when TitleLine2 is "on" in any letter case: "ON" gives true,
                // while "off" or any other text gives false.
                case CellType.APNSLeaf:
                    var toggle = new ToggleSwitch
                    {
                        Header = item.TitleLine1,
                        IsChecked = item.TitleLine2.Equals("on", StringComparison.InvariantCultureIgnoreCase),
                        Style = Application.Current.Resources["NORROVIOToggleSwitch"] as Style,
                        Tag = item
                    };
                    // The Checked and Unchecked handlers are attached in toggle_Loaded rather than
                    // here.
                    toggle.Loaded += this.toggle_Loaded;
                    this._currentToggles.Add(toggle);
                    return toggle;

                // Login and default cells differ only in their text style; both carry their
                // ContentsItem in Tag, which hlb_Click reads to choose an action.
                case CellType.Login:
                    var loginTb = new TextBlock { Style = Application.Current.Resources["SettingsItemLoginStyle"] as Style, Text = item.TitleLine1 };
                    var loginHlb = new HyperlinkButton { Style = Application.Current.Resources["HyperlinkButtonBase"] as Style, Content = loginTb, Tag = item };
                    loginHlb.Click += this.hlb_Click;
                    this._currentHlbs.Add(loginHlb);
                    return loginHlb;

                default:
                    var tb = new TextBlock { Style = Application.Current.Resources["SettingsItemDefaultStyle"] as Style, Text = item.TitleLine1 };
                    var hlb = new HyperlinkButton { Style = Application.Current.Resources["HyperlinkButtonBase"] as Style, Content = tb, Tag = item };
                    hlb.Click += this.hlb_Click;
                    this._currentHlbs.Add(hlb);
                    return hlb;
            }
        }

        private void toggle_Loaded(object sender, RoutedEventArgs e)
        {
            var toggleSwitch = sender as ToggleSwitch;
            // Attached on the first load only: a toggle in a pivot item loads again each time its
            // item is shown.
            toggleSwitch.Loaded -= toggle_Loaded;
            toggleSwitch.Checked += toggle_Checked;
            toggleSwitch.Unchecked += toggle_Unchecked;
        }

        private UIElement CreatePivot(SectionItem element)
        {
            // A pivot section with no toggle items yields null, which CreateSettingsUI skips.
            if (element.Toggle.Any() == false)
                return null;

            var pivot = new Pivot { Style = Application.Current.Resources["SettingsItemPivotStyle"] as Style };

            // Each toggle item becomes one pivot item holding its own list of sections.
            foreach (var toggleItem in element.Toggle)
                pivot.Items.Add(this.CreatePivotItem(toggleItem));

            this._currentPivots.Add(pivot);
            pivot.Loaded += this.pivot_Loaded;
            return pivot;
        }

        private void pivot_Loaded(object sender, RoutedEventArgs e)
        {
            var pivot = sender as Pivot;

            try
            {
                // Any exception from parsing or applying the saved index is swallowed, which
                // leaves the pivot's default selection in place.
                if (this.State.ContainsKey(SelectedPivotIndexKey))
                    pivot.SelectedIndex = int.Parse(this.State[SelectedPivotIndexKey].ToString());

            }
            catch (Exception) { }

            // The handler is attached after the saved index has been restored.
            pivot.SelectionChanged += this.pivot_SelectionChanged;
        }

        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pivot = sender as Pivot;
            // One key serves every pivot on the page; an index of 2 is stored as "2" and parsed
            // back by pivot_Loaded.
            this.State[SelectedPivotIndexKey] = pivot.SelectedIndex.ToString();
        }

        private UIElement CreatePivotItem(ToggleItem toggleItem)
        {
            // Nested sections go through CreateSection, so the editable, login and empty-section
            // rules apply here too.
            var pivotItem = new PivotItem { Header = toggleItem.Text };

            var layout = new StackPanel();
            foreach (var section in toggleItem.Sections)
            {
                var sectionUi = this.CreateSection(section);
                if (sectionUi != null)
                    layout.Children.Add(sectionUi);
            }
            pivotItem.Content = layout;

            return pivotItem;
        }

        private void ResetUI()
        {
            // The generated controls are removed and the page's handlers are detached from every
            // tracked control, then each list is emptied so the next build starts fresh.
            this.DynamicRoot.Children.Clear();
            foreach (var hlb in this._currentHlbs)
                hlb.Click -= this.hlb_Click;

            this._currentHlbs.Clear();

            foreach (var toggle in this._currentToggles)
            {
                toggle.Loaded -= this.toggle_Loaded;
                toggle.Checked -= this.toggle_Checked;
                toggle.Unchecked -= this.toggle_Unchecked;
            }

            this._currentToggles.Clear();

            foreach (var sortable in this._currentSortableLists)
            {
                sortable.GestureStarted -= this.sortList_GestureStarted;
                sortable.GestureCompleted -= this.sortList_GestureCompleted;
                sortable.MenuOpened -= this.sortList_MenuOpened;
                sortable.MenuClosed -= this.sortList_MenuClosed;
            }

            this._currentSortableLists.Clear();

            foreach (var pivot in this._currentPivots)
            {
                pivot.Loaded -= this.pivot_Loaded;
                pivot.SelectionChanged -= this.pivot_SelectionChanged;
            }

            this._currentPivots.Clear();
        }

        private void hlb_Click(object sender, RoutedEventArgs e)
        {
            var hlb = sender as HyperlinkButton;
            var ci = hlb.Tag as ContentsItem;
            // The action depends on the cell type; Reset, and any type not listed, does nothing.
            switch (ci.CellTypeEnum)
            {
                case CellType.Login:
                    // The path is stored for OnForwardOutStoryboardCompleted, which runs after the
                    // ForwardOut started by NavigateToLogin.
                    this._loginUrl = ci.OnSelected;
                    this.NavigateToLogin();
                    break;

                case CellType.Branch:
                    // The branch feed starts loading before the selector opens. The selector's
                    // data, loading state and error are bound to BranchFeed, LoadingBranch and
                    // BranchFeedError, so the popup follows the load as it progresses.
                    ShellViewModel.Instance.Settings.LoadBranchFeed(ci);
                    // Keeping the selector in a field lets OnBackKeyPress check IsOpen.
                    this._selector = new SettingsSelector(ci.TitleLine1);
                    this._selector.SetBinding(SettingsSelector.DataProperty, new Binding("BranchFeed") { Source = ShellViewModel.Instance.Settings });
                    this._selector.SetBinding(SettingsSelector.IsLoadingProperty, new Binding("LoadingBranch") { Source = ShellViewModel.Instance.Settings });
                    this._selector.SetBinding(SettingsSelector.LoadingErrorProperty, new Binding("BranchFeedError") { Source = ShellViewModel.Instance.Settings });
                    this._selector.OpenPopup();
                    break;

                case CellType.WebView:
                    OpenWebView(ci);
                    break;

                case CellType.Reset:
                    break;
            }
        }

        private void toggle_Unchecked(object sender, RoutedEventArgs e)
        {
            var toggleSwitch = sender as ToggleSwitch;
            var ci = toggleSwitch.Tag as ContentsItem;
            // The cell and its new state go to the view model; Unchecked passes false and Checked
            // passes true.
            ShellViewModel.Instance.Settings.ExecuteToggle(ci, false);
        }

        private void toggle_Checked(object sender, RoutedEventArgs e)
        {
            var toggleSwitch = sender as ToggleSwitch;
            var ci = toggleSwitch.Tag as ContentsItem;
            ShellViewModel.Instance.Settings.ExecuteToggle(ci, true);
        }

        private void OpenWebView(ContentsItem ci)
        {
            var url = ci.OnSelected.StartsWith("http://") || ci.OnSelected.StartsWith("https://") ? ci.OnSelected : ShellViewModel.Instance.Settings.SettingsFeed.SettingsScreenFeed.BaseURL + ci.OnSelected;
            Uri address;

            //  Bail out if there is a web task already open or if the URL is invalid
            if (this._isWebTaskOpen || string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out address))
                return;

            // For crash-report cells, the stored error data is posted to the address instead of
            // opening a browser, and OnErrorSubmitted handles the reply.
            if (ci.CrashReport)
                WebRequestService.Current.QueueHighPriorityPostRequest(address, RequestHelper.Headers, CrashHandler.GetLastErrorData(), this.OnErrorSubmitted);
            else
            {
                var webBrowserTask = new InternalWebBrowserTask() { URL = address };
                webBrowserTask.Show();
            }
        }

        private void OnErrorSubmitted(QueueResponse response)
        {
            try
            {
                // On success, the stored error data is cleared and the response body is shown as
                // HTML in a browser task opened through the Dispatcher. On an error response or an
                // exception, the data is kept and nothing is shown.
                if (!response.HasError)
                {
                    CrashHandler.ClearLastErrorData();

                    string html;
                    using (var sr = new StreamReader(response.ResponseStream))
                        html = sr.ReadToEnd();

                    this.Dispatcher.BeginInvoke(() =>
                                                {
                                                    var webBrowserTask = new InternalWebBrowserTask() { IgnoreBackStack = true, Html = html, };
                                                    webBrowserTask.Show();
                                                });
                }

            }
            catch (Exception) { }
        }

        private void NavigateToLogin()
        {
            // The flag is set before the animation, so a back press during ForwardOut is cancelled
            // without starting a BackwardOut.
            this._isNavigating = true;
            var turnstile = new BetterTurnstileTransition
            {
                
                Mode = TurnstileTransitionMode.ForwardOut
            };
            this._transition = turnstile.GetTransition(LayoutRoot);
            this._transition.Completed += OnForwardOutStoryboardCompleted;

            this.Dispatcher.BeginInvoke(() => this._transition.Begin());
        }

        private void sortList_MenuClosed(object sender, EventArgs e)
        {
            // Read by OnBackKeyPress, which swallows back presses while a list's context menu is
            // open.
            this._isContextMenuOpen = false;
        }

        private void sortList_MenuOpened(object sender, EventArgs e)
        {
            this._isContextMenuOpen = true;
        }

        private void sortList_GestureStarted(object sender, EventArgs e)
        {
            // The page scroller is disabled for the length of a sortable-list gesture and
            // re-enabled by sortList_GestureCompleted.
            this.Scroller.IsEnabled = false;
        }

        private void sortList_GestureCompleted(object sender, EventArgs e)
        {
            this.Scroller.IsEnabled = true;
        }

        private void LoadingIndicator_Tap(object sender, EventArgs e)
        {
            // A tap retries the load after an error; the rebuild arrives later through
            // OnSettingsPropertyChanged once the feed changes.
            ShellViewModel.Instance.Settings.Load();
            this.LoadingIndicator.ErrorMessage = string.Empty;
        }
    }
}
