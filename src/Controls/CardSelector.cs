/*
 * Shows a header with a card title and filter label, and opens a full-screen popup list for
 * picking either a card or one of the selected card's filters. The primary link or DisplayCardView
 * opens the popup in card mode, and the secondary link opens filter mode. OpenPopup builds a fresh
 * CardSelectorPopup inside a PerformancePopup, hooks the page's back key and queues staggered
 * swivel-in transitions for the next rendering frame. A pick updates the selected card or filter,
 * refreshes the labels and raises CardChanged or FilterChanged. Swivel-out transitions then run,
 * and the first one to complete tears the popup down and raises CardViewClosed.
 */
namespace NORROVIO.ScoreCenter.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using NORROVIO.ScoreCenter.Common;
    using NORROVIO.ScoreCenter.Models;
    using NORROVIO.ScoreCenter.ViewModels;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    public class CardSelector : Control
    {
        #region Static Fields

        /// <summary>
        /// Read once, when the type is initialized, from the application's root content; BuildPopup
        /// sizes every popup to these values so it fills the screen.
        /// </summary>
        private static readonly double _screenWidth = Application.Current.Host.Content.ActualWidth;
        private static readonly double _screenHeight = Application.Current.Host.Content.ActualHeight;

        #endregion

        #region Private Fields

        /// <summary>
        /// OnApplyTemplate looks template parts up by these names; both hyperlink buttons are used
        /// at once, so the template has to provide them.
        /// </summary>
        private const string PrimaryLinkElement = "hlbPrimary";
        private const string TitleElement = "txtTitle";
        private const string SecondaryLinkElement = "hlbSecondary";
        private const string SeparatorElement = "separator";
        private const string FilterElement = "txtFilter";

        /// <summary>
        /// Contains a reference to the current PhoneApplicationPage, this is required in case we need to 
        /// retrieve the application bar for an OverlayText control value
        /// </summary>
        private PhoneApplicationPage _page;

        /// <summary>
        /// Filled by OnCardPopupOpened or OnCardPopupClosing; CompositionTarget_Rendering begins
        /// and clears them on the next frame.
        /// </summary>
        private List<ITransition> _transitions;

        /// <summary>
        /// Written by SaveSystemState and read back by RestoreSystemState.
        /// </summary>
        private bool _systemTrayVisible;
        private bool _applicationBarVisible;
        /// <summary>
        /// Set in BuildPopup and nulled in OnCardPopupClosed; OpenPopup and ClosePopup test it to
        /// know whether a popup is up.
        /// </summary>
        private CardSelectorPopup _cardSelectorPopup;
        /// <summary>
        /// Which list the next popup shows; DisplayCardView or DisplayFilterView sets it before
        /// BuildPopup reads it.
        /// </summary>
        private Mode _mode;

        /// <summary>
        /// Host for the popup control; a new one is created on each open.
        /// </summary>
        private PerformancePopup _popup;

        #endregion

        #region Events

        /// <summary>
        /// Opened is raised once the popup is shown. Closed is raised on teardown, including when a
        /// new open replaces a popup that is still up.
        /// </summary>
        public event EventHandler<CardViewOpenedEventArgs> CardViewOpened;
        public event EventHandler<CardViewClosedEventArgs> CardViewClosed;
        #endregion

        #region Controls from the Template
        private HyperlinkButton hlbPrimary;
        private HyperlinkButton hlbSecondary;

        private Image separator;

        private TextBlock txtTitle;
        private TextBlock txtFilter;
        #endregion

        #region ViewModel Data Bindings
        /// <summary>
        /// The popup's selection handler writes these directly, so it can compare first and raise
        /// change events only when the pick differs.
        /// </summary>
        private CardViewModel _selectedCard;
        private NativeViewGroupFilter _selectedFilter;
        #endregion

        #region Events
        public event EventHandler<SelectedItemChangedEventArgs> CardChanged;
        public event EventHandler<SelectedItemChangedEventArgs> FilterChanged;
        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty CardsSourceProperty =
            DependencyProperty.Register("CardsSource", typeof(IEnumerable), typeof(CardSelector), new PropertyMetadata(null));

        public IEnumerable CardsSource
        {
            get { return (IEnumerable)GetValue(CardsSourceProperty); }
            set { SetValue(CardsSourceProperty, value); }
        }

        /// <summary>
        /// Setting the card refreshes the labels but does not raise CardChanged; only a pick in the
        /// popup raises it, and the setter does not compare old and new values.
        /// </summary>
        public CardViewModel SelectedCard
        {
            get { return _selectedCard; }
            set
            {
                _selectedCard = value;
                OnCardChanged();
            }
        }

        /// <summary>
        /// Like SelectedCard, this only refreshes the label and does not raise FilterChanged.
        /// </summary>
        public NativeViewGroupFilter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                _selectedFilter = value;
                OnFilterChanged();
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Becomes true when the open transitions are queued and false only on teardown, not when
        /// closing starts.
        /// </summary>
        public bool IsOpen { get; set; }
        #endregion

        #region Enums
        public enum Mode
        {
            Cards, Filters
        }

        public Mode CurrentMode
        {
            get { return _mode; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CardSelector class.
        /// </summary>
        public CardSelector()
        {
            DefaultStyleKey = typeof(CardSelector);
        }

        #endregion

        #region Control Overrides

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding 
        /// layout pass) call ApplyTemplate. In simplest terms, this means the method is
        /// called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // These three are read with as, so a missing part leaves null; OnCardChanged checks
            // txtTitle and OnFilterChanged checks txtFilter before use.
            txtTitle = GetTemplateChild(TitleElement) as TextBlock;
            txtFilter = GetTemplateChild(FilterElement) as TextBlock;
            separator = GetTemplateChild(SeparatorElement) as Image;

            hlbPrimary = GetTemplateChild(PrimaryLinkElement) as HyperlinkButton;
            hlbPrimary.Click += OnPrimaryLinkClick;

            hlbSecondary = GetTemplateChild(SecondaryLinkElement) as HyperlinkButton;
            hlbSecondary.Click += OnFilterLinkClick;

            // A card and filter selected before the template existed are shown now.
            if (_selectedCard != null)
                OnCardChanged();
            // Runs after OnCardChanged so that a selected filter replaces the first-filter label
            // OnCardChanged writes; with no filter selected, it does nothing.
            OnFilterChanged();
        }

        /// <summary>
        /// Hides by opacity, so the link and separator keep their layout space; IsHitTestVisible is
        /// switched too, so the invisible link takes no taps.
        /// </summary>
        private void ToggleFilter(bool on)
        {
            if (on)
            {
                separator.Opacity = 1;
                hlbSecondary.Opacity = 1;
                hlbSecondary.IsHitTestVisible = true;
            }
            else
            {
                separator.Opacity = 0;
                hlbSecondary.Opacity = 0;
                hlbSecondary.IsHitTestVisible = false;
            }
        }
        #endregion

        #region Event Handlers
        private void OnFilterLinkClick(object sender, RoutedEventArgs e)
        {
            DisplayFilterView();
        }

        private void OnPrimaryLinkClick(object sender, RoutedEventArgs e)
        {
            DisplayCardView();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Without a CardsSource, nothing opens and only a debug message is written. The mode is
        /// set before OpenPopup because BuildPopup reads it.
        /// </summary>
        public void DisplayCardView()
        {
            if (CardsSource == null)
            {
                System.Diagnostics.Debug.WriteLine("No cards exist for display.");
                return;
            }
            _mode = Mode.Cards;
            OpenPopup();
        }

        /// <summary>
        /// Also checks CardsSource, but the filter list comes from
        /// _selectedCard.Card.NativeView.Groups.Filters, so a card has to be selected first.
        /// </summary>
        public void DisplayFilterView()
        {
            if (CardsSource == null)
            {
                System.Diagnostics.Debug.WriteLine("No cards exist for display.");
                return;
            }
            _mode = Mode.Filters;
            OpenPopup();
        }

        /// <summary>
        /// Only starts the closing transitions; the popup is removed and CardViewClosed raised once
        /// the first transition completes.
        /// </summary>
        public void CloseCardView()
        {
            ClosePopup();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the popup view
        /// </summary>
        private void OpenPopup()
        {
            // A popup still open is closed first, so it and its back key handler don't stay.
            if (_cardSelectorPopup != null)
                OnCardPopupClosed();
            // The order matters: AttachToPageEvents sets _page, which the lines below use, and the
            // popup is opened and laid out before OnCardPopupOpened asks the list for its item
            // containers.
            BuildPopup();
            AttachToPageEvents();
            _popup.IsOpen = true;
            UpdateLayout();
            SafeRaise.Raise(this.CardViewOpened, this, () => new CardViewOpenedEventArgs());
            OnCardPopupOpened();

            // Page input is blocked while the popup is shown; ClosePopup turns it back on and
            // hides the application bar again.
            _page.IsHitTestVisible = false;

            _page.ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// Closes the popup view
        /// </summary>
        private void ClosePopup()
        {
            // Nothing to close while no popup is open.
            if (_cardSelectorPopup == null)
                return;
            // Page input returns as soon as closing starts, before the out transitions finish.
            _page.ApplicationBar.IsVisible = false;
            _page.IsHitTestVisible = true;

            OnCardPopupClosing();
        }

        /// <summary>
        /// Tears the popup down and clears _cardSelectorPopup, so a later ClosePopup returns early.
        /// CardViewClosed is raised even when no popup was up.
        /// </summary>
        private void OnCardPopupClosed()
        {
            IsOpen = false;
            if (_cardSelectorPopup != null)
            {
                _popup.IsOpen = false;
                DetachFromPageEvents();
                _popup.Child = null;
                _cardSelectorPopup = null;
            }
            SafeRaise.Raise(this.CardViewClosed, this, () => new CardViewClosedEventArgs());
        }

        /// <summary>
        /// Creates the drop down and adds it to the popup.
        /// </summary>
        private void BuildPopup()
        {
            _popup = new PerformancePopup();
            _cardSelectorPopup = new CardSelectorPopup();
            _cardSelectorPopup.Mode = _mode;
            _cardSelectorPopup.Width = CardSelector._screenWidth;
            _cardSelectorPopup.Height = CardSelector._screenHeight;
            // Card mode lists CardsSource, and filter mode lists the filters of the selected card.
            if (_mode == Mode.Cards)
            {
                _cardSelectorPopup.DataContext = CardsSource;
            }else{
                _cardSelectorPopup.DataContext = _selectedCard.Card.NativeView.Groups.Filters;
            }
            // The handler unsubscribes itself on the first selection, so each popup reports at
            // most one pick.
            _cardSelectorPopup.SelectionChanged += _cardSelectorPopup_SelectionChanged;

            _popup.Child = _cardSelectorPopup;
        }

        /// <summary>
        /// Receives the one pick from the popup. Items are compared by reference, so picking the
        /// current card or filter again only closes the popup; a null item does the same. A new
        /// card resets the filter label to that card's first filter but leaves _selectedFilter as
        /// it was.
        /// </summary>
        void _cardSelectorPopup_SelectionChanged(object sender, SelectedItemChangedEventArgs e)
        {
            _cardSelectorPopup.SelectionChanged -= _cardSelectorPopup_SelectionChanged;

            if ( e.Item != null )
            {
                if (_mode == Mode.Cards)
                {
                    CardViewModel selectedCard = e.Item as CardViewModel;
                    if (_selectedCard != selectedCard)
                    {
                        _selectedCard = selectedCard;
                        OnCardChanged();
                        SafeRaise.Raise(CardChanged, this, () => new SelectedItemChangedEventArgs(_selectedCard));
                    }
                }
                else
                {
                    NativeViewGroupFilter selectedFilter = e.Item as NativeViewGroupFilter;
                    if (_selectedFilter != selectedFilter)
                    {
                        _selectedFilter = selectedFilter;
                        OnFilterChanged();
                        SafeRaise.Raise(FilterChanged, this, () => new SelectedItemChangedEventArgs(_selectedFilter));
                    }

                }
            }

            ClosePopup();
        }

        /// <summary>
        /// Only the label changes; with no filter, or before the template exists, it does nothing.
        /// </summary>
        private void OnFilterChanged()
        {
            if (_selectedFilter != null && txtFilter != null)
            {
                this.txtFilter.Text = _selectedFilter.Name;
            }
        }

        /// <summary>
        /// Throws if no card is selected or the card has no title. Resets the filter label to the
        /// card's first filter, if it has one. Before the template is applied there is nothing to
        /// show yet.
        /// </summary>
        private void OnCardChanged()
        {
            if (this.txtTitle == null)
                return;
            // The title shows the card's sport.
            this.txtTitle.Text = _selectedCard.Card.Title.Sport;
            // Each step of the chain is checked, so a card with no native view, groups or filters
            // hides the filter link instead of failing.
            if (_selectedCard.Card.NativeView != null && _selectedCard.Card.NativeView.Groups != null && _selectedCard.Card.NativeView.Groups.Filters != null && _selectedCard.Card.NativeView.Groups.Filters.Count > 0)
            {
                this.txtFilter.Text = _selectedCard.Card.NativeView.Groups.Filters[0].Name;
                ToggleFilter(true);
            }
            else
            {
                ToggleFilter(false);
            }
        }




        /// <summary>
        /// Each container starts invisible and gets a swivel-in delayed 50 ms more than the
        /// previous one: the header at 0 ms, the first item at 50 ms, the second at 100 ms. The
        /// transitions are started on the next rendering frame, not here.
        /// </summary>
        private void OnCardPopupOpened()
        {
            this.IsOpen = true;
            var swivelTransition = new ListSwivelTransition { Mode = SwivelTransitionMode.BackwardIn };

            _transitions = new List<ITransition>();
            var delay = TimeSpan.Zero;
            foreach (var container in _cardSelectorPopup.Containers)
            {
                container.Opacity = 0;
                _transitions.Add(swivelTransition.GetTransition(container, delay));
                delay = delay.Add(TimeSpan.FromMilliseconds(50));
            }

            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;

        }



        /// <summary>
        /// Every container gets the same 50 ms delay, so they all swivel out together. Teardown
        /// waits on the first transition, which is the header's, and the popup stays in place until
        /// it completes.
        /// </summary>
        private void OnCardPopupClosing()
        {
            var swivelTransition = new ListSwivelTransition { Mode = SwivelTransitionMode.FullScreenOut };

            _transitions = new List<ITransition>();

            var delay = TimeSpan.FromMilliseconds(50);


            foreach (var container in _cardSelectorPopup.Containers)
            {
                _transitions.Add(swivelTransition.GetTransition(container, delay));
            }


            _transitions[0].Completed += (object s, EventArgs e) =>
            {
                OnCardPopupClosed();
            };

            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Unsubscribes first, so the queued transitions begin once, on a single frame. Clearing
        /// the list afterward does not detach the closing completion handler from its transition.
        /// </summary>
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;

            foreach (var transition in _transitions)
            {
                transition.Begin();
            }

            _transitions.Clear();
        }


        /// <summary>
        /// Attaches this instance to the current phone application page events.
        /// </summary>
        private void AttachToPageEvents()
        {
            // _page is taken from the frame's current content and stays unchanged when the root
            // visual is not a PhoneApplicationFrame.
            PhoneApplicationFrame rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;

            if (rootVisual != null)
            {
                _page = rootVisual.Content as PhoneApplicationPage;

                if (_page != null)
                {
                    _page.BackKeyPress += page_BackKeyPress;
                }
            }
        }

        /// <summary>
        /// Detach it from events.
        /// </summary>
        private void DetachFromPageEvents()
        {
            // Clearing _page means each open looks the page up again.
            if (_page != null)
            {
                _page.BackKeyPress -= page_BackKeyPress;
                _page = null;
            }
        }

        /// <summary>
        /// Intercepts and cancels the back key press and closes the popup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> 
        /// instance containing the event data.</param>
        private void page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stays hooked until teardown, so a back press during the closing transitions is also
            // cancelled and starts the close again.
            e.Cancel = true;
            ClosePopup();
        }

        /// <summary>
        /// Saves the current tray and application bar visibility before applying the new values;
        /// the bar is skipped when the page has none.
        /// </summary>
        private void SaveSystemState(bool newSystemTrayVisible, bool newApplicationBarVisible)
        {
            _systemTrayVisible = SystemTray.IsVisible;
            SystemTray.IsVisible = newSystemTrayVisible;

            PhoneApplicationFrame rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;

            if (rootVisual != null)
            {
                PhoneApplicationPage page = rootVisual.Content as PhoneApplicationPage;

                if (page != null && page.ApplicationBar != null)
                {
                    _applicationBarVisible = page.ApplicationBar.IsVisible;
                    page.ApplicationBar.IsVisible = newApplicationBarVisible;
                }
            }
        }

        /// <summary>
        /// Puts back the values last saved by SaveSystemState.
        /// </summary>
        private void RestoreSystemState()
        {
            SystemTray.IsVisible = _systemTrayVisible;

            PhoneApplicationFrame rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;

            if (rootVisual != null)
            {
                PhoneApplicationPage page = rootVisual.Content as PhoneApplicationPage;

                if (page != null && page.ApplicationBar != null)
                {
                    page.ApplicationBar.IsVisible = _applicationBarVisible;
                }

            }
        }
        #endregion
    }
}
