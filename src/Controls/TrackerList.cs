/*
 * A templated control that shows a tracker feed as a fixed-width header panel above a grouped
 * list. Setting Data or calling UpdateData rebuilds the panel grid, regenerates the row template
 * from the feed's column texts, and merges the row groups into the long-lived _draftRounds
 * collection that the list displays. Data and error changes that arrive before OnApplyTemplate are
 * held, Data in its property and the error in _error, and applied once the template parts are
 * found. Tapping a row opens its link in the in-app browser, and tapping the loading indicator
 * raises RefreshNeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
	public class TrackerList : Control
	{
		/// <summary>
		/// Sizes in layout units: header rows are 32 high, list rows 54, and both the panel and
		/// each list row are 432 wide; MinimumColumnSpace is added to each generated column width.
		/// </summary>
		private const int HeaderHeight = 32;
		private const int RowHeight = 54;
		private const int GridWidth = 432;
		private const int MinimumColumnSpace = 10;

		/// <summary>
		/// Stays the same instance for the control's lifetime so groups and rows can be updated in
		/// place across feeds.
		/// </summary>
		private readonly ObservableCollection<DraftRound> _draftRounds = new ObservableCollection<DraftRound>();

		private const string RootElement = "root";
		private const string LoadingIndicatorElement = "LoadingIndicator";
		private const string ListElement = "list";

		public event EventHandler RefreshNeeded;

		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(TrackerFeed), typeof(TrackerList), new PropertyMetadata(null, OnDataChanged));
		public TrackerFeed Data
		{
			get { return (TrackerFeed)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(TrackerList), new PropertyMetadata(string.Empty, OnErrorMessageChanged));
		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}

		public string Sport { get; set; }

		private string _error;
		private ContentControl root;
		private LongListSelector list;
		private LoadingIndicator loadingIndicator;
		private bool _templateApplied;

		private static readonly Style _normalStyle = (Style)Application.Current.Resources["NORROVIOTextNormalStyle"];
		private static readonly Style _normalBoldStyle = (Style)Application.Current.Resources["NORROVIOTextNormalBoldStyle"];

		public TrackerList()
		{
			DefaultStyleKey = typeof(TrackerList);
		}

		public override void OnApplyTemplate()
		{
			root = GetTemplateChild(RootElement) as ContentControl;
			list = GetTemplateChild(ListElement) as LongListSelector;
			loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
			loadingIndicator.Tap += loadingIndicator_Tap;

			list.ItemsSource = _draftRounds;
			list.SelectionChanged += list_SelectionChanged;

			// Set before the UpdateData call below, since OnDataChanged and SetError check it to
			// decide whether the template parts exist.
			_templateApplied = true;

			if (Data != null)
				UpdateData(Data);

			if (!string.IsNullOrEmpty(_error))
			{
				SetError(_error);
				_error = string.Empty;
			}
		}

		void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (list.SelectedItem != null)
			{
				var cc = (ColumnCollection)list.SelectedItem;
				// Clearing the selection lets the same row be tapped again; a null SelectedItem is
				// ignored by the check above.
				list.SelectedItem = null;
				if (!string.IsNullOrEmpty(cc.Url))
				{
					var wb = new Common.InternalWebBrowserTask();
					wb.URL = new Uri(cc.Url);
					wb.Show();
				}
			}
		}

		void loadingIndicator_Tap(object sender, System.EventArgs e)
		{
			if (RefreshNeeded != null)
				RefreshNeeded(this, EventArgs.Empty);
		}

		private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var list = d as TrackerList;
			// Before the template is applied the new value is only stored; OnApplyTemplate reads
			// Data and applies it then.
			if (list._templateApplied)
				list.UpdateData(e.NewValue as TrackerFeed);
		}

		private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TrackerList).SetError(e.NewValue as string);
		}


		public void UpdateData(TrackerFeed feed)
		{
			// A null feed clears the header and detaches the list source, then shows the spinner.
			// A later non-null feed sets ItemsSource again.
			if (feed == null)
			{
				root.Content = null;
				list.ItemsSource = null;

				loadingIndicator.IsRunning = true;
				return;
			}

			var g = new Grid
			{
				Width = GridWidth
			};

			var rowIndex = 0;
			// Column count is taken from the first header row of the groups; a feed with none
			// gives the panel rows a single column.
			var columnCount = feed.RowGroups.SelectMany(rg => rg.Header.Rows).Select(r => r.Columns.Count).DefaultIfEmpty(1).First();
			// Only panel rows with at least one non-empty column text get a header row; the others
			// add no grid row.
			foreach (TrackerPanelRow row in feed.Panel.Rows)
			{
				if (row.Columns.Any(c => !string.IsNullOrEmpty(c.Text)))
				{
					Brush foregroundBrush = string.IsNullOrEmpty(feed.Panel.Color) ? null : new SolidColorBrush(feed.Panel.Color.HexToColor());
					Brush backgroundBrush = string.IsNullOrEmpty(feed.Panel.BackgroundColor) ? null : new SolidColorBrush(feed.Panel.BackgroundColor.HexToColor());
					AddHeaderRow(g, row.Header, row.LogoUrl, row.Columns, foregroundBrush, backgroundBrush, columnCount, ref rowIndex);
				}
			}

			// The item template is only rebuilt when at least one group has a header row, which is
			// also what CreateItemTemplate needs for its First call.
			if (feed.RowGroups.Any(rg => rg.Header.Rows.Any()))
			{
				list.ItemTemplate = CreateItemTemplate(feed);
			}

			MergeDraftRounds(feed.RowGroups);
			list.ItemsSource = _draftRounds;

			// The panel is swapped in on a later dispatcher pass, and the fade-in and spinner stop
			// wait for the next rendered frame.
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				root.Content = g;

				ApplicationExtensions.InvokeOnCompositionTargetRendering(() =>
				{
					g.FadeIn();

					loadingIndicator.IsRunning = false;
				});
			});
		}

		private void MergeDraftRounds(List<TrackerRowGroup> rowGroups)
		{
			// Same merge as DraftRound.Update, one level up, with groups matched by index.
			// isFirstHeader is only passed on creation, so a reused group 0 keeps its first-header
			// margin.
			for (int i = 0; i < rowGroups.Count; i++)
			{
				if (i > _draftRounds.Count - 1)
				{
					_draftRounds.Add(new DraftRound(rowGroups[i].Header, (i == 0)));
				}
				else
				{
					_draftRounds[i].Update(rowGroups[i].Header);
				}
			}

			while (_draftRounds.Count > rowGroups.Count)
			{
				_draftRounds.RemoveAt(rowGroups.Count);
			}
		}

		private void AddHeaderRow(Grid grid, string headerText, string logo, List<TrackerColumn> columns, Brush foregroundBrush, Brush backgroundBrush, int columnCount, ref int rowIndex)
		{
			// header text
			var headerTextBlock = new TextBlock
			{
				Text = headerText,
				Style = _normalBoldStyle,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0, 0, 6, 4)
			};
			if (foregroundBrush != null)
			{
				headerTextBlock.Foreground = foregroundBrush;
			}
			// The first header row is 32 high; later ones are 62, adding 30 above their content.
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(rowIndex == 0 ? HeaderHeight : HeaderHeight + 30) });
			Grid.SetRow(headerTextBlock, rowIndex);
			Grid.SetColumnSpan(headerTextBlock, columnCount);
			
			// header background
			if (backgroundBrush != null)
			{
				var background = new Rectangle();
				background.Fill = backgroundBrush;
				background.VerticalAlignment = VerticalAlignment.Center;
				// Negative side margins stretch the fill 12 units past each edge of the grid; it
				// is added before the text so it is drawn behind it.
				background.Margin = new Thickness(-12, 0, -12, 0);
				background.Height = HeaderHeight;
				Grid.SetRow(background, rowIndex);
				Grid.SetColumnSpan(background, columnCount);
				grid.Children.Add(background);
			}

			// columns
			if (columns != null)
			{
				var columnsStackPanel = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					HorizontalAlignment = HorizontalAlignment.Right,
					VerticalAlignment = VerticalAlignment.Center
				};

				// MaxWidth needs the header text's measured width, so it is set after rendering:
				// for a header 100 wide it becomes 432 - 106 = 326, the 6 matching the header's
				// right margin.
				ApplicationExtensions.InvokeOnCompositionTargetRendering(() =>
				{
					columnsStackPanel.MaxWidth = GridWidth - (headerTextBlock.ActualWidth + 6);
				});

				foreach (var column in columns.Where(c => !string.IsNullOrEmpty(c.Text)))
				{
					var columnHeaderTextBlock = new TextBlock
					{
						Text = column.Text,
						Style = _normalStyle,
						Margin = new Thickness(6, 0, 6, 4)
					};
					if (!string.IsNullOrEmpty(column.Color))
					{
						columnHeaderTextBlock.Foreground = new SolidColorBrush(column.Color.HexToColor());
					}
					columnsStackPanel.Children.Add(columnHeaderTextBlock);
				}

				if (!string.IsNullOrEmpty(logo))
				{
					// Sports listed in Constants.NCAASports are replaced by Constants.SportNCAA
					// before the sport and logo are formatted into DefaultAssetUri.
					var sport = Constants.NCAASports.Contains(Sport) ? Constants.SportNCAA : Sport;
					var image = new Image
					{
						Height = 32,
						Width = 32
					};
					ImageFade.SetFadeIn(image, true);
					var uri = new Uri(string.Format(ShellViewModel.Instance.DefaultAssetUri, sport, logo));
					ImageCache.SetUriSource(image, uri);

					columnsStackPanel.Children.Add(image);
				}

				Grid.SetRow(columnsStackPanel, rowIndex);
				Grid.SetColumnSpan(columnsStackPanel, columnCount);
				grid.Children.Add(columnsStackPanel);
			}

			grid.Children.Add(headerTextBlock);

			// Advancing the caller's counter through ref makes the next call place its header in
			// the next grid row, with the taller height.
			rowIndex++;
		}

		private DataTemplate CreateItemTemplate(TrackerFeed feed)
		{
			var firstRow = feed.RowGroups.SelectMany(g => g.Header.Rows).First();
			var columnCount = firstRow.Columns.Count;

			// Widest text length in characters per column position, counted across all header rows
			// of all groups; the first row sets how many positions there are.
			var maxWidths = new int[columnCount];
			foreach (var row in feed.RowGroups.SelectMany(g => g.Header.Rows))
			{
				for (var ci = 0; ci < columnCount; ci++)
				{
					if (row.Columns[ci] != null && row.Columns[ci].Text != null && row.Columns[ci].Text.Length > maxWidths[ci])
						maxWidths[ci] = row.Columns[ci].Text.Length;
				}
			}

			// Each column gets a width proportional to its longest text plus MinimumColumnSpace,
			// so the widths add up to GridWidth. Example: lengths 10, 4 and 6 give 402 / 20 = 20.1
			// per character and widths 211, 90.4 and 130.6, totalling 432.
			var componentWidth = GridWidth - (MinimumColumnSpace * maxWidths.Length);
			var gridUnitWidth = componentWidth / (double)maxWidths.Sum();

			var xaml = new StringBuilder();
			xaml.Append("<DataTemplate xmlns=\"http://schemas.microsoft.com/client/2007\">");
			xaml.AppendFormat("<Grid Height=\"{0}\" Margin=\"12, 0, 24, 0\" Width=\"{1}\">", RowHeight, GridWidth);
			xaml.AppendFormat("<Grid.ColumnDefinitions>");
			for (int i = 0; i < maxWidths.Length; i++)
			{
				// The third column takes the remaining star-sized space; the others size to their
				// content.
				if (i == 2)
				{
					xaml.AppendFormat("<ColumnDefinition />");
				}
				else
				{
					xaml.AppendFormat("<ColumnDefinition Width=\"Auto\" />");
				}
			}
			xaml.AppendFormat("</Grid.ColumnDefinitions>");
			for (int i = 0; i < maxWidths.Length; i++)
			{
				// Doubled braces are needed because AppendFormat would otherwise treat the binding
				// braces as format items. Only Column0 to Column6 exist on ColumnCollection, so
				// any index above 6 binds to nothing.
				// The width is written with a '.' decimal point, as XAML reads it in any culture.
				xaml.AppendFormat(CultureInfo.InvariantCulture, "<TextBlock Text=\"{{Binding Column{0}.Text}}\" Style=\"{{StaticResource NORROVIOTextSmallStyle}}\" Width=\"{1}\" Grid.Column=\"{0}\" ",
					i, (maxWidths[i] * gridUnitWidth) + MinimumColumnSpace);
				// Outer columns drop the margin on the grid's edge side; inner ones keep 6 on both
				// sides.
				if (i == 0)
				{
					xaml.Append("Margin=\"0, 12, 6, 12\" ");
				}
				else if (i == (maxWidths.Length - 1))
				{
					xaml.Append("Margin=\"6, 12, 0, 12\" ");
				}
				else
				{
					xaml.Append("Margin=\"6, 12, 6, 12\" ");
				}
				// Colours come from the first header row only: its column colour wins, then the
				// row colour, otherwise the style's foreground applies.
				if (!string.IsNullOrEmpty(firstRow.Columns[i].Color))
				{
					xaml.AppendFormat("Foreground=\"{0}\" ", firstRow.Columns[i].Color);
				}
				else if (!string.IsNullOrEmpty(firstRow.Color))
				{
					xaml.AppendFormat("Foreground=\"{0}\" ", firstRow.Color);
				}
				xaml.Append("/>");
			}
			xaml.Append("</Grid>");
			xaml.Append("</DataTemplate>");

			return (DataTemplate)System.Windows.Markup.XamlReader.Load(xaml.ToString());
		}

		private DataTemplate GetGroupHeaderTemplate()
		{
			var xaml = new StringBuilder();
			xaml.Append("<DataTemplate xmlns=\"http://schemas.microsoft.com/client/2007\">");
			// Binds to DraftRound.Key, the group headline.
			xaml.Append("<TextBlock Text=\"{Binding Key}\" Style=\"{StaticResource NORROVIOTextTitle2Style}\" />");
			xaml.Append("</DataTemplate>");

			return (DataTemplate)System.Windows.Markup.XamlReader.Load(xaml.ToString());
		}

		private void SetError(string error)
		{
			// Before the template exists the message is kept in _error, and OnApplyTemplate shows
			// it and then clears it.
			if (_templateApplied)
			{
				loadingIndicator.ErrorMessage = error;
			}
			else
			{
				_error = error;
			}
		}
	}
}
