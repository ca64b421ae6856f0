// Stand-in for Silverlight's element tree (System.Windows.UIElement, FrameworkElement, Control and
// the content model): parents and children, Loaded, templates, default styles, names and bindings.
// No layout: sizes are the values set, the screen is 480x800.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Keeps the element tree: adding or removing a visual child fixes its parent link, tells it
    /// the parent changed and carries the parent's live state down. Going live runs OnGoingLive
    /// top-down, so Controls apply templates and ContentPresenters build content, then queues
    /// Loaded on the dispatcher for each FrameworkElement still live. FrameworkElement reruns
    /// bindings on a DataContext change, passing it on to children that inherit it, and merges
    /// default style and Style setters. A Control puts its template root first among its children,
    /// and ContentControl or its presenters rebuild shown content through ContentHelper.
    /// </summary>
    public class UIElement : DependencyObject
    {
        private readonly List<UIElement> _visualChildren = new List<UIElement>();
        internal UIElement VisualParent { get; private set; }
        internal bool IsLive { get; private set; }

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), new PropertyMetadata(null));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Projection Projection { get { return (Projection)GetValue(ProjectionProperty); } set { SetValue(ProjectionProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public CacheMode CacheMode { get { return (CacheMode)GetValue(CacheModeProperty); } set { SetValue(CacheModeProperty, value); } }
        /// <summary>
        /// Both sizes are always empty here because nothing is measured or arranged; Silverlight
        /// reports the sizes found by its layout pass.
        /// </summary>
        public Size DesiredSize { get { return new Size(); } }
        public Size RenderSize { get { return new Size(); } }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal IReadOnlyList<UIElement> VisualChildren { get { return _visualChildren; } }

        internal void AddVisualChild(UIElement child, int index = -1)
        {
            if (child == null) return;
            if (child.VisualParent != null && child.VisualParent != this) child.VisualParent.RemoveVisualChild(child);
            if (child.VisualParent == this) _visualChildren.Remove(child);
            if (index < 0 || index > _visualChildren.Count) _visualChildren.Add(child); else _visualChildren.Insert(index, child);
            child.VisualParent = this;
            child.OnVisualParentChanged();
            if (IsLive) child.SetLive(true);
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            _visualChildren.Remove(child);
            child.VisualParent = null;
            child.OnVisualParentChanged();
            if (child.IsLive) child.SetLive(false);
        }

        internal virtual void OnVisualParentChanged() { }

        /// <summary>Joins or leaves the shown tree: templates are applied and Loaded is raised on the way in.</summary>
        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            if (live) OnGoingLive();
            foreach (var c in _visualChildren.ToList()) c.SetLive(live);
            var fe = this as FrameworkElement;
            if (fe == null) return;
            if (live) Dispatcher.BeginInvoke(() => { if (IsLive) fe.RaiseLoaded(); });
            else fe.RaiseUnloaded();
        }

        internal virtual void OnGoingLive() { }

        internal bool RaiseTap(GestureEventArgs e) { Tap?.Invoke(this, e); return Tap != null; }
        internal bool HasTapHandler { get { return Tap != null; } }
        internal bool RaiseHold(GestureEventArgs e) { Hold?.Invoke(this, e); return Hold != null; }
        /// <summary>
        /// One call raises MouseLeftButtonDown and then MouseLeftButtonUp on this element alone.
        /// Silverlight raises the two at the separate moments of press and release.
        /// </summary>
        internal void RaiseMouseUp(MouseButtonEventArgs e) { MouseLeftButtonDown?.Invoke(this, e); MouseLeftButtonUp?.Invoke(this, e); }

        public void UpdateLayout() { }
        public void Measure(Size availableSize) { }
        public void Arrange(Rect finalRect) { }
        public void InvalidateMeasure() { }
        public void InvalidateArrange() { }

        /// <summary>
        /// Gives a fresh MatrixTransform whatever the two elements or their positions. Silverlight
        /// returns the actual transform between their coordinate spaces.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new MatrixTransform(); }
        /// <summary>
        /// Always reports success and captures nothing; Silverlight can return false when capture
        /// is not allowed at that moment.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
    }

    public class FrameworkElement : UIElement
    {
        private Style _defaultStyle;
        private readonly List<DependencyProperty> _styled = new List<DependencyProperty>();
        internal Dictionary<string, object> NameScope;
        internal DependencyObject TemplatedParent;

        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), new PropertyMetadata(FlowDirection.LeftToRight));

        static FrameworkElement() { DataContextProperty.Inherits = true; }

        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get { return VisualParent; } }
        public double ActualWidth { get { var w = Width; return double.IsNaN(w) ? (VisualParent as FrameworkElement)?.ActualWidth ?? 480 : w; } }
        /// <summary>
        /// An unset Height gives 0 here, and an unset Width takes the parent's ActualWidth, ending
        /// at 480 at the root. Silverlight gives the sizes found by layout.
        /// </summary>
        public double ActualHeight { get { var h = Height; return double.IsNaN(h) ? 0 : h; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;
        public event SizeChangedEventHandler SizeChanged;

        internal override DependencyObject InheritanceParent { get { return VisualParent; } }
        internal bool IsLoaded { get; private set; }

        internal void RaiseLoaded()
        {
            IsLoaded = true;
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseUnloaded()
        {
            IsLoaded = false;
            Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseLayoutUpdated() { LayoutUpdated?.Invoke(this, EventArgs.Empty); }

        internal override void OnVisualParentChanged()
        {
            if (ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue) DataContextChanged();
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty) DataContextChanged();
            else if (e.Property == StyleProperty) ApplyStyles();
        }

        /// <summary>Bindings of this element and of descendants that inherit the data context follow it.</summary>
        private void DataContextChanged()
        {
            foreach (var b in Bindings.Values.ToList()) b.OnDataContextChanged();
            foreach (var c in VisualChildren.OfType<FrameworkElement>().ToList())
                if (c.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue && !c.Bindings.ContainsKey(DataContextProperty)) c.DataContextChanged();
        }

        internal void SetDefaultStyle(Style style) { _defaultStyle = style; ApplyStyles(); }

        private void ApplyStyles()
        {
            var setters = new Dictionary<DependencyProperty, object>();
            foreach (var st in new[] { _defaultStyle, Style })
                if (st != null) foreach (var s in st.AllSetters()) if (s.Property != null) setters[s.Property] = s.Value;
            foreach (var p in _styled.Where(p => !setters.ContainsKey(p)).ToList()) SetStyleValue(p, null, true);
            _styled.Clear();
            foreach (var kv in setters)
            {
                _styled.Add(kv.Key);
                SetStyleValue(kv.Key, kv.Value, false);
            }
        }

        /// <summary>
        /// Searches the name dictionaries of this element and its ancestors first. When none holds
        /// the name, it falls back to a depth-first search of descendants by Name. Silverlight's
        /// FindName looks only in the namescope and does not scan the tree.
        /// </summary>
        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.VisualParent as FrameworkElement)
            {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found)) return found;
            }
            return Find(this, name);
        }

        private static object Find(UIElement e, string name)
        {
            var fe = e as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            foreach (var c in e.VisualChildren)
            {
                var r = Find(c, name);
                if (r != null) return r;
            }
            return null;
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding) { return AttachBinding(this, dp, binding); }

        internal static BindingExpressionBase AttachBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            target.ClearValue(dp);
            var be = ((Binding)binding).CreateExpression(target, dp);
            target.Bindings[dp] = be;
            be.Refresh();
            return be;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpressionBase be;
            return Bindings.TryGetValue(dp, out be) ? be as BindingExpression : null;
        }

        public virtual void OnApplyTemplate() { }

        protected virtual Size MeasureOverride(Size availableSize) { return new Size(); }
        protected virtual Size ArrangeOverride(Size finalSize) { return finalSize; }
    }

    /// <summary>Raises LayoutUpdated on every live element after each dispatcher pass.</summary>
    internal static class LayoutPass
    {
        internal static void Run(UIElement root)
        {
            if (root == null) return;
            (root as FrameworkElement)?.RaiseLayoutUpdated();
            foreach (var c in root.VisualChildren.ToList()) Run(c);
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's XAML, instantiated on each use.</summary>
        internal Markup.XamlNode Node;
        internal Markup.XamlContext Context;

        internal FrameworkElement Instantiate(DependencyObject templatedParent, out Dictionary<string, object> names)
        {
            names = new Dictionary<string, object>();
            if (Node == null) return null;
            return Markup.XamlLoader.LoadTemplate(this, templatedParent, names);
        }
    }

    [Markup.ContentProperty("VisualTree")]
    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            Dictionary<string, object> names;
            var root = Instantiate(null, out names);
            if (root != null) root.NameScope = names;
            return root;
        }
    }
}

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class Control : FrameworkElement
    {
        private FrameworkElement _templateRoot;
        private Dictionary<string, object> _templateNames;
        private ControlTemplate _appliedTemplate;

        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Left));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Top));
        /// <summary>
        /// Only the value set on this control counts here. In Silverlight a control also reports
        /// false when a parent control is disabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public int TabIndex { get; set; }

        private object _defaultStyleKey;
        protected object DefaultStyleKey
        {
            get { return _defaultStyleKey; }
            set { _defaultStyleKey = value; SetDefaultStyle(Markup.XamlLoader.DefaultStyle(value as Type)); }
        }

        internal FrameworkElement TemplateRoot { get { return _templateRoot; } }

        public bool ApplyTemplate()
        {
            var template = Template;
            if (template == _appliedTemplate) return false;
            if (_templateRoot != null) RemoveVisualChild(_templateRoot);
            OnTemplateRootChanging();
            _appliedTemplate = template;
            _templateRoot = template != null ? template.Instantiate(this, out _templateNames) : null;
            if (_templateRoot != null) { _templateRoot.NameScope = _templateNames; AddVisualChild(_templateRoot, 0); }
            OnTemplateRootChanged();
            OnApplyTemplate();
            return true;
        }

        internal virtual void OnTemplateRootChanged() { }
        internal virtual void OnTemplateRootChanging() { }

        internal override void OnGoingLive() { ApplyTemplate(); }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TemplateProperty && IsLive) ApplyTemplate();
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object o;
            return _templateNames != null && _templateNames.TryGetValue(childName, out o) ? o as DependencyObject : null;
        }

        /// <summary>
        /// Always returns true and moves no focus, and GotFocus or LostFocus are not raised here.
        /// Silverlight returns false when the control cannot take focus.
        /// </summary>
        public bool Focus() { return true; }
        protected virtual void OnTap(GestureEventArgs e) { }
        protected virtual void OnHold(GestureEventArgs e) { }
        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnManipulationStarted(ManipulationStartedEventArgs e) { }
        protected virtual void OnManipulationDelta(ManipulationDeltaEventArgs e) { }
        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e) { }
        internal void RaiseOnTap(GestureEventArgs e) { OnTap(e); }
    }

    /// <summary>Builds what a piece of content shows: the element itself, its data template, or its text.</summary>
    internal static class ContentHelper
    {
        internal static UIElement Build(object content, DataTemplate template)
        {
            if (content == null) return null;
            var element = content as UIElement;
            if (element != null) return element;
            if (template != null)
            {
                var root = template.LoadContent() as FrameworkElement;
                if (root != null) root.DataContext = content;
                return root;
            }
            return new TextBlock { Text = content.ToString() };
        }
    }

    [Markup.ContentProperty("Content")]
    public class ContentControl : Control
    {
        private UIElement _direct;
        internal readonly List<ContentPresenter> Presenters = new List<ContentPresenter>();

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty || e.Property == ContentTemplateProperty)
            {
                OnContentChanged(e.Property == ContentProperty ? e.OldValue : Content, Content);
                Rebuild();
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override void OnTemplateRootChanged() { Rebuild(); }
        internal override void OnTemplateRootChanging() { Presenters.Clear(); }

        private void Rebuild()
        {
            if (_direct != null) { RemoveVisualChild(_direct); _direct = null; }
            if (TemplateRoot != null)
            {
                foreach (var p in Presenters.ToList()) p.Refresh();
                return;
            }
            _direct = ContentHelper.Build(Content, ContentTemplate);
            AddVisualChild(_direct);
        }
    }

    [Markup.ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        private UIElement _child;
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        /// <summary>Inside a ContentControl's template with no content of its own, it shows the control's content.</summary>
        internal void AttachToTemplatedParent()
        {
            var owner = TemplatedParent as ContentControl;
            if (owner != null && !HasLocalValue(ContentProperty)) owner.Presenters.Add(this);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty || e.Property == ContentTemplateProperty) Refresh();
        }

        internal override void OnGoingLive() { OnApplyTemplate(); }

        internal void Refresh()
        {
            var owner = TemplatedParent as ContentControl;
            bool fromOwner = owner != null && owner.Presenters.Contains(this);
            var content = fromOwner ? owner.Content : Content;
            var template = fromOwner ? owner.ContentTemplate ?? ContentTemplate : ContentTemplate;
            if (_child != null) RemoveVisualChild(_child);
            _child = ContentHelper.Build(content, template);
            AddVisualChild(_child);
        }
    }
}
