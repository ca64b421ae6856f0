// Stand-in for the Silverlight for Windows Phone 7.1 core (System.Windows): dependency properties,
// the UI dispatcher, the element tree, styles, resources and the Application object. Only what the
// app's code uses; no layout and no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]

namespace System.Windows.Markup
{
    /// <summary>
    /// Each dependency object keeps its values in separate animated, local and style tables, which
    /// GetValue reads in that order before falling back to the inherited value and then the
    /// registered default. Every write goes through one path that compares the old and new values
    /// and, only on a change, runs the property's callback. The dispatcher is a locked queue: other
    /// threads and DispatcherTimer only add work to it, and the host empties it on its own thread
    /// through RunPending, RunFor or RunUntilIdle. Exceptions from queued work go to
    /// Application.RaiseUnhandled, which records them in Terminated unless a handler marks them
    /// handled. Setting RootVisual calls SetLive(true) on the new root, and VisualStateManager
    /// starts the storyboard of the named state found in the template root's groups.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The single UI thread's queue. The host runs it; BeginInvoke from any thread queues.</summary>
    public class Dispatcher
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly object _lock = new object();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        public Thread Thread { get; internal set; }
        /// <summary>Raised after each pass that ran work (CompositionTarget.Rendering, LayoutUpdated).</summary>
        internal static event EventHandler PassCompleted;

        /// <summary>
        /// Until the host first calls RunPending, no thread is recorded, so in this stub every
        /// thread passes this check. Silverlight ties the dispatcher to the UI thread from the
        /// start and returns false on any other thread.
        /// </summary>
        public bool CheckAccess() { return Thread == null || Thread == System.Threading.Thread.CurrentThread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_lock) _queue.Enqueue(a);
            _signal.Set();
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) { return BeginInvoke(() => d.DynamicInvoke(args)); }

        /// <summary>Runs queued work until the queue is empty; returns whether anything ran.</summary>
        public bool RunPending()
        {
            Thread = System.Threading.Thread.CurrentThread;
            bool ran = false;
            for (int passes = 0; passes < 1000; passes++)
            {
                Action a;
                lock (_lock)
                {
                    if (_queue.Count == 0) break;
                    a = _queue.Dequeue();
                }
                ran = true;
                Invoke(a);
                if (_queueIsEmpty()) Invoke(() => PassCompleted?.Invoke(this, EventArgs.Empty));
            }
            return ran;
        }

        private bool _queueIsEmpty() { lock (_lock) return _queue.Count == 0; }

        /// <summary>Downloads in flight for images and the browser, which a settling host waits for.</summary>
        internal static int Busy;
        internal static void Track(System.Threading.Tasks.Task task)
        {
            Interlocked.Increment(ref Busy);
            task.ContinueWith(t => Interlocked.Decrement(ref Busy));
        }

        /// <summary>Runs the queue for the given time, waking as work arrives from other threads.</summary>
        public void RunFor(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            RunPending();
            while (DateTime.UtcNow < end)
            {
                var left = end - DateTime.UtcNow;
                _signal.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                RunPending();
            }
        }

        /// <summary>Runs the queue until it stays idle for the given quiet time (or the limit passes).</summary>
        public void RunUntilIdle(TimeSpan quiet, TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            var idleSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (RunPending() || Busy > 0) idleSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - idleSince >= quiet) return;
                _signal.WaitOne(20);
            }
        }

        private static void Invoke(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Application.RaiseUnhandled(inner);
            }
        }
    }

    public class DispatcherOperation { }

    public class DispatcherTimer
    {
        private Timer _timer;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return _timer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var ms = Math.Max(1, (long)Interval.TotalMilliseconds);
            Timer t = null;
            t = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() => { if (_timer == t) Tick?.Invoke(this, EventArgs.Empty); }), null, ms, ms);
            _timer = t;
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback callback) { PropertyChangedCallback = callback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback callback) { DefaultValue = defaultValue; PropertyChangedCallback = callback; }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        private static readonly List<DependencyProperty> _all = new List<DependencyProperty>();
        public static readonly object UnsetValue = new object();
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool Inherits { get; set; }
        internal bool IsAttached { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata ?? new PropertyMetadata(null) };
            if (dp.Metadata.DefaultValue == null && propertyType.IsValueType)
                dp.Metadata = new PropertyMetadata(Activator.CreateInstance(propertyType), dp.Metadata.PropertyChangedCallback);
            lock (_all) _all.Add(dp);
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            var dp = Register(name, propertyType, ownerType, defaultMetadata);
            dp.IsAttached = true;
            return dp;
        }

        /// <summary>Finds a property by name on a type or its bases (the XAML loader and styles use it).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (f != null && f.GetValue(null) is DependencyProperty dp) return dp;
            }
            lock (_all) return _all.FirstOrDefault(p => p.Name == name && p.OwnerType.IsAssignableFrom(type));
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty p, object oldValue, object newValue) { Property = p; OldValue = oldValue; NewValue = newValue; }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>Values in precedence order: animated, local, style, inherited, default.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _local = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, object> _style = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, object> _animated = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<DependencyProperty, BindingExpressionBase> Bindings = new Dictionary<DependencyProperty, BindingExpressionBase>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (_animated.TryGetValue(dp, out v)) return v;
            if (_local.TryGetValue(dp, out v)) return v;
            if (_style.TryGetValue(dp, out v)) return v;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.Metadata.DefaultValue;
        }

        internal virtual DependencyObject InheritanceParent { get { return null; } }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return _local.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) { return _local.ContainsKey(dp) || Bindings.ContainsKey(dp); }

        public void SetValue(DependencyProperty dp, object value)
        {
            BindingExpressionBase be;
            if (Bindings.TryGetValue(dp, out be) && !be.Updating)
            {
                if (be.IsTwoWay) { Change(() => _local[dp] = value, dp); be.UpdateSource(value); return; }
                Bindings.Remove(dp);
                be.Detach();
            }
            var v = value as BindingBase;
            if (v != null && dp.PropertyType != typeof(BindingBase) && !(this is Setter)) { FrameworkElement.AttachBinding(this, dp, v); return; }
            Change(() => _local[dp] = value, dp);
        }

        public void ClearValue(DependencyProperty dp)
        {
            BindingExpressionBase be;
            if (Bindings.TryGetValue(dp, out be)) { Bindings.Remove(dp); be.Detach(); }
            Change(() => _local.Remove(dp), dp);
        }

        internal void SetStyleValue(DependencyProperty dp, object value, bool clear)
        {
            Change(() => { if (clear) _style.Remove(dp); else _style[dp] = value; }, dp);
        }

        internal void SetAnimatedValue(DependencyProperty dp, object value, bool clear)
        {
            Change(() => { if (clear) _animated.Remove(dp); else _animated[dp] = value; }, dp);
        }

        private void Change(Action set, DependencyProperty dp)
        {
            var old = GetValue(dp);
            set();
            var now = GetValue(dp);
            if (!Equals(old, now)) OnPropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, now));
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            e.Property.Metadata.PropertyChangedCallback?.Invoke(this, e);
            System.Windows.Data.TemplateWatch.Changed(this, e.Property);
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception e = null) { ErrorException = e; }
        public Exception ErrorException { get; private set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; set; }
        public Size PreviousSize { get; set; }
    }
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextTrimming { None, WordEllipsis }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniform) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniform; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Size
    {
        /// <summary>
        /// This stub does not check its arguments and accepts negative sizes, unlike Silverlight,
        /// whose Size constructor throws ArgumentException when the width or height is below zero.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan ts) { TimeSpan = ts; }
        public TimeSpan TimeSpan { get; private set; }
        /// <summary>
        /// This is always true in this stub, unlike Silverlight, where the Automatic and Forever
        /// durations report false because they have no time span.
        /// </summary>
        public bool HasTimeSpan { get { return true; } }
        public static implicit operator Duration(TimeSpan ts) { return new Duration(ts); }
    }

    public class PropertyPath
    {
        public PropertyPath(object parameter) { Parameter = parameter; Path = parameter as string ?? (parameter as DependencyProperty)?.Name; }
        public PropertyPath(string path, params object[] pathParameters) { Path = path; Parameter = pathParameters.Length > 0 ? pathParameters[0] : null; }
        public string Path { get; private set; }
        internal object Parameter { get; private set; }
    }

    public class DataTemplateKey { }

    public class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();
        public Uri Source { get; set; }

        public object this[object key]
        {
            get
            {
                object v;
                if (_items.TryGetValue(key, out v)) return v;
                foreach (var d in MergedDictionaries.Reverse()) if (d.Contains(key)) return d[key];
                return null;
            }
            set { _items[key] = value; }
        }

        public bool Contains(object key) { return _items.ContainsKey(key) || MergedDictionaries.Any(d => d.Contains(key)); }
        public void Add(object key, object value) { _items.Add(key, value); }
        public bool Remove(object key) { return _items.Remove(key); }
        public int Count { get { return _items.Count; } }
        public ICollection<object> Keys { get { return _items.Keys; } }
        public ICollection<object> Values { get { return _items.Values; } }
        public bool ContainsKey(object key) { return Contains(key); }
        public bool TryGetValue(object key, out object value) { value = this[key]; return Contains(key); }
        public void Add(KeyValuePair<object, object> item) { Add(item.Key, item.Value); }
        public void Clear() { _items.Clear(); }
        public bool Contains(KeyValuePair<object, object> item) { return _items.Contains(item); }
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) { ((ICollection<KeyValuePair<object, object>>)_items).CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<object, object> item) { return _items.Remove(item.Key); }
        public bool IsReadOnly { get { return false; } }
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
        bool IDictionary.IsFixedSize { get { return false; } }
        ICollection IDictionary.Keys { get { return _items.Keys; } }
        ICollection IDictionary.Values { get { return _items.Values; } }
        IDictionaryEnumerator IDictionary.GetEnumerator() { return _items.GetEnumerator(); }
        void IDictionary.Remove(object key) { _items.Remove(key); }
        void ICollection.CopyTo(Array array, int index) { }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();

        internal IEnumerable<Setter> AllSetters()
        {
            var own = Setters.OfType<Setter>().ToList();
            var bases = BasedOn != null ? BasedOn.AllSetters().Where(b => own.All(s => s.Property != b.Property)) : Enumerable.Empty<Setter>();
            return bases.Concat(own);
        }
    }

    public class SetterBase : DependencyObject { }
    public class SetterBaseCollection : Collection<SetterBase> { }

    public class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();
        public static Deployment Current { get { return _current; } }
        public new Dispatcher Dispatcher { get { return _dispatcher; } }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class StartupEventArgs : EventArgs { }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
        public Dictionary<string, string> ApplicationInitParams { get; } = new Dictionary<string, string>();
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Content
    {
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
    }

    [Markup.ContentProperty("ApplicationLifetimeObjects")]
    public class Application
    {
        private UIElement _rootVisual;
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler Exit;
        /// <summary>Set by the host when an exception was left unhandled: the app ends, as on the phone.</summary>
        public static Exception Terminated { get; set; }

        public Application() { Current = this; }

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set { _rootVisual = value; if (value != null) value.SetLive(true); }
        }

        public static void LoadComponent(object component, Uri resourceLocator) { Markup.XamlLoader.LoadComponent(component, resourceLocator); }

        internal static void RaiseUnhandled(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            var app = Current;
            if (app != null && app.UnhandledException != null)
            {
                try { app.UnhandledException(app, args); } catch (Exception) { }
            }
            if (!args.Handled) { Terminated = ex; Console.Error.WriteLine("Unhandled: " + ex); }
        }

        internal void RaiseExit() { Exit?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>States from the template root's VisualStateGroups; going to one runs its storyboard.</summary>
    public static class VisualStateManager
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = obj.GetValue(VisualStateGroupsProperty) as IList;
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }

        /// <summary>
        /// This stub ignores useTransitions and never plays a VisualTransition, so the new state's
        /// storyboard always starts at once. Silverlight runs a matching transition first when
        /// useTransitions is true.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.TemplateRoot;
            if (root == null) return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                var state = group.States.OfType<VisualState>().FirstOrDefault(s => s.Name == stateName);
                if (state == null) continue;
                if (group.CurrentState != null && group.CurrentState.Storyboard != null) group.CurrentState.Storyboard.Stop();
                group.CurrentState = state;
                if (state.Storyboard != null) { state.Storyboard.Owner = root; state.Storyboard.Begin(); }
                return true;
            }
            return false;
        }
    }

    [Markup.ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public IList States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
    }

    [Markup.ContentProperty("Storyboard")]
    public class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public System.Windows.Media.Animation.Storyboard Storyboard { get; set; }
    }
}
