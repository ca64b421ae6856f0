// Stand-in for the Windows Phone 7.1 SDK (Microsoft.Phone.*, System.Windows.Navigation) and the
// Silverlight Toolkit for Windows Phone: pages, the frame and its navigation, the application bar,
// the lifetime service, Pivot, WebBrowser, MediaElement, tasks and launchers, toolkit controls and
// transitions. Launchers and the browser report what they were asked to do to the Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode = NavigationMode.New) { Content = content; Uri = uri; NavigationMode = mode; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        /// <summary>
        /// Always true in this stub; on the phone it is false when the navigation comes from
        /// outside the app, such as on the return from a launcher or another app.
        /// </summary>
        public bool IsNavigationInitiator { get { return true; } }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public Uri Uri { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class JournalEntry
    {
        internal JournalEntry(Uri source, Microsoft.Phone.Controls.PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; private set; }
        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public Uri Source { get { return _frame.Source; } }
        public Uri CurrentSource { get { return _frame.CurrentSource; } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.BackStack; } }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }
        public event NavigatedEventHandler Navigated { add { _frame.Navigated += value; } remove { _frame.Navigated -= value; } }
        public event NavigatingCancelEventHandler Navigating { add { _frame.Navigating += value; } remove { _frame.Navigating -= value; } }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class ObscuredEventArgs : EventArgs { public bool IsLocked { get; set; } }

    public class PhoneApplicationPage : UserControl
    {
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Register("ApplicationBar", typeof(Shell.IApplicationBar), typeof(PhoneApplicationPage), new PropertyMetadata(null));
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public Shell.IApplicationBar ApplicationBar { get { return (Shell.IApplicationBar)GetValue(ApplicationBarProperty); } set { SetValue(ApplicationBarProperty, value); } }
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { BackKeyPress?.Invoke(this, e); }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { OrientationChanged?.Invoke(this, e); }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseBackKey(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    public class OrientationChangedEventArgs : EventArgs { public PageOrientation Orientation { get; set; } }

    /// <summary>The root frame: creates the page for a "/Views/X.xaml?..." address and keeps the back stack.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        private readonly NavigationService _service;

        public PhoneApplicationFrame() { _service = new NavigationService(this); }

        public Uri Source { get; set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _backStack.Count > 0; } }
        public IEnumerable<JournalEntry> BackStack { get { return _backStack.AsEnumerable().Reverse().ToList(); } }
        /// <summary>
        /// This stub always reports Portrait; the phone's frame reports the orientation the device
        /// is currently in.
        /// </summary>
        public PageOrientation Orientation { get { return PageOrientation.Portrait; } }
        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source, null, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No back entry");
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            Dispatcher.BeginInvoke(() => Show(entry.Source, entry.Page, NavigationMode.Back));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) return null;
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        private void Show(Uri source, PhoneApplicationPage page, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(source, mode);
            Navigating?.Invoke(this, args);
            if (args.Cancel) return;
            var old = Content as PhoneApplicationPage;
            try
            {
                if (page == null) page = CreatePage(source);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs { Exception = ex, Uri = source };
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) throw;
                return;
            }
            if (old != null)
            {
                old.RaiseNavigatedFrom(new NavigationEventArgs(page, source, mode));
                if (mode == NavigationMode.New) _backStack.Add(new JournalEntry(CurrentSource, old));
            }
            page.NavigationService = _service;
            page.NavigationContext = new NavigationContext(ParseQuery(source));
            CurrentSource = source;
            Source = source;
            Content = page;
            var e = new NavigationEventArgs(page, source, mode);
            Navigated?.Invoke(this, e);
            page.RaiseNavigatedTo(e);
        }

        /// <summary>The page again, with its State, as after the app was tombstoned and restored.</summary>
        internal void Restore(IDictionary<string, object> state)
        {
            var page = CreatePage(CurrentSource);
            page.State = state;
            page.NavigationService = _service;
            page.NavigationContext = new NavigationContext(ParseQuery(CurrentSource));
            Content = page;
            var e = new NavigationEventArgs(page, CurrentSource, NavigationMode.Back);
            Navigated?.Invoke(this, e);
            page.RaiseNavigatedTo(e);
        }

        /// <summary>The user leaves the app: the page is told it goes to an external address.</summary>
        internal void LeaveApp()
        {
            (Content as PhoneApplicationPage)?.RaiseNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/")));
        }

        /// <summary>The user comes back from a launcher: the page is navigated to again.</summary>
        internal void ReturnFromLauncher()
        {
            var page = Content as PhoneApplicationPage;
            if (page == null) return;
            LeaveApp();
            var e = new NavigationEventArgs(page, CurrentSource, NavigationMode.Back);
            Navigated?.Invoke(this, e);
            page.RaiseNavigatedTo(e);
        }

        internal void RaiseObscured(bool obscured)
        {
            if (obscured) Obscured?.Invoke(this, new ObscuredEventArgs()); else Unobscured?.Invoke(this, EventArgs.Empty);
        }

        private static PhoneApplicationPage CreatePage(Uri source)
        {
            var path = source.OriginalString.Split('?')[0].TrimStart('/');
            var asm = Application.Current.GetType().Assembly;
            var xaml = System.Windows.Markup.XamlLoader.ReadResource(asm, path);
            var cls = System.Xml.Linq.XElement.Parse(xaml).Attribute(System.Xml.Linq.XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value;
            return (PhoneApplicationPage)Activator.CreateInstance(asm.GetType(cls, true));
        }

        private static IDictionary<string, string> ParseQuery(Uri source)
        {
            var d = new Dictionary<string, string>();
            var parts = source.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length < 2) return d;
            foreach (var kv in parts[1].Split('&'))
            {
                var p = kv.Split(new[] { '=' }, 2);
                d[Uri.UnescapeDataString(p[0])] = p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "";
            }
            return d;
        }

        /// <summary>The hardware back key: the page may cancel; otherwise back, or the app ends.</summary>
        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.RaiseBackKey(e);
            if (e.Cancel) return true;
            if (CanGoBack) { GoBack(); return true; }
            return false;
        }
    }

    [System.Windows.Markup.ContentProperty("Items")]
    public class Pivot : ItemsControl
    {
        private bool _selecting;
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Pivot), new PropertyMetadata(0));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Pivot), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Pivot), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleTemplateProperty = DependencyProperty.Register("TitleTemplate", typeof(DataTemplate), typeof(Pivot), new PropertyMetadata(null));
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }
        public DataTemplate TitleTemplate { get { return (DataTemplate)GetValue(TitleTemplateProperty); } set { SetValue(TitleTemplateProperty, value); } }
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        protected override DependencyObject GetContainerForItemOverride() { return new PivotItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is PivotItem; }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var pi = (PivotItem)element;
            pi.Header = item;
            pi.ContentTemplate = ItemTemplate;
            pi.Content = item;
        }

        /// <summary>Only the selected item's content is shown.</summary>
        internal PivotItem SelectedContainer { get { var i = SelectedIndex; return i >= 0 && i < Containers.Count ? Containers[i] as PivotItem : null; } }

        internal override void OnItemsRegenerated()
        {
            for (int i = 0; i < Containers.Count; i++) Containers[i].Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
            if (ItemList.Count > 0 && SelectedItem == null) { _selecting = true; SelectedIndex = Math.Min(Math.Max(SelectedIndex, 0), ItemList.Count - 1); SelectedItem = ItemList[SelectedIndex]; _selecting = false; }
        }

        internal override void OnGoingLive()
        {
            base.OnGoingLive();
            var item = SelectedContainer;
            if (item != null) Dispatcher.BeginInvoke(() => { if (IsLive && SelectedContainer == item) RaiseItemLoaded(item); });
        }

        private void RaiseItemLoaded(PivotItem item)
        {
            LoadingPivotItem?.Invoke(this, new PivotItemEventArgs(item));
            LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(item));
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_selecting || (e.Property != SelectedIndexProperty && e.Property != SelectedItemProperty)) return;
            int index = e.Property == SelectedIndexProperty ? (int)e.NewValue : ItemList.IndexOf(e.NewValue);
            if (index < 0 || index >= ItemList.Count) return;
            var oldItem = e.Property == SelectedItemProperty ? e.OldValue : ((int)e.OldValue >= 0 && (int)e.OldValue < ItemList.Count ? ItemList[(int)e.OldValue] : null);
            _selecting = true;
            SelectedIndex = index;
            SelectedItem = ItemList[index];
            _selecting = false;
            var old = oldItem != null ? Containers.ElementAtOrDefault(ItemList.IndexOf(oldItem)) as PivotItem : null;
            for (int i = 0; i < Containers.Count; i++) Containers[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
            if (old != null) UnloadedPivotItem?.Invoke(this, new PivotItemEventArgs(old));
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldItem != null ? new[] { oldItem } : new object[0], new[] { SelectedItem }));
            if (IsLive && SelectedContainer != null) RaiseItemLoaded(SelectedContainer);
        }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), new PropertyMetadata(null));
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; private set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value) { Value = value; }
        public string Value { get; private set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    /// <summary>The phone's browser control: fetches the page (through the proxy) and raises its events.</summary>
    public class WebBrowser : Control
    {
        private Uri _source;
        private string _html = "";
        public bool IsScriptEnabled { get; set; }
        public bool IsGeolocationEnabled { get; set; }
        public Uri Source { get { return _source; } set { if (value != null) Navigate(value); else _source = null; } }
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>As the phone's browser, drops its page and its Source when it leaves the screen.</summary>
        public WebBrowser() { Unloaded += (s, e) => { _source = null; _html = ""; }; }

        /// <summary>What the browser shows: its address and the page's text.</summary>
        public string Shown { get { return (_source != null ? "[browser " + _source + "] " : "[browser] ") + System.Text.RegularExpressions.Regex.Replace(_html, "<[^>]*>", " ").Trim(); } }

        public void Navigate(Uri uri)
        {
            _source = uri;
            Navigating?.Invoke(this, new NavigatingEventArgs(uri));
            System.Windows.Threading.Dispatcher.Track(System.Threading.Tasks.Task.Run(() =>
            {
                string html;
                bool ok = true;
                try
                {
                    using (var r = System.Net.WebRequest.Create(uri).GetResponse())
                    using (var s = new System.IO.StreamReader(r.GetResponseStream())) html = s.ReadToEnd();
                }
                catch (Exception ex) { html = ex.Message; ok = false; }
                Dispatcher.BeginInvoke(() => Loaded(uri, html, ok));
            }));
        }

        public void NavigateToString(string html)
        {
            _source = null;
            Navigating?.Invoke(this, new NavigatingEventArgs(null));
            Dispatcher.BeginInvoke(() => Loaded(null, html, true));
        }

        private void Loaded(Uri uri, string html, bool ok)
        {
            if (uri != _source) return;
            _html = html;
            var e = new NavigationEventArgs(null, uri);
            if (!ok) { NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Uri = uri }); return; }
            Navigated?.Invoke(this, e);
            LoadCompleted?.Invoke(this, e);
        }

        public string SaveToString() { return _html; }
        /// <summary>
        /// This stub runs no script and always returns null; the phone's browser calls the named
        /// script function in the loaded page and returns its result.
        /// </summary>
        public object InvokeScript(string name, params string[] args) { return null; }
        internal void Notify(string value) { ScriptNotify?.Invoke(this, new NotifyEventArgs(value)); }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    #region Toolkit

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
        void Stop();
        void Pause();
        void Resume();
        ClockState GetCurrentState();
        TimeSpan GetCurrentTime();
        void SeekAlignedToLastTick(TimeSpan offset);
        void SkipToFill();
    }

    /// <summary>Runs a storyboard on an element (the Toolkit's Transition).</summary>
    public class Transition : ITransition
    {
        private readonly UIElement _element;
        private readonly Storyboard _storyboard;
        public Transition(UIElement element, Storyboard storyboard)
        {
            _element = element;
            _storyboard = storyboard;
            _storyboard.Completed += (s, e) => Completed?.Invoke(this, e);
        }
        public event EventHandler Completed;
        public void Begin() { _storyboard.Begin(); }
        public void Stop() { _storyboard.Stop(); }
        /// <summary>
        /// Pause, Resume, seeking and skipping do nothing here, and the state and time below are
        /// fixed values; the Toolkit's Transition passes these calls on to its storyboard.
        /// </summary>
        public void Pause() { }
        public void Resume() { }
        public ClockState GetCurrentState() { return ClockState.Stopped; }
        public TimeSpan GetCurrentTime() { return TimeSpan.Zero; }
        public void SeekAlignedToLastTick(TimeSpan offset) { }
        public void SkipToFill() { }
    }

    public abstract class TransitionElement : DependencyObject
    {
        public abstract ITransition GetTransition(UIElement element);
    }

    public enum TurnstileTransitionMode { ForwardIn, ForwardOut, BackwardIn, BackwardOut }
    public enum SwivelTransitionMode { ForwardIn, ForwardOut, BackwardIn, BackwardOut, FullScreenIn, FullScreenOut }

    public class TurnstileTransition : TransitionElement
    {
        public TurnstileTransitionMode Mode { get; set; }
        /// <summary>
        /// This stub hands back an empty storyboard whatever the Mode, so nothing moves and
        /// Completed comes from an empty animation; the Toolkit builds the turnstile animation for
        /// the chosen mode.
        /// </summary>
        public override ITransition GetTransition(UIElement element) { return new Transition(element, new Storyboard()); }
    }

    public class SwivelTransition : TransitionElement
    {
        public SwivelTransitionMode Mode { get; set; }
        /// <summary>
        /// This stub also uses an empty storyboard here and ignores Mode, where the Toolkit builds
        /// the swivel animation for that mode.
        /// </summary>
        public override ITransition GetTransition(UIElement element) { return new Transition(element, new Storyboard()); }
    }

    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get; set; }
        public System.Windows.Media.Brush SwitchForeground { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Click;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != IsCheckedProperty) return;
            if (IsChecked == true) Checked?.Invoke(this, new RoutedEventArgs()); else Unchecked?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>What a tap on the switch does.</summary>
        internal void Toggle() { IsChecked = IsChecked != true; Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class GestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public object OriginalSource { get; internal set; }
        /// <summary>
        /// Always the point (0,0) in this stub; the Toolkit returns where the touch is, relative to
        /// the given element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }
    public class DragStartedGestureEventArgs : GestureEventArgs { public Orientation Direction { get; set; } }
    public class DragDeltaGestureEventArgs : GestureEventArgs { public double HorizontalChange { get; set; } public double VerticalChange { get; set; } public Orientation Direction { get; set; } }
    public class DragCompletedGestureEventArgs : GestureEventArgs { public double HorizontalChange { get; set; } public double VerticalChange { get; set; } public double HorizontalVelocity { get; set; } public double VerticalVelocity { get; set; } }
    public class FlickGestureEventArgs : GestureEventArgs { public double HorizontalVelocity { get; set; } public double VerticalVelocity { get; set; } public Orientation Direction { get; set; } }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<GestureEventArgs> GestureCompleted;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<FlickGestureEventArgs> Flick;

        internal bool HasTap { get { return Tap != null; } }
        internal void RaiseTap(object sender) { Tap?.Invoke(sender, new GestureEventArgs { OriginalSource = sender }); }
        internal void RaiseHold(object sender) { Hold?.Invoke(sender, new GestureEventArgs { OriginalSource = sender }); }

        /// <summary>A vertical drag in steps, as a finger moving a row.</summary>
        internal void RaiseDrag(object sender, double total)
        {
            GestureBegin?.Invoke(sender, new GestureEventArgs());
            DragStarted?.Invoke(sender, new DragStartedGestureEventArgs { Direction = Orientation.Vertical });
            var steps = 10;
            for (int i = 0; i < steps; i++) DragDelta?.Invoke(sender, new DragDeltaGestureEventArgs { VerticalChange = total / steps, Direction = Orientation.Vertical });
            DragCompleted?.Invoke(sender, new DragCompletedGestureEventArgs { VerticalChange = total });
            GestureCompleted?.Invoke(sender, new GestureEventArgs());
        }
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var l = obj.GetValue(GestureListenerProperty) as GestureListener;
            if (l == null) obj.SetValue(GestureListenerProperty, l = new GestureListener());
            return l;
        }
    }

    public static class TiltEffect
    {
        /// <summary>
        /// This stub only stores the flag, so no element tilts when pressed; the Toolkit animates a
        /// tilt on press for elements where it is enabled.
        /// </summary>
        public static readonly DependencyProperty IsTiltEnabledProperty = DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));
        public static bool GetIsTiltEnabled(DependencyObject o) { return (bool)o.GetValue(IsTiltEnabledProperty); }
        public static void SetIsTiltEnabled(DependencyObject o, bool value) { o.SetValue(IsTiltEnabledProperty, value); }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public event RoutedEventHandler Click;
        internal void PerformClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata(null));
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    /// <summary>Opened by a long press on its owner; shown as a popup.</summary>
    public class ContextMenu : ItemsControl
    {
        private Popup _popup;
        public bool IsZoomEnabled { get; set; }
        public bool IsFadeEnabled { get; set; }
        public bool IsOpen { get { return _popup != null; } set { if (value) Open(); else Close(); } }
        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        internal void Open()
        {
            if (_popup != null) return;
            _popup = new Popup { Child = this };
            _popup.IsOpen = true;
            Opened?.Invoke(this, new RoutedEventArgs());
        }

        internal void Close()
        {
            if (_popup == null) return;
            _popup.IsOpen = false;
            _popup.Child = null;
            _popup = null;
            Closed?.Invoke(this, new RoutedEventArgs());
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null));
        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetValue(ContextMenuProperty); }
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.SetValue(ContextMenuProperty, value); }
    }

    public class PerformanceProgressBar : ProgressBar { }

    /// <summary>The Toolkit's grouped list: groups (with header) from ItemsSource, items through ItemTemplate.</summary>
    public class LongListSelector : Control
    {
        private StackPanel _panel;
        internal readonly List<KeyValuePair<FrameworkElement, object>> ItemElements = new List<KeyValuePair<FrameworkElement, object>>();
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty ListHeaderProperty = DependencyProperty.Register("ListHeader", typeof(object), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty GroupHeaderTemplateProperty = DependencyProperty.Register("GroupHeaderTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty ListHeaderTemplateProperty = DependencyProperty.Register("ListHeaderTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(null));
        public static readonly DependencyProperty IsFlatListProperty = DependencyProperty.Register("IsFlatList", typeof(bool), typeof(LongListSelector), new PropertyMetadata(false));
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public object ListHeader { get { return GetValue(ListHeaderProperty); } set { SetValue(ListHeaderProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public DataTemplate GroupHeaderTemplate { get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); } set { SetValue(GroupHeaderTemplateProperty, value); } }
        public DataTemplate ListHeaderTemplate { get { return (DataTemplate)GetValue(ListHeaderTemplateProperty); } set { SetValue(ListHeaderTemplateProperty, value); } }
        public DataTemplate GroupItemTemplate { get; set; }
        public bool IsFlatList { get { return (bool)GetValue(IsFlatListProperty); } set { SetValue(IsFlatListProperty, value); } }
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Both scroll calls do nothing in this stub; the Toolkit's list brings the given item or
        /// group into view.
        /// </summary>
        public void ScrollTo(object item) { }
        public void ScrollToGroup(object group) { }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedItemProperty)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(e.OldValue != null ? new[] { e.OldValue } : new object[0], e.NewValue != null ? new[] { e.NewValue } : new object[0]));
                return;
            }
            if (e.Property != SelectedItemProperty && e.Property != IsFlatListProperty) Rebuild();
        }

        private readonly List<System.Collections.Specialized.INotifyCollectionChanged> _observed = new List<System.Collections.Specialized.INotifyCollectionChanged>();

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { Rebuild(); }

        private void Rebuild()
        {
            foreach (var o in _observed) o.CollectionChanged -= OnCollectionChanged;
            _observed.Clear();
            foreach (var o in new object[] { ItemsSource }.Concat(ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).OfType<System.Collections.Specialized.INotifyCollectionChanged>())
            {
                o.CollectionChanged += OnCollectionChanged;
                _observed.Add(o);
            }
            if (_panel == null) { _panel = new StackPanel(); AddVisualChild(_panel); }
            _panel.Children.Clear();
            ItemElements.Clear();
            if (ListHeader != null) _panel.Children.Add(ContentHelper.Build(ListHeader, ListHeaderTemplate));
            if (ItemsSource == null) return;
            foreach (var group in ItemsSource)
            {
                var items = IsFlatList ? null : group as IEnumerable;
                if (items == null || group is string) { AddItem(group); continue; }
                if (GroupHeaderTemplate != null) _panel.Children.Add(ContentHelper.Build(group, GroupHeaderTemplate));
                foreach (var item in items) AddItem(item);
            }
        }

        private void AddItem(object item)
        {
            var element = ContentHelper.Build(item, ItemTemplate) as FrameworkElement;
            if (element == null) return;
            ItemElements.Add(new KeyValuePair<FrameworkElement, object>(element, item));
            _panel.Children.Add(element);
        }
    }

    #endregion
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }
    public enum StartupMode { Launch, Activate }
    public enum ApplicationBarMode { Default, Minimized }
    public enum UpdateInterval { EveryHour, EveryDay, EveryWeek, EveryMonth }
    public enum UpdateRecurrence { Interval, Onetime }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { public bool IsApplicationInstancePreserved { get; set; } }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>The app's lifetime: the Host raises its events.</summary>
    public class PhoneApplicationService : IApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public PhoneApplicationService() { Current = this; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public StartupMode StartupMode { get; internal set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        public void StartService(ApplicationServiceContext context) { }
        public void StopService() { }
        internal void RaiseLaunching() { StartupMode = StartupMode.Launch; Launching?.Invoke(this, new LaunchingEventArgs()); }
        /// <summary>
        /// IsApplicationInstancePreserved is never set here, so handlers always see false; on the
        /// phone it is true when the app returns from being dormant rather than tombstoned.
        /// </summary>
        internal void RaiseActivated() { StartupMode = StartupMode.Activate; Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Click;
    }

    [System.Windows.Markup.ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public ApplicationBarMode Mode { get; set; }
        public System.Windows.Media.Color BackgroundColor { get; set; }
        public System.Windows.Media.Color ForegroundColor { get; set; }
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
    }

    public class ShellTileSchedule
    {
        public UpdateInterval Interval { get; set; }
        public UpdateRecurrence Recurrence { get; set; }
        public Uri RemoteImageUri { get; set; }
        public int MaxUpdateCount { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Start and Stop do nothing in this stub; on the phone Start registers the schedule that
        /// updates the tile from RemoteImageUri, and Stop cancels it.
        /// </summary>
        public void Start() { }
        public void Stop() { }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction { }
}

namespace Microsoft.Phone.Info
{
    /// <summary>The device's own values: the Host sets them.</summary>
    public static class DeviceExtendedProperties
    {
        internal static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public static bool TryGetValue(string propertyName, out object propertyValue) { return Values.TryGetValue(propertyName, out propertyValue); }
        public static object GetValue(string propertyName) { return Values[propertyName]; }
        public static void Set(string propertyName, object value) { Values[propertyName] = value; }
    }

    public static class UserExtendedProperties
    {
        internal static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public static bool TryGetValue(string propertyName, out object propertyValue) { return Values.TryGetValue(propertyName, out propertyValue); }
        public static object GetValue(string propertyName) { return Values[propertyName]; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MediaLocationType { None, Install, Data }
    [Flags] public enum MediaPlaybackControls { None = 0, Pause = 1, Stop = 2, Seek = 4, FastForward = 8, Rewind = 16, Skip = 32, All = 63 }
    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    /// <summary>Launchers: the Host shows what was launched (on the phone the app is then left).</summary>
    public static class Launched
    {
        public static event Action<string> Shown;
        internal static void Show(string what) { if (Shown != null) Shown(what); else Console.WriteLine("[launched] " + what); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        /// <summary>The escaped address, as the phone's task took it.</summary>
        public string URL { get { return Uri?.OriginalString; } set { Uri = new Uri(Uri.UnescapeDataString(value), UriKind.RelativeOrAbsolute); } }
        public void Show() { Launched.Show("browser " + Uri); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { Launched.Show("e-mail To: " + To + " Subject: " + Subject + " Body: " + Body); }
    }

    public class MediaPlayerLauncher
    {
        public Uri Media { get; set; }
        public MediaLocationType Location { get; set; }
        public MediaPlaybackControls Controls { get; set; }
        public void Show() { Launched.Show("media " + Media); }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { Launched.Show("marketplace " + ContentIdentifier); }
    }

    public class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }
        public void Show() { Launched.Show("call " + PhoneNumber); }
    }
}

namespace System.Windows.Controls
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }

    /// <summary>Plays nothing: it opens its source and reports its state.</summary>
    public class MediaElement : FrameworkElement
    {
        private Uri _source;
        public Uri Source { get { return _source; } set { _source = value; if (value != null) Dispatcher.BeginInvoke(() => { CurrentState = AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped; MediaOpened?.Invoke(this, new RoutedEventArgs()); }); } }
        public bool AutoPlay { get; set; } = true;
        public MediaElementState CurrentState { get; private set; }
        public TimeSpan Position { get; set; }
        /// <summary>
        /// The volume starts at 0 in this stub, where the platform's MediaElement starts at 0.5.
        /// </summary>
        public double Volume { get; set; }
        public Media.Stretch Stretch { get; set; }
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;
        public void Play() { CurrentState = MediaElementState.Playing; CurrentStateChanged?.Invoke(this, new RoutedEventArgs()); }
        public void Pause() { CurrentState = MediaElementState.Paused; CurrentStateChanged?.Invoke(this, new RoutedEventArgs()); }
        public void Stop() { CurrentState = MediaElementState.Stopped; CurrentStateChanged?.Invoke(this, new RoutedEventArgs()); }
    }

}

namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    /// <summary>The Host shows the message and answers for the user.</summary>
    public static class MessageBox
    {
        /// <summary>
        /// Unless the Host replaces Answer, the text is written to the console and OK comes back at
        /// once, even for an OK/Cancel box; the phone shows a dialog and waits for the user's
        /// choice.
        /// </summary>
        public static Func<string, string, bool, MessageBoxResult> Answer = (text, caption, cancel) => { Console.WriteLine("[message] " + caption + ": " + text); return MessageBoxResult.OK; };
        public static MessageBoxResult Show(string messageBoxText) { return Answer(messageBoxText, "", false); }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) { return Answer(messageBoxText, caption, button == MessageBoxButton.OKCancel); }
    }
}
