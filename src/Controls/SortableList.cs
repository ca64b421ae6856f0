/*
 * A Windows Phone control that shows a list of ContentsItem values as grid rows, each with a
 * long-press delete menu and a grip that drags the row to a new position. UpdateData rebuilds
 * every row and the _rowTracker map from logical row index to row element. The grip's gesture
 * handlers move the dragged row with the finger, swap it with a neighbour each time the drag
 * passes 1.1 row heights, and slide the displaced rows across. When the drag ends, the row snaps
 * into its slot and gestures pause until that finishes; then the new order goes out through
 * ListReordered and the settings view model. LayoutRoot comes from the template, so rows are only
 * built once OnApplyTemplate has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    public class SortableList : Control
    {
        private const string RootElement = "LayoutRoot";
        /// <summary>
        /// Height of the rectangle and grip, and the distance each swap moves a row; the swap
        /// threshold is 72 * 1.1 = 79.2 px of drag.
        /// </summary>
        private const double RowHeight = 72;
        private const double GripWidth = 86;
        private const double TextWidth = 382;

        #region Visual Parts

        private Grid LayoutRoot;

        #endregion

        private Brush _transparentBrush;
        private Brush _foregroundBrush;
        private Brush _backgroundBrush;
        private Style _textStyle;

        private bool _templateApplied;

        private List<FrameworkElement> _nonDraggedElements;
        /// <summary>
        /// Logical order of rows, keyed by row index; a swap updates it at once, while Grid.Row
        /// catches up only when the move animation ends.
        /// </summary>
        private Dictionary<int, FrameworkElement> _rowTracker;
        private FrameworkElement _draggedElement;
        /// <summary>
        /// _dragIndex follows the dragged row's current logical index; _initialDragIndex keeps the
        /// index where the drag began, used for the snap distance.
        /// </summary>
        private int _dragIndex;
        private int _initialDragIndex;
        /// <summary>
        /// Drag since the last swap or threshold check; set back to 0 each time the threshold is
        /// crossed.
        /// </summary>
        private double _verticalDrag;
        private double _totalVerticalDrag;
        /// <summary>
        /// Row indexes whose Grid.Row must be set once a neighbour's move animation completes; one
        /// is dequeued per completed move, in the order they were added.
        /// </summary>
        private Queue<int> _pendingMoves;
        /// <summary>
        /// True from the end of a drag until the snap animation completes, so new gestures cannot
        /// change _draggedElement or _dragIndex in between.
        /// </summary>
        private bool _pauseGestures;

        public event EventHandler<ItemDeletedEventArgs> ItemDeleted;
        public event EventHandler<ListReorderedEventArgs> ListReordered;
        public event EventHandler MenuOpened;
        public event EventHandler MenuClosed;
        public event EventHandler GestureStarted;
        public event EventHandler GestureCompleted;

        #region Dependency Properties

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(List<ContentsItem>), typeof(SortableList),
                                        new PropertyMetadata(null, OnDataChanged));

        public List<ContentsItem> Data
        {
            get { return (List<ContentsItem>)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        #endregion

        #region Constructor

        public SortableList()
        {
            // Get the control style from the control theme
            DefaultStyleKey = typeof(SortableList);
        }

        #endregion

        #region Template Instantiation

        /// <summary>
        /// Resolves LayoutRoot and caches the brushes and text style that CreateRowItem reads; Data
        /// set before the template existed is built here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Get the root element
            LayoutRoot = GetTemplateChild(RootElement) as Grid;

            _transparentBrush = new SolidColorBrush(Colors.Transparent);
            _foregroundBrush = Application.Current.Resources[Constants.ForegroundBrush] as Brush;
            _backgroundBrush = Application.Current.Resources[Constants.BackgroundBrush] as Brush;
            _textStyle = Application.Current.Resources["NORROVIOTextTitle2Style"] as Style;

            // Set before UpdateData so that later Data changes rebuild the rows straight from
            // OnDataChanged.
            _templateApplied = true;

            if (Data != null)
            {
                UpdateData(Data);
            }
        }

        #endregion

        #region INSTANCE METHODS

        /// <summary>
        /// A null value is ignored and the current rows stay; before the template is applied, the
        /// build waits for OnApplyTemplate.
        /// </summary>
        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SortableList;
            if (e.NewValue == null)
            {
                return;
            }

            if (control._templateApplied)
            {
                control.UpdateData(e.NewValue as List<ContentsItem>);
            }
        }

        /// <summary>
        /// Discards the old tracker, pending moves and rows, then adds one Auto-height row per
        /// item, so row index equals list position; an empty list leaves no rows.
        /// </summary>
        public void UpdateData(List<ContentsItem> items)
        {
            var index = 0;
            _rowTracker = new Dictionary<int, FrameworkElement>();
            _pendingMoves = new Queue<int>();

            // Clear the existing data
            LayoutRoot.Children.Clear();
            LayoutRoot.RowDefinitions.Clear();

            // Add controls, one row at a time
            foreach (var item in items)
            {
                var element = CreateRowItem(item);

                LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(element, index);
                _rowTracker[index] = element;
                LayoutRoot.Children.Add(element);

                index++;
            }
        }

        /// <summary>
        /// Builds a two-column row: column 0 holds the menu rectangle and the text, column 1 the
        /// grip. Tag holds the item so GetOrderedList can recover it.
        /// </summary>
        private FrameworkElement CreateRowItem(ContentsItem item)
        {
            // create row item grid
            var contents = new Grid();
            contents.Tag = item;
            contents.Margin = new Thickness(0, 0, 0, 0);
            contents.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(TextWidth) });
            contents.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GripWidth) });
            // The TranslateTransform carries drag and snap offsets; the PlaneProjection carries
            // the depth effect on rows that are not dragged.
            contents.RenderTransform = new TranslateTransform();
            contents.Projection = new PlaneProjection { CenterOfRotationX = 0 };

            // Transparent rectangle for long-press context menu
            var rowRect = new Rectangle();
            // A transparent brush rather than no fill keeps the rectangle hit-testable, so a long
            // press on it opens the menu.
            rowRect.Fill = _transparentBrush;
            rowRect.Width = TextWidth;
            rowRect.Height = RowHeight;

            var contextMenu = new ContextMenu { Background = _foregroundBrush, IsZoomEnabled = false };
            // The menu item's Tag names the item that OnDeleteClick removes.
            var deleteMenuItem = new MenuItem { Tag = item, Foreground = _backgroundBrush, Header = StringLibrary.ButtonDelete };
            deleteMenuItem.Click += OnDeleteClick;
            contextMenu.Items.Add(deleteMenuItem);
            contextMenu.Opened += contextMenu_Opened;
            contextMenu.Closed += contextMenu_Closed;
            ContextMenuService.SetContextMenu(rowRect, contextMenu);

            contents.Children.Add(rowRect);

            // Item Text
            var itemText = new TextBlock
                {
                    Style = _textStyle,
                    Margin =  new Thickness(12),
                    Text = item.TitleLine1,
                    TextWrapping = TextWrapping.Wrap,
                };
            contents.Children.Add(itemText);

            var gripBorder = new Border
            {
                Height = RowHeight,
                Width = GripWidth,
                Background = _transparentBrush,
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Draws the grip above the row's other children.
            Canvas.SetZIndex(gripBorder, 99);
            Grid.SetColumn(gripBorder, 1);
            gripBorder.Child = new Image {
                Width = 24,
                Height = 14,
                Source = new BitmapImage(new Uri("/Images/Grip.png", UriKind.Relative))
            };

            // Gestures are listened for only on the grip, so a drag can only begin there.
            var gestureListener = GestureService.GetGestureListener(gripBorder);
            gestureListener.GestureBegin += gestureListener_GestureBegin;
            gestureListener.GestureCompleted += gestureListener_GestureCompleted;
            gestureListener.DragStarted += gestureListener_DragStarted;
            gestureListener.DragDelta += gestureListener_DragDelta;
            gestureListener.DragCompleted += gestureListener_DragCompleted;
            gestureListener.Flick += gestureListener_Flick;

            contents.Children.Add(gripBorder);

            return contents;
        }

        /// <summary>
        /// Dispatches an animation that brings each other row back from depth -100 and its current
        /// Y offset to 0 at full opacity, after a 100 ms delay. It relies on _nonDraggedElements
        /// having been set by GestureBegin.
        /// </summary>
        private void gestureListener_GestureCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                foreach (var element in _nonDraggedElements)
                {
                    var yTransform = (element.RenderTransform as TranslateTransform).Y;
                    AnimateProjection(element, -100, 0, yTransform, 0, EasingMode.EaseIn, 1, true);
                }
            });

            if (GestureCompleted != null)
            {
                GestureCompleted.Invoke(this, EventArgs.Empty);
            }
        }

        private void gestureListener_GestureBegin(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // While the last drag snaps into place, the row it moves must stay the dragged one.
            if (_pauseGestures)
            {
                return;
            }

            // The grip's visual parent is the row grid built by CreateRowItem.
            _draggedElement = TreeHelpers.GetVisualParent(sender as FrameworkElement);
            _nonDraggedElements = _rowTracker.Values.Where(v => v != _draggedElement).ToList();
            foreach (var element in _nonDraggedElements)
            {
                var elementTransform = element.TransformToVisual(LayoutRoot);
                var topLeft = elementTransform.Transform(new Point(0, 0));
                var bottom = element.ActualHeight + topLeft.Y;
                // Moves each row a tenth of the way toward the middle of the list, e.g. height 720
                // and a row bottom at 144 gives (360 - 144) / 10 = 21.6; rows below the middle get
                // negative offsets.
                var yOffset = (LayoutRoot.ActualHeight / 2 - bottom) / 10;

                (element.Projection as PlaneProjection).GlobalOffsetZ = -100;
                (element.RenderTransform as TranslateTransform).Y = yOffset;
                // Pushes the row back to depth -100 while it fades to 0.6 opacity.
                AnimateProjection(element, 0, -100, 0, yOffset, EasingMode.EaseOut, .6);
            }

            if (GestureStarted != null)
            {
                GestureStarted.Invoke(this, EventArgs.Empty);
            }
        }

        private void contextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (MenuClosed != null)
            {
                MenuClosed(this, new EventArgs());
            }
        }

        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (MenuOpened != null)
            {
                MenuOpened(this, new EventArgs());
            }
        }

        /// <summary>
        /// Removes the item from the Data list in place, which does not change the property, so the
        /// rows are rebuilt by calling UpdateData directly before the event is raised and the
        /// settings are updated.
        /// </summary>
        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var ci = menuItem.Tag as ContentsItem;

            Data.Remove(ci);
            UpdateData(Data);

            // Send Data To Mobile Settings
            SafeRaise.Raise(ItemDeleted, this, () => new ItemDeletedEventArgs(ci));
            
            ShellViewModel.Instance.Settings.ExecuteOnSelected(ci);
        }

        private void gestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            // Marking flicks handled keeps enclosing controls from acting on a flick that starts
            // on the grip.
            e.Handled = true;
        }

        private void gestureListener_DragStarted(object sender, DragStartedGestureEventArgs e)
        {
            e.Handled = true;
            if (_pauseGestures)
            {
                return;
            }

            _draggedElement = TreeHelpers.GetVisualParent(sender as FrameworkElement);
            _verticalDrag = 0;
            _totalVerticalDrag = 0;
            // The grid row is the starting index; it matches the logical index because the last
            // drag's snap set Grid.Row before gestures resumed.
            _initialDragIndex = Grid.GetRow(_draggedElement);
            _dragIndex = _initialDragIndex;
        }

        private void gestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            e.Handled = true;
            if (_pauseGestures)
            {
                return;
            }

            _verticalDrag += e.VerticalChange;
            _totalVerticalDrag += e.VerticalChange;

            // E.g. 80 px downward gives |80| > 79.2 and direction 1, a swap with the row below. In
            // this branch the event's change is not added to the row's offset.
            if (Math.Abs(_verticalDrag) > RowHeight * 1.1)
            {
                var direction = 1;
                if (_verticalDrag < 0)
                {
                    direction = -1;
                }

                // At the first or last row no swap happens, but _verticalDrag is still reset, so
                // the check repeats for each further 79.2 px.
                if (_dragIndex + direction >= 0 && _dragIndex + direction < _rowTracker.Keys.Count)
                {
                    SwapIndex(_dragIndex, direction);
                    // After SwapIndex, _rowTracker[_dragIndex] is the neighbour, which slides one
                    // row opposite to the drag, into the dragged row's old slot.
                    AnimateMove(_rowTracker[_dragIndex], -direction);
                    _dragIndex += direction;
                }

                _verticalDrag = 0;
            }
            else
            {
                (_draggedElement.RenderTransform as TranslateTransform).Y += e.VerticalChange;
            }
        }

        private void gestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            e.Handled = true;
            if (_pauseGestures)
            {
                return;
            }

            _pauseGestures = true;

            // E.g. a drag from row 1 to row 3 gives (3 - 1) * 72 = 144 px, the snap target
            // relative to the row's original grid row.
            var verticalMove = (_dragIndex - _initialDragIndex) * RowHeight;
            AnimateSnapTo(verticalMove);
        }

        /// <summary>
        /// Precondition: the dragged element sits at index and index + direction is in range, which
        /// DragDelta checks. The index is queued so that the neighbour's Grid.Row is set when its
        /// move animation ends.
        /// </summary>
        private void SwapIndex(int index, int direction)
        {
            var neighbor = _rowTracker[index + direction];
            _rowTracker[index + direction] = _draggedElement;
            _rowTracker[index] = neighbor;
            _pendingMoves.Enqueue(index);
        }

        private void AnimateMove(FrameworkElement target, int direction)
        {
            var storyboard = GetSnapStoryboard(target, direction * RowHeight);
            storyboard.Completed += AnimateMoveCompleted;
            storyboard.Begin();
        }

        /// <summary>
        /// Stopping the storyboard drops the animated offset while Grid.Row moves the element a
        /// full row, so it stays where the animation left it.
        /// </summary>
        private void AnimateMoveCompleted(object sender, EventArgs e)
        {
            var index = _pendingMoves.Dequeue();

            var storyboard = sender as Storyboard;
            storyboard.Completed -= AnimateMoveCompleted;
            storyboard.Stop();

            // Update the placement row
            Grid.SetRow(_rowTracker[index], index);
        }

        private void AnimateSnapTo(double to)
        {
            var storyboard = GetSnapStoryboard(_draggedElement, to);
            storyboard.Completed += AnimateSnapToCompleted;
            storyboard.Begin();
        }

        /// <summary>
        /// Stop returns Y to its local value, which still holds the drag deltas, so Y is set to 0
        /// once Grid.Row holds the final position.
        /// </summary>
        private void AnimateSnapToCompleted(object sender, EventArgs e)
        {
            var storyboard = sender as Storyboard;
            storyboard.Completed -= AnimateSnapToCompleted;
            storyboard.Stop();

            // Update the placement row
            Grid.SetRow(_draggedElement, _dragIndex);
            (_draggedElement.RenderTransform as TranslateTransform).Y = 0;
            // Gestures resume here, before the new order is raised and sent to the settings view
            // model.
            _pauseGestures = false;

            var newOrder = GetOrderedList();
            SafeRaise.Raise(ListReordered, this, () => new ListReorderedEventArgs(newOrder));

            ShellViewModel.Instance.Settings.Reorder(newOrder);
        }

        /// <summary>
        /// A 150 ms animation of the target's TranslateTransform.Y to the given value, from
        /// wherever it is now; BackEase with amplitude 0.3 overshoots slightly and settles.
        /// </summary>
        private Storyboard GetSnapStoryboard(FrameworkElement target, double to)
        {
            var storyboard = new Storyboard();
            Storyboard.SetTarget(storyboard, target.RenderTransform);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(TranslateTransform.YProperty));

            storyboard.Children.Add(new DoubleAnimation
                {
                    To = to,
                    Duration = TimeSpan.FromMilliseconds(150),
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = .3 },
                });
            return storyboard;
        }

        /// <summary>
        /// Reads items in ascending key order, since the dictionary's own enumeration order is not
        /// relied on; the keys are 0 to n - 1.
        /// </summary>
        private List<ContentsItem> GetOrderedList()
        {
            var list = new List<ContentsItem>();

            var keys = _rowTracker.Keys.ToList();
            keys.Sort();
            foreach (var key in keys)
            {
                var item = _rowTracker[key].Tag as ContentsItem;
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Runs three 150 ms animations in parallel, depth from → to, Y offset yOffsetFrom →
        /// yOffsetTo, and opacity to the given value, all with an exponential ease of exponent 6;
        /// delay starts them 100 ms later.
        /// </summary>
        private void AnimateProjection(FrameworkElement target, int from, int to, double yOffsetFrom, double yOffsetTo, EasingMode mode, double opacity, bool delay = false)
        {
            var storyboard = new Storyboard();

            if (delay)
            {
                storyboard.BeginTime = TimeSpan.FromMilliseconds(100);
            }

            storyboard.Children.Add(new DoubleAnimation
                {
                    From = from,
                    To = to,
                    Duration = TimeSpan.FromMilliseconds(150),
                    EasingFunction = new ExponentialEase { EasingMode = mode, Exponent = 6 }
                });
            Storyboard.SetTarget(storyboard.Children[0], target.Projection);
            Storyboard.SetTargetProperty(storyboard.Children[0], new PropertyPath(PlaneProjection.GlobalOffsetZProperty));

            storyboard.Children.Add(new DoubleAnimation
            {
                From = yOffsetFrom,
                To = yOffsetTo,
                Duration = TimeSpan.FromMilliseconds(150),
                EasingFunction = new ExponentialEase { EasingMode = mode, Exponent = 6 }
            });
            Storyboard.SetTarget(storyboard.Children[1], target.RenderTransform);
            Storyboard.SetTargetProperty(storyboard.Children[1], new PropertyPath(TranslateTransform.YProperty));

            storyboard.Children.Add(new DoubleAnimation
                {
                    To = opacity,
                    Duration = TimeSpan.FromMilliseconds(150),
                    EasingFunction = new ExponentialEase { EasingMode = mode, Exponent = 6 }
                });
            Storyboard.SetTarget(storyboard.Children[2], target);
            Storyboard.SetTargetProperty(storyboard.Children[2], new PropertyPath(UIElement.OpacityProperty));

            storyboard.Begin();
        }

        #endregion
    }
}
