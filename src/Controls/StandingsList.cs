/*
 * Templated control that renders a StandingsFeed as a table inside the template's ScrollViewer,
 * with a LoadingIndicator that spins while Data is null and also displays errors. The Data and
 * ErrorMessage dependency properties feed UpdateData and SetError. Both wait for OnApplyTemplate
 * to set _templateApplied, which then replays the current Data and any buffered error. UpdateData
 * takes its columns from the first row and adds one grid row per feed row, styling rows that have
 * a BackgroundColor as headers. It hands the grid to the ScrollViewer on a later dispatcher pass,
 * then fades it in and stops the spinner on the next rendered frame. Tapping the indicator raises
 * RefreshNeeded, and linked cells open their URL in an InternalWebBrowserTask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Services;

namespace NORROVIO.ScoreCenter.Controls
{
	public class StandingsList : Control
	{
		/// <summary>
		/// Changes before the template is applied are ignored here, because OnApplyTemplate reads
		/// Data itself.
		/// </summary>
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(StandingsFeed), typeof(StandingsList), new PropertyMetadata(null, OnDataChanged));
		/// <summary>
		/// Every change goes through SetError, which buffers the text in _error until the indicator
		/// exists.
		/// </summary>
		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(StandingsList), new PropertyMetadata(string.Empty, OnErrorMessageChanged));

		/// <summary>
		/// A header row followed by another header row gets SuperHeaderHeight, the last header row
		/// in a run gets HeaderHeight, and a plain row gets RowHeight.
		/// </summary>
		private const int SuperHeaderHeight = 40;
		private const int HeaderHeight = 32;
		private const int RowHeight = 54;
		private const int SmallPadding = 6;
		private const int DefaultPadding = 12;
		private const double SuperHeaderFontSize = 25.333;
		private const string RootElement = "root";
		private const string LoadingIndicatorElement = "LoadingIndicator";

		public event EventHandler RefreshNeeded;

		public StandingsFeed Data
		{
			get { return (StandingsFeed)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}

		public StandingsList()
		{
			// The default style must provide a template with a ScrollViewer named "root" and a
			// LoadingIndicator named "LoadingIndicator".
			this.DefaultStyleKey = typeof(StandingsList);
		}

		private ScrollViewer root;
		private Grid grid;
		private LoadingIndicator loadingIndicator;

		public override void OnApplyTemplate()
		{
			this.root = GetTemplateChild(RootElement) as ScrollViewer;
			this.loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
			// If the template lacks a LoadingIndicator part, the cast yields null and subscribing
			// throws.
			this.loadingIndicator.Tap += new EventHandler(loadingIndicator_Tap);

			// Set before the replay below, so SetError writes straight to the indicator.
			_templateApplied = true;

			if (this.Data != null)
			{
				this.UpdateData(this.Data);
			}

			if (!string.IsNullOrEmpty(_error))
			{
				this.SetError(_error);
				_error = string.Empty;
			}
		}

		void loadingIndicator_Tap(object sender, EventArgs e)
		{
			if (RefreshNeeded != null)
				RefreshNeeded(this, EventArgs.Empty);
		}

		private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as StandingsList;

			if (control._templateApplied)
			{
				// A null new value restarts the spinner and clears the table.
				control.UpdateData(e.NewValue as StandingsFeed);
			}
		}

		private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as StandingsList;
			// Runs even before the template is applied, because SetError decides whether to buffer
			// the text.
			control.SetError(e.NewValue as string);
		}

		public void UpdateData(StandingsFeed feed)
		{
			// The spinner keeps running until a non-null feed reaches the rendering callback.
			if (feed == null)
			{
				this.root.Content = null;
				//show a loading spinner
				this.loadingIndicator.IsRunning = true;
				return; //nothing else to do
			}

			// With zero rows no grid is built, and the dispatched step below shows none.
			this.grid = null;
			if (feed.Rows.Count > 0)
			{
				//this is the container of our table
				this.grid = new Grid();
				// The table has a fixed width of 432, and star-sized link columns take whatever
				// width the Auto columns leave.
				this.grid.Width = 432;

				Style tbNormalBoldStyle = Application.Current.Resources["NORROVIOTextNormalBoldStyle"] as Style;
				Style tbNormalStyle = Application.Current.Resources["NORROVIOTextNormalStyle"] as Style;
				Style transparentHlbStyle = Application.Current.Resources["HyperlinkButtonBase"] as Style;
				Brush transparentBrush = new SolidColorBrush(Colors.Transparent);
				TextBlock textBlock;
				HyperlinkButton hlb = new HyperlinkButton();
				Rectangle superHeaderRect;
				bool isHeader;
				bool isSuperHeader;

				Thickness leftMargin = new Thickness(SmallPadding, DefaultPadding, SmallPadding, DefaultPadding);
				Thickness firstColumnMargin = new Thickness(0, DefaultPadding, SmallPadding, DefaultPadding);
				Thickness lastColumnMargin = new Thickness(SmallPadding, DefaultPadding, 0, DefaultPadding);
				Thickness leftHeaderMargin = new Thickness(SmallPadding, 0, SmallPadding, 4);
				Thickness firstColumnHeaderMargin = new Thickness(0, 0, SmallPadding, 4);
				Thickness lastColumnHeaderMargin = new Thickness(SmallPadding, 0, 0, 4);
				Thickness negativeMargin = new Thickness(-12, 0, -12, 0);

				//create the columns		
				CreateColumns(feed.Rows[0]);

				int currentRow = 0;
				int currentColumn = 0;
				int columnCount;

				// A feed of one row with one cell is shown as a single title-styled text, with no
				// row or column layout.
				if (feed.Rows.Count == 1 && feed.Rows[0].Columns.Count == 1)
				{
					textBlock = new TextBlock();
					textBlock.Style = (Style)Application.Current.Resources["NORROVIOTextTitle2Style"];
					textBlock.Margin = new Thickness(0);
					textBlock.Text = feed.Rows[0].Columns[0].Text;
					this.grid.Children.Add(textBlock);
				}
				else
				{
					foreach (StandingsRow row in feed.Rows)
					{
						columnCount = GetColumnCount(row);

						// Any non-empty BackgroundColor marks a header row. The fill always comes
						// from SubtleHighlightBrush, not from this value.
						if (!string.IsNullOrEmpty(row.BackgroundColor))
						{
							superHeaderRect = new Rectangle();
							superHeaderRect.Fill = Application.Current.Resources[Constants.SubtleHighlightBrush] as Brush;
							// The negative margin stretches the band 12 px past each side of the
							// grid.
							superHeaderRect.Margin = negativeMargin;
							superHeaderRect.VerticalAlignment = VerticalAlignment.Bottom;

							// A header row counts as a super header when the next row is also a
							// header row. Its band is 40 tall and its text uses the larger font.
							if (currentRow + 1 < feed.Rows.Count && !string.IsNullOrEmpty(feed.Rows[currentRow + 1].BackgroundColor))
							{
								isSuperHeader = true;
							}
							else
								isSuperHeader = false;

							superHeaderRect.Height = isSuperHeader ? SuperHeaderHeight : HeaderHeight;

							double height = superHeaderRect.Height;

							if (currentRow > 0)
							{
								// A header row that follows a plain row gets 30 px of spacing. For
								// example, a band of height 32 sits in a row of height 62 and
								// stays bottom-aligned, which leaves the gap above it.
								if (string.IsNullOrEmpty(feed.Rows[currentRow - 1].BackgroundColor))
								{
									height = superHeaderRect.Height + 30; // spacer
								}
							}

							this.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(height) });
							// The band spans this row's own column count, not the first row's.
							Grid.SetColumnSpan(superHeaderRect, columnCount);
							Grid.SetRow(superHeaderRect, currentRow);
							this.grid.Children.Add(superHeaderRect);
							isHeader = true;
						}
						else
						{
							//add a row
							this.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(RowHeight) });
							isHeader = false;
							isSuperHeader = false;
						}

						//create the cells
						foreach (StandingsColumn column in row.Columns)
						{
							textBlock = new TextBlock
											   {
												   Text = column.Text,
												   Style = tbNormalStyle
											   };

							if (isHeader)
							{
								textBlock.Style = tbNormalBoldStyle;
								textBlock.VerticalAlignment = VerticalAlignment.Bottom;

								if (isSuperHeader)
								{
									textBlock.FontSize = SuperHeaderFontSize;
								}
							}

							// The first column has no left padding and the last has no right
							// padding, while the others get 6 px on both sides. Header rows use 0
							// above and 4 below instead of 12 on both.
							if (currentColumn == 0)
							{
								textBlock.Margin = (isHeader ? firstColumnHeaderMargin : firstColumnMargin);
							}
							else if (currentColumn == columnCount - 1)
							{
								textBlock.Margin = (isHeader ? lastColumnHeaderMargin : lastColumnMargin);
							}
							else
							{
								textBlock.Margin = (isHeader ? leftHeaderMargin : leftMargin);
							}

							//align the column
							if (!string.IsNullOrEmpty(column.Align))
							{
								textBlock.HorizontalAlignment = GetAlignment(column.Align);
							}
							else if (currentColumn != 0 || (isHeader && column.ColumnSpan > 0))
							{
								textBlock.HorizontalAlignment = HorizontalAlignment.Center;
							}

							//set the color of the text if the feed tells us to
							if (!string.IsNullOrEmpty(column.Color))
							{
								textBlock.Foreground = new SolidColorBrush(ApplicationExtensions.HexToColor(column.Color, null));
							}

							// LinkUrl - some columns should be clickable.
							if (column.LinkUrl != null)
							{
								//this column spans and should launch a popup when clicked
								this.grid.ColumnDefinitions[currentColumn].Width = new GridLength(1, GridUnitType.Star);

								//because we want visited link colors, we need hyperlinkbuttons with backgrounds and
								//foreground settings that match the other textblocks.
								hlb = new HyperlinkButton();
								hlb.Style = transparentHlbStyle;
								hlb.Background = transparentBrush;
								hlb.Content = textBlock; // HLB will override HorizontalAlignment so this needs to be set on the inner TextBlock
								hlb.Tag = column.LinkUrl;
								hlb.Click += new RoutedEventHandler(hlb_Click);

								// Linked text is always bold, whatever style the row gave it.
								textBlock.Style = tbNormalBoldStyle;

								Grid.SetColumn(hlb, currentColumn);
								Grid.SetRow(hlb, currentRow);
							}
							else
							{
								//regular column
								Grid.SetColumn(textBlock, currentColumn);
								Grid.SetRow(textBlock, currentRow);
							}

							//colspan
							if (column.ColumnSpan > 0)
							{
								// Advances by the span, so a cell spanning 3 that starts at column
								// 1 puts the next cell at column 4.
								currentColumn += column.ColumnSpan;
								if (column.LinkUrl != null)
								{
									Grid.SetColumnSpan(hlb, column.ColumnSpan);
								}
								else
								{
									Grid.SetColumnSpan(textBlock, column.ColumnSpan);
								}
							}
							else
							{
								currentColumn++;
							}

							//add the cell to the table
							if (column.LinkUrl != null)
							{
								this.grid.Children.Add(hlb);
							}
							else
							{
								this.grid.Children.Add(textBlock);
							}
						}

						//scoot to the next row
						currentRow++;
						// Column placement restarts at 0 for each feed row.
						currentColumn = 0;
					}
				}
			}

			//give the thread a  morsel of CPU beacuse your PERCEIVED LOAD TIME is important, man
			this.Dispatcher.BeginInvoke(() =>
							  {
								  // When the feed has no rows, grid is null here and the
								  // ScrollViewer is emptied.
								  this.root.Content = this.grid;

								  //We need to wait 1 frame before fading in the grid otherwise the cells will
								  //jump around the screen. This is a known silverlight bug.
								  CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
							  });
		}

		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			// Unsubscribing at once makes this run for a single frame per update.
			CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
			if (grid != null)
				grid.FadeIn();
			//remove the spinner
			this.loadingIndicator.IsRunning = false;
		}

		private void hlb_Click(object sender, RoutedEventArgs e)
		{
			HyperlinkButton hlb = sender as HyperlinkButton;
			// Tag carries the cell's LinkUrl and is read back as a Uri.
			InternalWebBrowserTask task = new InternalWebBrowserTask { URL = hlb.Tag as Uri };
			task.Show();
		}

		private HorizontalAlignment GetAlignment(string alignment)
		{
			// Matching is exact and case-sensitive, so "Left", "center" or any other value gives
			// Center.
			if (alignment.Equals("left"))
			{
				return HorizontalAlignment.Left;
			}
			else if (alignment.Equals("right"))
			{
				return HorizontalAlignment.Right;
			}
			else
			{
				return HorizontalAlignment.Center;
			}
		}

		/// <summary>
		/// Counts spans the same way CreateColumns does. For example, cells with spans 0, 3 give 4.
		/// </summary>
		private int GetColumnCount(StandingsRow row)
		{
			int count = 0;
			foreach (StandingsColumn column in row.Columns)
			{
				if (column.ColumnSpan > 0)
				{
					count += column.ColumnSpan; //number of columns
				}
				else
				{
					count++; //just 1 column
				}
			}

			return count;
		}

		private void CreateColumns(StandingsRow row)
		{
			foreach (StandingsColumn column in row.Columns)
			{
				if (column.ColumnSpan > 0)
				{
					for (int i = 0; i < column.ColumnSpan; i++)
					{
						this.grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
					}
				}
				else
				{
					this.grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
				}
			}
		}

		private void SetError(string error)
		{
			// Before the template is applied, only the most recent error is kept.
			if (_templateApplied)
			{
				this.loadingIndicator.ErrorMessage = error;
			}
			else
			{
				_error = error;
			}
		}

		/// <summary>
		/// Holds an error that arrived before the template, until OnApplyTemplate replays it and
		/// clears it.
		/// </summary>
		private string _error;
		private bool _templateApplied = false;
	}
}
