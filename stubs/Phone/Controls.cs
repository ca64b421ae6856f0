// Stand-in for Silverlight's controls (System.Windows.Controls, .Primitives, .Shapes, .Documents,
// System.Windows.Input): panels, text, images, buttons, text boxes, items controls, popups.
// They keep their values and raise their events; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum ClickMode { Release, Press, Hover }

    /// <summary>A child list that puts its items into the owner's tree.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); _owner.AddVisualChild(item, index); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); _owner.RemoveVisualChild(item); }
        protected override void SetItem(int index, UIElement item) { _owner.RemoveVisualChild(this[index]); base.SetItem(index, item); _owner.AddVisualChild(item, index); }
        protected override void ClearItems() { var items = this.ToList(); base.ClearItems(); foreach (var i in items) _owner.RemoveVisualChild(i); }
    }

    [Markup.ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
    }

    /// <summary>
    /// Behaves exactly as StackPanel here, and ItemsControl still builds a container for every
    /// item, unlike Silverlight, which creates containers only for items near the visible range.
    /// </summary>
    public class VirtualizingStackPanel : StackPanel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));
        public static double GetLeft(UIElement e) { return (double)e.GetValue(LeftProperty); }
        public static void SetLeft(UIElement e, double v) { e.SetValue(LeftProperty, v); }
        public static double GetTop(UIElement e) { return (double)e.GetValue(TopProperty); }
        public static void SetTop(UIElement e, double v) { e.SetValue(TopProperty, v); }
        public static int GetZIndex(UIElement e) { return (int)e.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement e, int v) { e.SetValue(ZIndexProperty, v); }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinHeight { get; set; }
        /// <summary>
        /// ActualHeight here is the set pixel height, and 0 for Auto or star rows, unlike
        /// Silverlight, where it is the height measured by layout.
        /// </summary>
        public double ActualHeight { get { return Height.GridUnitType == GridUnitType.Pixel ? Height.Value : 0; } }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinWidth { get; set; }
        /// <summary>
        /// As with rows, ActualWidth is the set pixel width or 0, not the width found by layout as
        /// in Silverlight.
        /// </summary>
        public double ActualWidth { get { return Width.GridUnitType == GridUnitType.Pixel ? Width.Value : 0; } }
    }

    public class RowDefinitionCollection : Collection<RowDefinition> { }
    public class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public bool ShowGridLines { get; set; }
        public static int GetRow(FrameworkElement e) { return (int)e.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement e, int v) { e.SetValue(RowProperty, v); }
        public static int GetColumn(FrameworkElement e) { return (int)e.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement e, int v) { e.SetValue(ColumnProperty, v); }
        public static int GetRowSpan(FrameworkElement e) { return (int)e.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement e, int v) { e.SetValue(RowSpanProperty, v); }
        public static int GetColumnSpan(FrameworkElement e) { return (int)e.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement e, int v) { e.SetValue(ColumnSpanProperty, v); }
    }

    [Markup.ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), new PropertyMetadata(new CornerRadius()));
        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ChildProperty) { RemoveVisualChild(e.OldValue as UIElement); AddVisualChild(e.NewValue as UIElement); }
        }
    }

    [Markup.ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(null));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), new PropertyMetadata(TextTrimming.None));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), new PropertyMetadata(0.0));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), new PropertyMetadata(new Thickness()));

        public TextBlock() { Inlines = new InlineCollection(); }
        public string Text
        {
            get { var t = (string)GetValue(TextProperty); return string.IsNullOrEmpty(t) && Inlines.Count > 0 ? string.Concat(Inlines.Select(i => i is LineBreak ? "\n" : (i as Run)?.Text)) : t; }
            set { SetValue(TextProperty, value); }
        }
        public InlineCollection Inlines { get; private set; }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextTrimming TextTrimming { get { return (TextTrimming)GetValue(TextTrimmingProperty); } set { SetValue(TextTrimmingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public LineStackingStrategy LineStackingStrategy { get; set; }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != SourceProperty) return;
            var bmp = e.NewValue as System.Windows.Media.Imaging.BitmapSource;
            if (bmp != null) bmp.WhenReady(ok => { if (Source == bmp) { if (ok) ImageOpened?.Invoke(this, new RoutedEventArgs()); else ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs()); } });
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public InputScope InputScope { get; set; }
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// Does nothing here, unlike Silverlight, which selects all of the box's text.
        /// </summary>
        public void SelectAll() { }
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty) TextChanged?.Invoke(this, new TextChangedEventArgs());
        }
    }

    public class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(""));
        public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value); } }
        public int MaxLength { get; set; }
        public event RoutedEventHandler PasswordChanged;
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PasswordProperty) PasswordChanged?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        /// <summary>
        /// A click does not navigate to NavigateUri here, unlike Silverlight's HyperlinkButton,
        /// which opens it.
        /// </summary>
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton { }
    /// <summary>
    /// GroupName is not acted on here. Checking one RadioButton leaves the others checked, and
    /// clicking a checked one unchecks it through ToggleButton.OnClick. Silverlight instead keeps
    /// it checked and unchecks the rest of its group.
    /// </summary>
    public class RadioButton : ToggleButton { public string GroupName { get; set; } }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public double VerticalOffset { get; private set; }
        public double HorizontalOffset { get; private set; }
        /// <summary>
        /// Extent and scrollable heights are always 0 and the viewport always 800 here, unlike
        /// Silverlight, which reports sizes measured by layout.
        /// </summary>
        public double ExtentHeight { get { return 0; } }
        public double ViewportHeight { get { return 800; } }
        public double ScrollableHeight { get { return 0; } }
        /// <summary>
        /// The offset is stored as given, with no limit to the scrollable range, unlike
        /// Silverlight, which keeps it between 0 and the scrollable size.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = offset; }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
    }

    [Markup.ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null));
        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty) { RemoveVisualChild(e.OldValue as UIElement); AddVisualChild(e.NewValue as UIElement); }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ItemCollection : ObservableCollection<object> { }

    public class ItemsPanelTemplate : FrameworkTemplate { }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl _owner;
        internal ItemContainerGenerator(ItemsControl owner) { _owner = owner; }
        public DependencyObject ContainerFromIndex(int index) { return index >= 0 && index < _owner.Containers.Count ? _owner.Containers[index] : null; }
        public DependencyObject ContainerFromItem(object item) { return ContainerFromIndex(_owner.ItemList.IndexOf(item)); }
        public int IndexFromContainer(DependencyObject container) { return _owner.Containers.IndexOf(container as FrameworkElement); }
        public object ItemFromContainer(DependencyObject container) { var i = IndexFromContainer(container); return i >= 0 ? _owner.ItemList[i] : null; }
    }

    /// <summary>Builds a container per item (from ItemsSource or Items) into its panel.</summary>
    [Markup.ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private Panel _host;
        private Panel _pendingHost;
        private bool _direct;
        private INotifyCollectionChanged _observed;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();
        internal List<object> ItemList = new List<object>();

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), new PropertyMetadata(null));
        /// <summary>
        /// DisplayMemberPath is stored but never read when containers are built here, unlike
        /// Silverlight, which shows that member of each item.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), new PropertyMetadata(null));

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) Regenerate(); };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; private set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                if (_observed != null) _observed.CollectionChanged -= OnSourceChanged;
                _observed = e.NewValue as INotifyCollectionChanged;
                if (_observed != null) _observed.CollectionChanged += OnSourceChanged;
                Regenerate();
            }
            else if (e.Property == ItemTemplateProperty) Regenerate();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) { Regenerate(); }

        internal override void OnTemplateRootChanged()
        {
            if (_direct && _host != null) RemoveVisualChild(_host);
            _direct = false;
            _host = _pendingHost;
            _pendingHost = null;
            Regenerate();
        }

        internal void AttachPresenter(ItemsPresenter presenter)
        {
            _pendingHost = ItemsPanel != null ? ItemsPanel.Instantiate(null, out _) as Panel ?? new StackPanel() : new StackPanel();
            presenter.SetHost(_pendingHost);
        }

        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }
        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var cc = element as ContentControl;
            if (cc != null) { cc.ContentTemplate = ItemTemplate; cc.Content = item; return; }
            var cp = element as ContentPresenter;
            if (cp != null) { cp.ContentTemplate = ItemTemplate; cp.Content = item; }
        }
        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }
        internal virtual void OnItemsRegenerated() { }

        internal void Regenerate()
        {
            ItemList = (ItemsSource ?? Items).Cast<object>().ToList();
            if (_host == null)
            {
                if (TemplateRoot != null) { Containers.Clear(); return; }
                _host = new StackPanel();
                _direct = true;
                AddVisualChild(_host);
            }
            _host.Children.Clear();
            Containers.Clear();
            foreach (var item in ItemList)
            {
                FrameworkElement container;
                if (IsItemItsOwnContainerOverride(item)) container = (FrameworkElement)item;
                else
                {
                    container = (FrameworkElement)GetContainerForItemOverride();
                    PrepareContainerForItemOverride(container, item);
                }
                Containers.Add(container);
                _host.Children.Add(container);
            }
            OnItemsRegenerated();
        }
    }

    public class ItemsPresenter : FrameworkElement
    {
        private Panel _host;
        internal void SetHost(Panel host) { if (_host != null) RemoveVisualChild(_host); _host = host; AddVisualChild(host); }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(false));
        /// <summary>
        /// Setting IsSelected on a container does not change the ListBox's selection here, unlike
        /// Silverlight, where it selects or deselects that item.
        /// </summary>
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ListBox), new PropertyMetadata(null));
        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetValue(ItemContainerStyleProperty, value); } }
        /// <summary>
        /// SelectionMode is stored but Selector keeps a single selection whatever its value, unlike
        /// Silverlight, whose Multiple and Extended modes allow several selected items.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Does nothing here, unlike Silverlight, which scrolls the list to bring the item into
        /// view.
        /// </summary>
        public void ScrollIntoView(object item) { }
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem { Style = ItemContainerStyle }; }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public enum PlacementMode { Bottom, Right, Mouse, Left, Top }

    public class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), new PropertyMetadata(null));
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public ClickMode ClickMode { get; set; }
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }

        /// <summary>What a finger tap gives a button.</summary>
        internal void PerformClick() { if (IsEnabled) OnClick(); }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        protected override void OnClick() { IsChecked = IsChecked != true; base.OnClick(); }
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A null IsChecked raises Unchecked here, unlike Silverlight, which raises
            // Indeterminate for null.
            if (e.Property == IsCheckedProperty) { if (IsChecked == true) Checked?.Invoke(this, new RoutedEventArgs()); else Unchecked?.Invoke(this, new RoutedEventArgs()); }
        }
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Minimum { get; set; }
        /// <summary>
        /// Value is not held between Minimum and Maximum here, unlike Silverlight, which coerces it
        /// into that range.
        /// </summary>
        public double Maximum { get; set; } = 100;
    }

    public class Selector : ItemsControl
    {
        private bool _selecting;
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null));
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_selecting) return;
            if (e.Property == SelectedIndexProperty) Select((int)e.NewValue, e);
            else if (e.Property == SelectedItemProperty) Select(ItemList.IndexOf(e.NewValue), e);
        }

        private void Select(int index, DependencyPropertyChangedEventArgs e)
        {
            var oldItem = e.Property == SelectedItemProperty ? e.OldValue : ((int)e.OldValue >= 0 && (int)e.OldValue < ItemList.Count ? ItemList[(int)e.OldValue] : null);
            _selecting = true;
            SelectedIndex = index;
            SelectedItem = index >= 0 && index < ItemList.Count ? ItemList[index] : null;
            _selecting = false;
            for (int i = 0; i < Containers.Count; i++) (Containers[i] as ListBoxItem)?.SetValue(ListBoxItem.IsSelectedProperty, i == index);
            OnSelectionChanged(new SelectionChangedEventArgs(oldItem != null ? new[] { oldItem } : new object[0], SelectedItem != null ? new[] { SelectedItem } : new object[0]));
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { SelectionChanged?.Invoke(this, e); }

        internal override void OnItemsRegenerated()
        {
            if (SelectedIndex >= ItemList.Count) { _selecting = true; SelectedIndex = -1; SelectedItem = null; _selecting = false; }
        }
    }

    public class Thumb : Control { }

    [Markup.ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        /// <summary>Open popups, shown above the page in order.</summary>
        public static readonly List<Popup> Open = new List<Popup>();
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false));
        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public event EventHandler Opened;
        public event EventHandler Closed;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ChildProperty) { RemoveVisualChild(e.OldValue as UIElement); AddVisualChild(e.NewValue as UIElement); }
            else if (e.Property == IsOpenProperty)
            {
                if (IsOpen)
                {
                    Open.Add(this);
                    if (!IsLive) SetLive(true);
                    Opened?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Open.Remove(this);
                    if (IsLive && VisualParent == null) SetLive(false);
                    Closed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), new PropertyMetadata(null));
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get; set; }
        public Stretch Stretch { get; set; }
    }
    public class Rectangle : Shape { public double RadiusX { get; set; } public double RadiusY { get; set; } }
    public class Ellipse : Shape { }
    public class Line : Shape { public double X1 { get; set; } public double X2 { get; set; } public double Y1 { get; set; } public double Y2 { get; set; } }
    public class Path : Shape { public Geometry Data { get; set; } }
}

namespace System.Windows.Documents
{
    public class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontFamily FontFamily { get; set; }
    }
    public class Inline : TextElement { }
    [Markup.ContentProperty("Text")]
    public class Run : Inline { public string Text { get; set; } }
    public class LineBreak : Inline { }
    public class InlineCollection : Collection<Inline> { }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        /// <summary>
        /// Always returns the origin here, unlike Silverlight, which gives the touch point relative
        /// to the element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Likewise the origin, not the pointer position that Silverlight reports.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }

    public class MouseButtonEventArgs : MouseEventArgs { public bool Handled { get; set; } }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    /// <summary>
    /// Complete does nothing here, unlike Silverlight, which ends the running manipulation.
    /// </summary>
    public class ManipulationStartedEventArgs : RoutedEventArgs { public bool Handled { get; set; } public void Complete() { } }
    public class ManipulationDelta { public Point Translation { get; set; } public Point Scale { get; set; } }
    public class ManipulationDeltaEventArgs : RoutedEventArgs { public bool Handled { get; set; } public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta(); public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta(); public void Complete() { } }
    public class ManipulationCompletedEventArgs : RoutedEventArgs { public bool Handled { get; set; } public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta(); }

    public enum Key { None, Enter, Back, Unknown }
    public class KeyEventArgs : RoutedEventArgs { public Key Key { get; set; } public bool Handled { get; set; } }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum InputScopeNameValue { Default, Url, EmailSmtpAddress, Number, Text, Search, TelephoneNumber }
    public class InputScopeName { public InputScopeNameValue NameValue { get; set; } }
    public class InputScope { public IList Names { get; } = new List<InputScopeName>(); }
}
