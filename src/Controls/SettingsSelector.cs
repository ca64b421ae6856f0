namespace NORROVIO.ScoreCenter.Controls
{
    using NORROVIO.ScoreCenter.Common;
    using NORROVIO.ScoreCenter.Localization;
    using NORROVIO.ScoreCenter.Models;
    using NORROVIO.ScoreCenter.ViewModels;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Provides a dialog to select items from a Settings feed.
    /// </summary>
    public class SettingsSelector : Control
    {
        /// <summary>
        /// Identifies the Data dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(SettingsFeed), typeof(SettingsSelector), new PropertyMetadata(null, OnDataChanged));

        /// <summary>
        /// Identifies the IsLoading dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(SettingsSelector), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the ListVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty ListVisibilityProperty =
            DependencyProperty.Register("ListVisibility", typeof(Visibility), typeof(SettingsSelector), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the LoadingError dependency property.
        /// </summary>
        public static readonly DependencyProperty LoadingErrorProperty =
            DependencyProperty.Register("LoadingError", typeof(string), typeof(SettingsSelector), new PropertyMetadata(string.Empty, OnLoadingErrorChanged));

        /// <summary>
        /// Outer dimensions of the Settings Selector control.
        /// </summary>
        private static readonly double _screenWidth = Application.Current.Host.Content.ActualWidth;
        /// <summary>
        /// Read once when the type is first used. Every popup is sized to these values.
        /// </summary>
        private static readonly double _screenHeight = Application.Current.Host.Content.ActualHeight;

        private PerformancePopup _popup;

        /// <summary>
        /// The current phone page.
        /// </summary>
        private PhoneApplicationPage _page;

        /// <summary>
        /// Collection for transitions executed when the settings selector is opened.
        /// </summary>
        private List<ITransition> _transitions;

        /// <summary>
        /// Saved visibility of the system tray before this Settings Selector was opened.
        /// </summary>
        private bool _systemTrayVisible;

        /// <summary>
        /// This is the header that was set, so that it can be reused
        /// for backwards continuum.
        /// </summary>
        private string _initialHeader;

        // Part - Scroller
        private ScrollViewer _scroller;
        /// <summary>
        /// This is the list that shows all of the settings items.
        /// </summary>
        private ItemsControl _list;
        // Part - Header
        private ContentControl _header;
        /// <summary>
        /// This shows the feedback for when the control is loading new data
        /// or has failed to load new data.
        /// </summary>
        private LoadingIndicator _loadingIndicator;

        /// <summary>
        /// Collection of settings item containers. Holds the header container as well.
        /// </summary>
        private List<FrameworkElement> _containers;
        /// <summary>
        /// Holds the headers that allow us to return to the parent branch's header after 
        /// backwards continuum.
        /// </summary>
        private Stack<string> _headers;
        /// <summary>
        /// Holds the nodes that allow us to return to the parent branch, and figure out
        /// whether backwards continuum has happened. After we do backwards continuum (which
        /// also pops a node), we check to see if we need to do backwards continuum.
        /// </summary>
        private Stack<ContentsItem> _nodes;

        /// <summary>
        /// The page's current appbar.
        /// </summary>
        private IApplicationBar _previousPageAppBar;

        /// <summary>
        /// The application bar for this feed.
        /// </summary>
        private IApplicationBar _appBar;

        /// <summary>
        /// True from the start of a forward or backward drill animation until its last stage
        /// completes. While true, the back key is swallowed so the header and node stacks stay
        /// paired.
        /// </summary>
        private bool _doingContinuum;
        private bool _templateApplied;

        /// <summary>
        /// Set when backward continuum has shown the parent header but the parent items may not
        /// exist yet. The next UpdateData hooks Continuum_Rendering while this is true.
        /// </summary>
        private bool _needsToFinishContinuum;

        /// <summary>
        /// Occurs when the <see cref="SettingsSelector"/> is opened.
        /// </summary>
        public event EventHandler<SelectorOpenedEventArgs> SelectorOpened;

        /// <summary>
        /// Occurs when the <see cref="SettingsSelector"/> is closed.
        /// </summary>
        public event EventHandler<SelectorClosedEventArgs> SelectorClosed;

        /// <summary>
        /// Root of the feed. This contains details for the current feed items.
        /// </summary>
        public SettingsFeed Data
        {
            get { return (SettingsFeed)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SettingsSelector;
            control.UpdateData();
        }

        /// <summary>
        /// Indicates that the Settings are still downloading.
        /// </summary>
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// The visibility of the list of settings-to-be-configured.
        /// </summary>
        public Visibility ListVisibility
        {
            get { return (Visibility)GetValue(ListVisibilityProperty); }
            set { SetValue(ListVisibilityProperty, value); }
        }

        /// <summary>
        /// The error that occurred when trying to load the settings.
        /// </summary>
        public string LoadingError
        {
            get { return (string)GetValue(LoadingErrorProperty); }
            set { SetValue(LoadingErrorProperty, value); }
        }
        private static void OnLoadingErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SettingsSelector;
            // Before the template is applied the indicator does not exist. UpdateData copies
            // LoadingError onto it later.
            if (control._templateApplied)
            {
                control._loadingIndicator.ErrorMessage = (string)e.NewValue;
            }
        }

        /// <summary>
        /// Instantiates a new <see cref="SettingsSelector"/>. Initial header is the title at the top
        /// of the settings popup. This value is configured in localization data.
        /// </summary>
        /// <param name="initialHeader">Initial title of the settings popup.</param>
        public SettingsSelector(string initialHeader)
        {
            // Picks up this control's default template from the theme resources.
            DefaultStyleKey = typeof(SettingsSelector);
            _initialHeader = initialHeader;

            // Set up application bar elements
            var buttonOk = new ApplicationBarIconButton { IconUri = new Uri("/Images/check.png", UriKind.Relative), Text = StringLibrary.ButtonOk };
            var buttonCancel = new ApplicationBarIconButton { IconUri = new Uri("/Images/x.png", UriKind.Relative), Text = StringLibrary.ButtonCancel };
            buttonOk.Click += btnOk_Click;
            buttonCancel.Click += btnCancel_Click;

            // Set up application bar
            _appBar = new ApplicationBar
            {
                IsVisible = false,
                Opacity = .99,
                ForegroundColor = (Color)Application.Current.Resources["NORROVIOForegroundColor"],
                BackgroundColor = (Color)Application.Current.Resources["NORROVIOChromeColor"]
            };
            // Button order is OK, then Cancel.
            _appBar.Buttons.Add(buttonOk);
            _appBar.Buttons.Add(buttonCancel);
        }

        /// <summary>
        /// Locates the template parts and sets properties.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _scroller = GetTemplateChild("scroller") as ScrollViewer;
            _header = GetTemplateChild("Header") as ContentControl;
            // Headers are shown upper-cased, and every header pushed on _headers is the
            // upper-cased text.
            _header.Content = _initialHeader.ToUpper();

            _list = GetTemplateChild("list") as ItemsControl;
            // An empty list keeps ItemsSource non-null, so Containers and the save/cancel loops
            // see zero items before data arrives.
            _list.ItemsSource = new List<object>();

            // The scroller's Y animations target a TranslateTransform, so it needs one before any
            // drill.
            _scroller.RenderTransform = new TranslateTransform();

            _loadingIndicator = GetTemplateChild("loadingIndicator") as LoadingIndicator;
            _loadingIndicator.Tap += _loadingIndicator_Tap;

            _templateApplied = true;

            // Configures any pending data
            if (Data != null)
            {
                // OnDataChanged did nothing before the template existed because _list was null, so
                // data set earlier is applied here.
                UpdateData();
            }
        }

        /// <summary>
        /// Used to update the data after the template has been applied.
        /// </summary>
        public void UpdateData()
        {
            if (_list != null)
            {
                var nodes = new List<ContentsItem>();
                if (Data != null && Data.SettingsScreenFeed != null && Data.SettingsScreenFeed.Sections != null && Data.SettingsScreenFeed.Sections.Count > 0)
                {
                    foreach (var section in Data.SettingsScreenFeed.Sections)
                    {
                        nodes.AddRange(section.Contents);
                    }
                }

                // Only the first item decides the layout, so a screen whose first item is a check
                // mark is shown entirely with check boxes and the OK/Cancel bar.
                if (nodes.Any() && nodes.First().CellTypeEnum == CellType.CheckMark)
                {
                    _list.ItemTemplate = Application.Current.Resources["SettingsSelectorCheckBoxTemplate"] as DataTemplate;
                    // The bar's opacity below 1 lets page content run underneath it. The 72-pixel
                    // bottom margin keeps the last rows clear of it while it is visible.
                    _list.Margin = new Thickness(0, 0, 0, 72);
                    _appBar.IsVisible = true;
                }
                else
                {
                    _list.ItemTemplate = Application.Current.Resources["SettingsSelectorTextTemplate"] as DataTemplate;
                    _list.Margin = new Thickness(0, 0, 0, 0);
                    _appBar.IsVisible = false;
                }

                // ToList materializes the view models once. A lazy Select would build fresh view
                // models on every enumeration, so SaveItemChanges and CancelItemChanges would see
                // new objects with no pending changes, and Selected handlers would be attached
                // again each time.
                _list.ItemsSource = nodes.Select(i =>
                {
                    var vm = new ContentsItemViewModel(i);
                    vm.Selected += new EventHandler(ContentsItemSelected);
                    return vm;
                }).ToList();

                // After a backward drill, the returning item's container is looked up on the next
                // rendered frame, once the new list has been laid out.
                if (_needsToFinishContinuum)
                    CompositionTarget.Rendering += Continuum_Rendering;

                // Repeats the error here because OnLoadingErrorChanged skips the indicator until
                // the template is applied.
                _loadingIndicator.ErrorMessage = LoadingError;
            }
        }
        
        /// <summary>
        /// Save all current settings items (whether changed or not)
        /// and close the popup.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            SaveItemChanges();
            ClosePopup();
        }

        /// <summary>
        /// Reset the ViewModels back to their initial values.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            CancelItemChanges();
            ClosePopup();
        }

        /// <summary>
        /// Is the settings data open?
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Open the settings popup.
        /// </summary>
        public void OpenPopup()
        {
            BuildPopup();
            AttachToPageEvents();

            _popup.IsOpen = true;

            // We have to call this to get the popup to display asynchronously
            UpdateLayout();

            SafeRaise.Raise(SelectorOpened, this, () => new SelectorOpenedEventArgs());

            OnPopupOpened();

            // Taps must not reach the page underneath while the popup covers it. ClosePopup turns
            // this back on.
            _page.IsHitTestVisible = false;
            SaveSystemState(false);
        }

        /// <summary>
        /// Prepare to close the popup.
        /// </summary>
        public void ClosePopup()
        {
            // Every exit path (OK, Cancel, confirmed leaf and back at the top level) comes through
            // here. The popup itself closes only after the exit animation.
            _page.IsHitTestVisible = true;

            // Clear the selector feed in case the user wants to
            // look at a similar feed later
            ShellViewModel.Instance.Settings.ClearBranchFeed();

            OnClosing();
        }

        /// <summary>
        /// Finish closing the popup.
        /// </summary>
        private void OnPopupClosed()
        {
            // Tray and app bar are restored before the popup closes. Clearing Child detaches this
            // control, so the next BuildPopup can parent it to a new popup, since an element can
            // have only one parent.
            IsOpen = false;
            RestoreSystemState();
            _popup.IsOpen = false;
            DetachFromPageEvents();
            _popup.Child = null;

            SafeRaise.Raise(SelectorClosed, this, () => new SelectorClosedEventArgs());
        }

        /// <summary>
        /// Build the popup customized for this settings popup.
        /// </summary>
        private void BuildPopup()
        {
            _popup = new PerformancePopup();

            this.Width = _screenWidth;
            this.Height = _screenHeight;
            _popup.Child = this;
        }

        /// <summary>
        /// Put the Settings Selector control into its proper state once its entrance animation is complete.
        /// </summary>
        private void OnPopupOpened()
        {
            IsOpen = true;

            // Stacks restart on every open, so drill depth never carries over between openings.
            _headers = new Stack<string>();
            _nodes = new Stack<ContentsItem>();

            // Save the animations that occur when the settings selector pops up
            var transition = new ListSwivelTransition { Mode = SwivelTransitionMode.BackwardIn };
            _transitions = new List<ITransition>();

            // Staggered entrance: the header starts at 0 ms, the first item at 50 ms, the second
            // at 100 ms. With five items the last one starts at 250 ms.
            var waitTime = TimeSpan.Zero;
            foreach (var container in Containers)
            {
                // Save ourselves some processing later
                container.Opacity = 0;

                _transitions.Add(transition.GetTransition(container, waitTime));
                waitTime = waitTime.Add(TimeSpan.FromMilliseconds(50));
            }

            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Set up and begin the animations for exiting the settings popup.
        /// </summary>
        private void OnClosing()
        {
            var transition = new ListSwivelTransition { Mode = SwivelTransitionMode.FullScreenOut };
            _transitions = new List<ITransition>();

            // Unlike opening, every container leaves with the same 50 ms delay.
            var waitTime = TimeSpan.FromMilliseconds(50);
            foreach (var container in Containers)
            {
                _transitions.Add(transition.GetTransition(container, waitTime));
            }

            // Containers always puts the header first, so index 0 exists even with an empty list.
            // Teardown in OnPopupClosed runs when the header's exit transition completes.
            _transitions[0].Completed += (sender,  e) => OnPopupClosed();

            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unsubscribes itself so the transitions start once, on the first frame after they
            // were queued.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            foreach (var transition in _transitions)
            {
                transition.Begin();
            }
            _transitions.Clear();
        }

        private void AttachToPageEvents()
        {
            // MainView might be toggled during the popup phase, so attach in the opened state
            if (Application.Current.RootVisual is PhoneApplicationFrame)
            {
                // The page is captured when the popup opens. DetachFromPageEvents unhooks that
                // same page.
                _page = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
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

        /// <summary>
        /// Save the visibility of the system tray so that, later, we can
        /// restore the state if the popup was closed.
        /// </summary>
        /// <param name="newSystemTrayVisible">New visibility state of the system tray.</param>
        private void SaveSystemState(bool newSystemTrayVisible)
        {
            // Remembers the tray state from before opening so RestoreSystemState can put it back.
            _systemTrayVisible = SystemTray.IsVisible;
            SystemTray.IsVisible = newSystemTrayVisible;

            if (Application.Current.RootVisual is PhoneApplicationFrame)
            {
                PhoneApplicationPage page = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                if (page != null)
                {
                    // The page's own bar is kept and restored on close. This dialog's OK/Cancel
                    // bar replaces it meanwhile.
                    _previousPageAppBar = page.ApplicationBar;
                    page.ApplicationBar = _appBar;
                }
            }
        }

        /// <summary>
        /// Instead of back button navigation from the settings dialog
        /// to the Things page, set visibility to false and reset the
        /// application bar.
        /// </summary>
        private void RestoreSystemState()
        {
            SystemTray.IsVisible = _systemTrayVisible;

            if (Application.Current.RootVisual is PhoneApplicationFrame)
            {
                var page = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                if (page != null)
                {
                    page.ApplicationBar = _previousPageAppBar;
                }
            }
        }

        /// <summary>
        /// Returns all of the containers currently rendered by the items control
        /// which represent items rendered. Also contains the header container.
        /// </summary>
        public List<FrameworkElement> Containers
        {
            get
            {
                // Rebuilt on every read, so it reflects the list currently shown. The header is
                // always the first entry.
                _containers = new List<FrameworkElement>();

                _containers.Add(_header);

                var items = _list.ItemsSource;
                int numItems = items.Cast<object>().Count();
                for (int i = 0; i < numItems; i++)
                {
                    var container = (FrameworkElement)_list.ItemContainerGenerator.ContainerFromIndex(i);
                    _containers.Add(container);
                }

                return _containers;
            }
        }

        /// <summary>
        /// Item in the settings selector list was chosen. If it's a leaf item, then attempt
        /// to set it. If it's a branch item, then attempt to load it.
        /// </summary>
        private void ContentsItemSelected(object sender, EventArgs e)
        {
            var item = ((ContentsItemViewModel)sender).ContentsItem;
            // An item of unknown cell type is classified by the screen type of the currently loaded
            // branch feed.
            if (item.CellTypeEnum == CellType.Leaf ||
                (item.CellTypeEnum == CellType.Unknown && ShellViewModel.Instance.Settings.BranchFeed.SettingsScreenFeed.ScreenType == "leaf"))
            {
                // leaf node, show confirm dialog
                var result = MessageBox.Show(string.Empty, string.Format(StringLibrary.MessageConfirmAdd, item.TitleLine1), MessageBoxButton.OKCancel);
                // Cancel leaves the popup open at the same level.
                if (result == MessageBoxResult.OK)
                {
                    // clicked OK
                    ClosePopup();

                    ShellViewModel.Instance.Settings.ExecuteOnSelected(item);
                }
            }
            else if (item.CellTypeEnum == CellType.Branch ||
                     (item.CellTypeEnum == CellType.Unknown && ShellViewModel.Instance.Settings.BranchFeed.SettingsScreenFeed.ScreenType == "branch"))
            {
                // branch node, continuum to next set of settings data
                // recreate settings item collection without the selected item
                var settings = new List<FrameworkElement>();

                var vms = _list.ItemsSource.Cast<ContentsItemViewModel>().ToList();
                FrameworkElement selectedElement = null;
                for (int i = 0; i < vms.Count; i++)
                {
                    var element = (FrameworkElement)_list.ItemContainerGenerator.ContainerFromIndex(i);
                    // Each row gets its own TranslateTransform so the forward animation can move
                    // it.
                    element.RenderTransform = new TranslateTransform();
                    if (vms[i].ContentsItem == item)
                        selectedElement = element;
                    else
                        settings.Add(element);
                }

                // The header goes first and fades out with the rows that were not chosen.
                settings.Insert(0, _header);
                _header.RenderTransform = new TranslateTransform();

                // save item for reloading upon backwards continuum
                _nodes.Push(item);

                DoContinuumForward(selectedElement, settings);
            }
        }

        /// <summary>
        /// Animates the current feed (no header) into a new sub-feed.
        /// </summary>
        private void DoContinuumForward(FrameworkElement selectedElement, List<FrameworkElement> otherElements)
        {
            _doingContinuum = true;

            var transitionTime = TimeSpan.FromMilliseconds(200);
            var storyboard = new Storyboard();
            storyboard.Completed += ContinuumForwardPart1Completed;

            // The selected row slides 225 pixels right and 73 pixels down over 200 ms.
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 225,
                EasingMode.EaseIn, 1,
                selectedElement.RenderTransform, TranslateTransform.XProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 73,
                EasingMode.EaseIn, 4,
                selectedElement.RenderTransform, TranslateTransform.YProperty));

            // Opacity snaps to 0 at 217 ms, about one 60 fps frame after the motion ends. This
            // also makes the storyboard, and so part 1, finish at 217 ms.
            var selectedElementAnimation = new DoubleAnimationUsingKeyFrames();
            selectedElementAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame
            {
                KeyTime = transitionTime.Add(TimeSpan.FromMilliseconds(17)),
                Value = 0
            });
            Storyboard.SetTarget(selectedElementAnimation, selectedElement);
            Storyboard.SetTargetProperty(selectedElementAnimation, new PropertyPath(UIElement.OpacityProperty));

            storyboard.Children.Add(selectedElementAnimation);

            // Every other row and the header fade out and drop 70 pixels at the same time.
            foreach (var element in otherElements)
            {
                storyboard.Children.Add(CreateKeyFrameAnimation(
                    TimeSpan.Zero, 1, transitionTime, 0,
                    EasingMode.EaseIn, 4,
                    element, UIElement.OpacityProperty));

                storyboard.Children.Add(CreateKeyFrameAnimation(
                    TimeSpan.Zero, 0, transitionTime, 70,
                    EasingMode.EaseIn, 4,
                    element.RenderTransform, TranslateTransform.YProperty));
            }

            storyboard.Begin();
        }

        /// <summary>
        /// This is run after the first part of the continuum ends. After this,
        /// the new feed animations will start.
        /// </summary>
        private void ContinuumForwardPart1Completed(object sender, EventArgs e)
        {
            var transitionTime = TimeSpan.FromMilliseconds(200);
            // The stored header is already upper-cased, and DoContinuumBackwardPart1Completed pops
            // it back.
            _headers.Push((string)_header.Content);
            _header.Content = _nodes.Peek().TitleLine1.ToUpper();

            var storyboard = new Storyboard();
            // The new header slides in from (130, -70) and fades in. The list rises from 50 pixels
            // below and fades in, all over 200 ms.
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 130, transitionTime, 0,
                EasingMode.EaseOut, 4,
                _header.RenderTransform, TranslateTransform.XProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, -70, transitionTime, 0,
                EasingMode.EaseOut, 2,
                _header.RenderTransform, TranslateTransform.YProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 1,
                EasingMode.EaseOut, 4,
                _header, UIElement.OpacityProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 50, transitionTime, 0,
                EasingMode.EaseOut, 2,
                _scroller.RenderTransform, TranslateTransform.YProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 1,
                EasingMode.EaseOut, 4,
                _scroller, UIElement.OpacityProperty));

            // The flag clears only after both stages end. For a forward drill that is about 217 ms
            // plus 200 ms, so back presses in those roughly 417 ms are ignored.
            storyboard.Completed += (sender2, e2) => _doingContinuum = false;

            Dispatcher.BeginInvoke(() =>
            {
                // The entrance starts before the child feed is requested, so it plays while the
                // branch loads.
                storyboard.Begin();
                ShellViewModel.Instance.Settings.LoadBranchFeed(_nodes.Peek());
            });
        }

        /// <summary>
        /// Move from current settings feed to the previous set of settings.
        /// This will pop the UI, and then do the UI reset once those animations
        /// are completed.
        /// </summary>
        private void DoContinuumBackward()
        {
            _doingContinuum = true;

            var transitionTime = TimeSpan.FromMilliseconds(200);
            var storyboard = new Storyboard();
            storyboard.Completed += DoContinuumBackwardPart1Completed;

            // Header and list both drop 50 pixels and fade out over 200 ms before the parent feed
            // is requested.
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 50,
                EasingMode.EaseIn, 4,
                _header.RenderTransform, TranslateTransform.YProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 1, transitionTime, 0,
                EasingMode.EaseIn, 4,
                _header, UIElement.OpacityProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, transitionTime, 50,
                EasingMode.EaseIn, 4,
                _scroller.RenderTransform, TranslateTransform.YProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 1, transitionTime, 0,
                EasingMode.EaseIn, 4,
                _scroller, UIElement.OpacityProperty));

            storyboard.Begin();
        }

        /// <summary>
        /// Finish the fadeout animation that starts backwards continuum.
        /// Load the next feed, and start the first UI element from the left,
        /// which sets off a chain of UI fade-in/fade-out animations.
        /// </summary>
        private void DoContinuumBackwardPart1Completed(object sender, EventArgs e)
        {
            // Save that continuum did occur, but...
            // It's possible that we can't actually render
            // the feed because we're still loading.
            // At some point, we need to finish the continuum, though,
            // even though we can't go through the entire routine
            // because items don't exist.
            _needsToFinishContinuum = true;
            // The fade-out holds its end values; stopping it lets the values set below show.
            ((Storyboard)sender).Stop();

            ShellViewModel.Instance.Settings.LoadParentBranchFeed();

            // New transforms drop the 50-pixel offsets the first stage animated onto the old
            // transform objects.
            _scroller.RenderTransform = new TranslateTransform();
            _header.RenderTransform = new TranslateTransform();

            _scroller.Opacity = 1;
            // Paired with the push in ContinuumForwardPart1Completed, so each level up restores
            // exactly one header.
            _header.Content = _headers.Pop().ToUpper();

            var storyboard = new Storyboard();
            storyboard.Completed += DoContinuumPart2Completed;

            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, 0, TimeSpan.FromMilliseconds(300), 1,
                EasingMode.EaseOut, 4,
                _header, UIElement.OpacityProperty));

            storyboard.Begin();
        }

        private void DoContinuumPart2Completed(object sender, EventArgs e)
        {
            ((Storyboard)sender).Completed -= DoContinuumPart2Completed;
            _doingContinuum = false;
        }

        /// <summary>
        /// Removes the current node from the stack, and starts the
        /// first UI item animations from off the shell.
        /// </summary>
        private void Continuum_Rendering(object sender, EventArgs e)
        {
            CompositionTarget.Rendering -= Continuum_Rendering;
            _needsToFinishContinuum = false;

            // Pops the node pushed when drilling into this branch. It is popped even when no
            // container is found, which keeps _nodes in step with _headers. The list holds the
            // nodes' view models.
            var node = _nodes.Pop();
            var firstItem = _list.ItemContainerGenerator.ContainerFromItem(_list.ItemsSource.Cast<ContentsItemViewModel>().FirstOrDefault(vm => vm.ContentsItem == node)) as FrameworkElement;
            if (firstItem == null)
                return;
            firstItem.RenderTransform = new TranslateTransform();

            var storyboard = new Storyboard();
            var duration = TimeSpan.FromMilliseconds(300);
            // The returning item slides in from 70 pixels left and 30 pixels up over 300 ms.
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, -70, duration, 0,
                EasingMode.EaseOut, 3,
                firstItem.RenderTransform, TranslateTransform.XProperty));
            storyboard.Children.Add(CreateKeyFrameAnimation(
                TimeSpan.Zero, -30, duration, 0,
                EasingMode.EaseOut, 4,
                firstItem.RenderTransform, TranslateTransform.YProperty));

            storyboard.Begin();
        }

        /// <summary>
        /// Creates a DoubleAnimationUsingKeyFrames object.
        /// </summary>
        /// <param name="frame1KeyTime">The KeyTime for the first KeyFrame.</param>
        /// <param name="frame1Value">The desired value for the first KeyFrame.</param>
        /// <param name="frame2KeyTime">The KeyTime for the second KeyFrame.</param>
        /// <param name="frame2Value">The desired value for the second KeyFrame.</param>
        /// <param name="easingMode">The way the exponential easing function will ease the frames.</param>
        /// <param name="exponent">The exponent for the exponential ease function.</param>
        /// <param name="target">The target object for this animation.</param>
        /// <param name="path">The property to use for this animation.</param>
        /// <returns></returns>
        private DoubleAnimationUsingKeyFrames CreateKeyFrameAnimation(TimeSpan frame1KeyTime, double frame1Value, TimeSpan frame2KeyTime, double frame2Value, EasingMode easingMode, int exponent, DependencyObject target, object path)
        {
            // Only the second key frame carries the exponential ease, so the easing shapes the
            // whole move from the first value to the second.
            var animation = new DoubleAnimationUsingKeyFrames();

            animation.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = frame1KeyTime,
                Value = frame1Value
            });

            animation.KeyFrames.Add(new EasingDoubleKeyFrame
            {
                KeyTime = frame2KeyTime,
                Value = frame2Value,
                EasingFunction = new ExponentialEase { EasingMode = easingMode, Exponent = exponent }
            });

            Storyboard.SetTarget(animation, target);
            // The path argument is a dependency property object, such as
            // TranslateTransform.XProperty, so the path needs no string parsing.
            Storyboard.SetTargetProperty(animation, new PropertyPath(path));

            return animation;
        }

        /// <summary>
        /// First thing this does is cancel page back navigation. If the popup is currently continuuming,
        /// it stays open; otherwise, it closes. If it was in a continuumming state, and most recent
        /// selection was a branch, we continuum backwards. If it wasn't, we close the popup.
        /// </summary>
        private void page_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Page back navigation is always cancelled while the popup is attached. Back either
            // goes up one branch or closes the popup.
            e.Cancel = true;

            if (_doingContinuum)
            {
                return;
            }

            // Unconfirmed check-mark changes are discarded on back, both when going up a level and
            // when closing.
            CancelItemChanges();

            if (ShellViewModel.Instance.Settings.BranchFeedHasParent())
            {
                ShellViewModel.Instance.Settings.LoadingBranch = false;
                DoContinuumBackward();
            }
            else
            {
                ClosePopup();
            }
        }

        /// <summary>
        /// Wrap up edits made on leaf types when the OK button is pressed.
        /// </summary>
        private void SaveItemChanges()
        {
            // Every changed item is executed, and the shell and settings refresh only once, and
            // only if at least one item changed.
            bool executedCallback = false;
            foreach (var i in _list.ItemsSource.Cast<ContentsItemViewModel>())
            {
                if (i.HasChange)
                {
                    executedCallback = true;
                    ShellViewModel.Instance.Settings.ExecuteOnSelected(i.ContentsItem, false);
                }
            }
            if (executedCallback)
            {
                ShellViewModel.Instance.Refresh();
                ShellViewModel.Instance.Settings.Refresh();
            }
        }

        /// <summary>
        /// Reset changes made to ViewModels before OK/cancel are pressed.
        /// </summary>
        private void CancelItemChanges()
        {
            foreach (var i in _list.ItemsSource.Cast<ContentsItemViewModel>())
            {
                if (i.HasChange)
                {
                    i.ResetChange();
                }
            }
        }

        private void _loadingIndicator_Tap(object sender, EventArgs e)
        {
            // Tapping the indicator retries loading the current branch feed.
            ShellViewModel.Instance.Settings.RefreshBranchFeed();
        }
    }
}
