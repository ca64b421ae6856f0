/*
 * Builds a scrollable score board from a ScoreFeed. When Data changes after the template is
 * applied, UpdateData rebuilds a three-column Grid of date headers, sub-headers and event tiles
 * and swaps it into the ScrollViewer on the dispatcher. A one-shot Rendering handler then fades
 * the grid in, may scroll to the second header, and stops the loading indicator. Each tile is kept
 * in _controlLookup by event id: RefreshData updates use it to patch scores in place, and clicks
 * use it to open the event's detail page. A popup section hosts EventDetail, which loads a game's
 * HTML into a WebBrowser and can be cancelled before the HTML arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using NORROVIO.ScoreCenter.Utilities;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using NORROVIO.ScoreCenter.Localization;
using Microsoft.Phone;
using NORROVIO.ScoreCenter.Services;
using System.Xml.Serialization;

namespace NORROVIO.ScoreCenter.Controls
{
	public class ScoresList : Control
	{
		/// <summary>
		/// The grid is 456 wide: two 222-pixel tile columns ((456 - 12) / 2) and a 12-pixel gutter
		/// between them, with the same 12 reused as vertical spacing.
		/// </summary>
		private const int ListWidth = 456;
		private const int HeaderHeight = 32;
		private const int VerticalMargin = 12;
		private const string RootElement = "root";
		private const string LoadingIndicatorElement = "LoadingIndicator";
		private string _error;
		private Grid grid;
		private ScrollViewer root;
		private LoadingIndicator loadingIndicator;
		private Style _headerStyle;
		private Style _hlbStyle;
		private Style _subHeaderStyle;
		private Brush _headerBrush;

		private Dictionary<string, Chiclet> _controlLookup;
		private FrameworkElement _scrollToElement;
		/// <summary>
		/// Counts headers added since the last rebuild; the header added while it is 1, which is
		/// the second header, becomes _scrollToElement.
		/// </summary>
		private int _scrollToIndex;
		/// <summary>
		/// Next free grid row; every helper that adds a RowDefinition advances it, so rows and
		/// definitions stay aligned.
		/// </summary>
		private int _row;
		/// <summary>
		/// Guards the property callbacks: before OnApplyTemplate the template parts are null, so
		/// Data is applied there instead and errors are parked in _error until then.
		/// </summary>
		private bool _templateApplied;
		private string _popupUriFormat;

		public event EventHandler RefreshNeeded;

		public ScoreFeed Data
		{
			get { return (ScoreFeed)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
			"Data",
			typeof(ScoreFeed),
			typeof(ScoresList),
			new PropertyMetadata(null, OnDataChanged));

		public ScoreRefreshFeed RefreshData
		{
			get { return (ScoreRefreshFeed)GetValue(RefreshDataProperty); }
			set { SetValue(RefreshDataProperty, value); }
		}
		public static readonly DependencyProperty RefreshDataProperty = DependencyProperty.Register(
			"RefreshData",
			typeof(ScoreRefreshFeed),
			typeof(ScoresList),
			new PropertyMetadata(null, OnRefreshDataChanged));
		
		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}

		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(
			"ErrorMessage",
			typeof(string),
			typeof(ScoresList),
			new PropertyMetadata(string.Empty, OnErrorMessageChanged));

		public Uri RefreshUri { get; set; }
		public int ChicletType { get; set; }
		public PopupCommon PopupCommon { get; set; }

		/// <summary>
		/// Built from PopupCommon.UrlMask on first read and cached; an empty result is rebuilt on
		/// the next read.
		/// </summary>
		private string PopupUriFormat
		{
			get
			{
				if (string.IsNullOrEmpty(_popupUriFormat))
				{
					_popupUriFormat = BuildFormatPopupUrl(PopupCommon.UrlMask);
				}
				return _popupUriFormat;
			}
		}

		public ScoresList()
		{
			DefaultStyleKey = typeof(ScoresList);
		}

		public override void OnApplyTemplate()
		{
			root = GetTemplateChild(RootElement) as ScrollViewer;

			loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
			loadingIndicator.Tap += new EventHandler(loadingIndicator_Tap);

			_headerStyle = Application.Current.Resources["NORROVIOScoreHeaderStyle"] as Style;
			_subHeaderStyle = Application.Current.Resources["NORROVIOScoreSubHeaderStyle"] as Style;
			_hlbStyle = Application.Current.Resources["HyperlinkButtonBase"] as Style;
			_headerBrush = Application.Current.Resources[Constants.SubtleHighlightBrush] as Brush;

			_templateApplied = true;

			// Data may have been set before the template existed; OnDataChanged skipped it then,
			// so it is applied here.
			if (Data != null)
			{
				UpdateData(Data);
			}

			if (!string.IsNullOrEmpty(_error))
			{
				SetError(_error);
				_error = string.Empty;
			}
		}

		void loadingIndicator_Tap(object sender, EventArgs e)
		{
			if (RefreshNeeded != null)
			{
				RefreshNeeded(this, EventArgs.Empty);
			}
		}

		private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sl = d as ScoresList;
			if (sl._templateApplied)
			{
				sl.UpdateData(e.NewValue as ScoreFeed);
			}
		}

		private static void OnRefreshDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sl = d as ScoresList;
			// A null refresh feed is ignored, which leaves the current tiles as they are.
			if (e.NewValue != null && sl._templateApplied)
			{
				sl.UpdateScores(e.NewValue as ScoreRefreshFeed);
			}
		}

		private void UpdateData(ScoreFeed scoreFeed)
		{
			if (scoreFeed == null)
			{
				// if something goes wrong in loading data, set everything back
				root.Content = null;
				loadingIndicator.IsRunning = true;
				_controlLookup.Clear();
				return;
			}
			
			// reload new scores
			_row = 0;
			_scrollToIndex = 0;
			_scrollToElement = null;
			// A fresh lookup and grid are made for each rebuild, so tiles from the previous feed
			// are dropped rather than reused.
			_controlLookup = new Dictionary<string, Chiclet>();
			// The negative 12-pixel side margins let the 456-pixel grid extend 12 pixels past its
			// container on each side.
			grid = new Grid { Width = ListWidth, Margin = new Thickness(-VerticalMargin, 0, -VerticalMargin, 0) };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((double)(ListWidth - VerticalMargin) / 2, GridUnitType.Pixel) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(VerticalMargin, GridUnitType.Pixel) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((double)(ListWidth - VerticalMargin) / 2, GridUnitType.Pixel) });

			foreach (EventDate ed in scoreFeed.Dates)
			{
				// Week entries nest days, each with its own sub-header. Other entries use Date as
				// the header and carry either flat Events or Tournaments, and Events wins when
				// both are set.
				if (!string.IsNullOrEmpty(ed.Week))
				{
					AddHeader(ed.Week);
					foreach (EventDay day in ed.EventDays)
					{
						AddSubHeader(day.DisplayDate);
						AddEvents(day.Events);
					}
					continue;
				}

				AddHeader(ed.Date);
				if (ed.Events != null)
				{
					AddEvents(ed.Events);
				}
				else if (ed.Tournaments != null)
				{
					foreach (Tournament t in ed.Tournaments)
					{
						AddSubHeader(t.Name);
						AddEvents(t.Events);
					}
				}
			}

			// only want to AFTERWARDS add my stuff; this means the other stuff may not be there.
			Dispatcher.BeginInvoke(() =>
				{
					// Resetting the offset before swapping content starts the new grid at the top;
					// hooking Rendering here defers the fade-in and scroll to the next frame,
					// after the new content is in place.
					root.ScrollToVerticalOffset(0);
					root.Content = grid;
					CompositionTarget.Rendering += CompositionTarget_Rendering;
				}
			);
		}

		private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sl = d as ScoresList;
			sl.SetError(e.NewValue as string);
		}

		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			// Unsubscribing first makes this a one-shot handler per rebuild.
			CompositionTarget.Rendering -= CompositionTarget_Rendering;
			
			grid.FadeIn();

			// if the selected element is not at the top of the grid
			if (grid.ActualHeight > root.ActualHeight + 200 && _scrollToElement != null && _scrollToIndex >= 2)
			{
				// scroll back to where we were
				var transform = _scrollToElement.TransformToVisual(root);
				// The viewer was just scrolled to 0, so the header's Y relative to it is the
				// offset that brings the header to the top. Example: a 700-tall viewer and a
				// 1500-tall grid pass the 900 threshold; with the second header at Y 480, the list
				// scrolls to 480.
				var screenPoint = transform.Transform(new Point(0, 0));
				root.ScrollToVerticalOffset(screenPoint.Y);
			}

			loadingIndicator.IsRunning = false;
		}

		private void AddHeader(string header)
		{
			header = header ?? string.Empty;
			// Header rows are 56 high (32 + 2 × 12); the rectangle and the text share the row and
			// span all three columns.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(HeaderHeight + VerticalMargin * 2) });
			var rect = new Rectangle
			{
				Fill = _headerBrush,
				Width = ListWidth,
				Height = HeaderHeight,
				Margin = new Thickness(0, 0, 0, VerticalMargin),
			};

			var tb = new TextBlock { Style = _headerStyle, Text = header.ToUpper() };

			Grid.SetRow(rect, _row);
			Grid.SetRow(tb, _row);
			Grid.SetColumnSpan(rect, 3);
			Grid.SetColumnSpan(tb, 3);

			grid.Children.Add(rect);
			grid.Children.Add(tb);

			if (_scrollToIndex == 1)
			{
				_scrollToElement = rect;
			}

			_scrollToIndex++;
			_row++;
		}

		private void AddSubHeader(string subHeader)
		{
			// Sub-header rows are 37 high (13 + 2 × 12); the negative top margin pulls the text up
			// into that space.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(13 + VerticalMargin * 2) });
			var tb = new TextBlock { Style = _subHeaderStyle, Text = subHeader, Margin = new Thickness(VerticalMargin, -6, 0, 7) };
			Grid.SetRow(tb, _row);
			Grid.SetColumnSpan(tb, 3);
			grid.Children.Add(tb);
			_row++;
		}

		private void AddEvents(List<Event> events)
		{
			bool placeLeft = false;

			// Order records each event's position in the feed so that EventComparer can keep that
			// order among events that tie on favorite status, since List.Sort is not stable.
			for (int i = 0; i < events.Count; i++)
			{
				events[i].Order = i;
			}

			// Sorts the caller's list in place, moving favorite-team events ahead of the rest.
			events.Sort(new EventComparer());

			foreach (Event e in events)
			{
				var hlb = new HyperlinkButton();
				hlb.Style = _hlbStyle;
				hlb.Click += OnScoreClick;
				hlb.Margin = new Thickness(0, 0, 0, VerticalMargin);
				// rows with 2 or more columns are full width
				
				int chicletType = GetChicletType(e);
				// Favorite-team events become full-width IsFavorite tiles, overriding whatever
				// GetChicletType picked.
				bool isFavorite = e.ContainsFavoriteTeam;
				if (isFavorite)
				{
					chicletType = (int)ChicletTypes.IsFavorite;
				}

				var c = GetChiclet(chicletType, isFavorite);
				c.Event = e;
				hlb.Content = c;

				// Only tiles with an id are clickable and refreshable; when an id repeats, the
				// last tile with it stays in the lookup.
				if (!string.IsNullOrEmpty(e.Id))
				{
					_controlLookup[e.Id] = c;
					hlb.Tag = e.Id;
				}

				// Types numbered above GridOneRow take a whole row across all three columns, and a
				// half-width tile waiting in the left column has its row closed first. Example:
				// half, half, half, full starting at row 5 fills row 5 left and right, puts the
				// third tile at row 6 left, then closes row 6 and puts the full tile at row 7.
				if (chicletType > (int)ChicletTypes.GridOneRow)
				{
					if (placeLeft) // reset two-column layout
					{
						placeLeft = false;
						_row++;
					}

					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					Grid.SetRow(hlb, _row);
					Grid.SetColumnSpan(hlb, 3);
					grid.Children.Add(hlb);
					_row++;
				}
				else
				{
					// this is not full width - place in two columns

					if (!placeLeft)
					{
						// first one in the row - place left and wait for the next one
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						Grid.SetRow(hlb, _row);
						placeLeft = true;
					}
					else
					{
						// second one in the row - place right and increment the row
						Grid.SetRow(hlb, _row);
						Grid.SetColumn(hlb, 2);
						placeLeft = false;
						_row++;
					}
					grid.Children.Add(hlb);
				}
			}

			// if we have an odd number of events, increment if we completed a row
			if (placeLeft)
			{
				_row++;
			}

			// A 10-pixel spacer row closes each events block.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			_row++;
		}

		/// <summary>
		/// On the My Teams card, two-row and one-row grid types are promoted to full-width
		/// IsFavorite. A type left as NoChicletSpecified falls back to the control's ChicletType
		/// property.
		/// </summary>
		private int GetChicletType(Event e)
		{
			int chicletType = e.ChicletType;
			if (ShellViewModel.Instance.SelectedCard == ShellViewModel.Instance.MyTeamsCard)
			{
				if (chicletType == (int) ChicletTypes.GridTwoRow ||
				    chicletType == (int) ChicletTypes.GridOneRow)
				{
					chicletType = (int) ChicletTypes.IsFavorite;
				}
			}

			if (chicletType == Constants.NoChicletSpecified)
			{
				chicletType = ChicletType;
			}
			
			return chicletType;
		}

		/// <summary>
		/// GridDetail, GridHeadlines and IsFavorite all get a full GridChiclet, and only IsFavorite
		/// passes on the favorite flag; a type outside these cases yields null.
		/// </summary>
		private static Chiclet GetChiclet(int chicletType, bool isFavorite)
		{
			Chiclet result = null;
			switch (chicletType)
			{
				case (int)ChicletTypes.GridTwoRow:
					result = new GridChiclet();
					break;
				case (int)ChicletTypes.GridOneRow:
					result = new GridChiclet();
					break;
				case (int)ChicletTypes.GridTwoRowFluid:
					result = new FluidChiclet();
					break;
				case (int)ChicletTypes.GridDetail:
					result = new GridChiclet {IsFull = true};
					break;
				case (int)ChicletTypes.LineScore:
					result = new LineScoreChiclet();
					break;
				case (int)ChicletTypes.IsFavorite:
					result = new GridChiclet { IsFull = true, IsFavorite = isFavorite };
					break;
				case (int)ChicletTypes.GridHeadlines:
					result = new GridChiclet {IsFull = true};
					break;
			}

			return result;
		}

		#region Array event filtering

		/// <summary>
		/// Turns each ImageToken in the mask into a numbered placeholder for string.Format.
		/// Example: with token T, "ATBTC" splits into A, B, C; inserting at 1 and then at 3 gives
		/// A, {0}, B, {1}, C, joined as "A{0}B{1}C". A mask with no token comes back unchanged.
		/// </summary>
		private static string BuildFormatPopupUrl(string pattern)
		{
			var sections = pattern.Split(new[] {Constants.ImageToken}, StringSplitOptions.None).ToList();

			// max is fixed at the original section count, and each insert shifts the later items
			// by one, so index 2i+1 lands just after original section i.
			for (int i = 0, max = sections.Count; i < max - 1; i++)
			{
				sections.Insert((2*i) + 1, string.Format("{{{0}}}", i));
			}

			return string.Join(string.Empty, sections.ToArray());
		}

		#endregion // Array event filtering

		#region Score refresh

		private void UpdateScores(ScoreRefreshFeed srf)
		{
			// Each refreshed event is matched to its tile by id. An id missing from the lookup
			// throws, and the empty catch skips that event so the rest still update.
			if (srf.Events != null)
			{
				foreach (Event refreshEvent in srf.Events)
				{
					try
					{
						_controlLookup[refreshEvent.Id].UpdateScore(refreshEvent);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		#endregion // Scorerefresh

		#region Click

		private void OnScoreClick(object sender, RoutedEventArgs e)
		{
			var hyperLink = sender as HyperlinkButton;
			// Tag holds the event id set in AddEvents; clicking an untagged button does nothing.
			if (hyperLink.Tag != null)
			{
				var evt = _controlLookup[hyperLink.Tag as string].Event;
				// The detail page opens only when the event has details and a URL. The id is
				// appended directly to Url, followed by timeOffset, which is the local UTC offset
				// in seconds, e.g. 7200 for UTC+2.
				if (evt.HasDetails && !string.IsNullOrEmpty(evt.Url))
				{
					var iwbt = new InternalWebBrowserTask { URL = new Uri(string.Format("{0}{1}&timeOffset={2}", evt.Url, evt.Id, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds)) };
					iwbt.Show();
				}
			}
		}

		private void SetError(string error)
		{
			if (_templateApplied)
			{
				loadingIndicator.ErrorMessage = error;
			}
			else
			{
				_error = error;
			}
		}

		#endregion // Click

		#region Full-screen

		/// <summary>
		/// Read once when the type is first used, so later changes to the host's width are not
		/// picked up.
		/// </summary>
		private static readonly double _screenWidth = Application.Current.Host.Content.ActualWidth;

		private Popup _popup;
		private EventDetail _eventDetail;
		private Border _border;
		private PhoneApplicationPage _page;
		private ITransition _transition;

		/// <summary>
		/// Hooks the page's back key so that it closes the popup, lays out the border, and starts
		/// the swivel-in on the next rendering frame.
		/// </summary>
		private void OpenPopup(Event e, Uri uri)
		{
			BuildPopup(e, uri);
			AttachToPageEvents();
			_popup.IsOpen = true;
			_border.UpdateLayout();
			CompositionTarget.Rendering += PopupCompositionTarget_Rendering;
		}

		void PopupCompositionTarget_Rendering(object sender, EventArgs e)
		{
			CompositionTarget.Rendering -= PopupCompositionTarget_Rendering;
			_transition.Begin();
		}

		/// <summary>
		/// Builds a border that is 800 high and as wide as the host, holding an EventDetail with
		/// the control's ChicletType; the in-transition is created before the popup is opened.
		/// </summary>
		private void BuildPopup(Event e, Uri uri)
		{
			_popup = new Popup();
			_border = new Border { Height = 800, Width = _screenWidth };
			_eventDetail = new EventDetail {Event = e, EventUri = uri, ChicletType = ChicletType};
			var st = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardIn };

			_transition = st.GetTransition(_border);
			_border.Child = _eventDetail;
			_popup.Child = _border;
		}

		/// <summary>
		/// Cancel keeps a late detail response from navigating the browser; the swivel-out starts
		/// on the dispatcher, and teardown waits for its Completed event.
		/// </summary>
		private void ClosePopup()
		{
			_eventDetail.Cancel();
			var st = new BetterSwivelTransition { Mode = SwivelTransitionMode.ForwardOut };

			_transition = st.GetTransition(_border);
			_transition.Completed += FullScreenOutCompleted;
			Deployment.Current.Dispatcher.BeginInvoke(() => _transition.Begin());
		}

		/// <summary>
		/// Closes the popup, drops the back-key hook and releases the popup's parts, so a later
		/// OpenPopup starts from scratch.
		/// </summary>
		void FullScreenOutCompleted(object sender, EventArgs e)
		{
			// clean up
			_transition.Completed -= FullScreenOutCompleted;
			_transition = null;
			if (_popup != null)
			{
				_popup.IsOpen = false;
				DetachFromPageEvents();
				_popup.Child = null;
				_eventDetail = null;
				_border = null;
				_popup = null;
				_transition = null;
				_page = null;
			}
		}

		private void AttachToPageEvents()
		{
			var frame = Application.Current.RootVisual as PhoneApplicationFrame;
			if (frame != null)
			{
				_page = frame.Content as PhoneApplicationPage;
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

		private void page_BackKeyPress(object sender, CancelEventArgs e)
		{
			// Cancelling keeps the back key from leaving the page while the popup is open, so the
			// key press only closes the popup.
			e.Cancel = true;
			ClosePopup();
		}

		#endregion // Full-screen
	}

	/// <summary>
	/// Favorite-team events sort first; among events with equal favorite status, a lower Order
	/// comes first.
	/// </summary>
	public class EventComparer : IComparer<Event>
	{
		public int Compare(Event x, Event y)
		{
			var xCont = x.ContainsFavoriteTeam;
			var yCont = y.ContainsFavoriteTeam;

			if (xCont && !yCont)
			{
				return -1;
			}
			if(yCont && !xCont)
			{
				return 1;
			}

			if (x.Order >= y.Order)
			{
				return 1;
			}
			return -1;
		}
	}

	public class EventDetail : Control
	{
		private WebBrowser browser;
		private TextBlock txtLoading;
		private ProgressBar progressBar;
		private bool _isCancelled;

		public Event Event { get; set; }
		public Uri EventUri { get; set; }
		public int ChicletType { get; set; }

		public EventDetail()
		{
			DefaultStyleKey = typeof(EventDetail);
		}

		public override void OnApplyTemplate()
		{
			browser = GetTemplateChild("browser") as WebBrowser;
			browser.LoadCompleted += browser_LoadCompleted;
			txtLoading = GetTemplateChild("txtLoading") as TextBlock;
			txtLoading.Text = StringLibrary.LabelLoading;
			progressBar = GetTemplateChild("progressBar") as ProgressBar;

			// Loading starts only if Event and EventUri were both set before the template was
			// applied.
			if (Event != null && EventUri != null)
			{
				GetPage();
			}
		}

		public void Cancel()
		{
			_isCancelled = true;
		}

		private void browser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// Only the first completed load reveals the browser and hides the loading text and
			// progress bar.
			browser.LoadCompleted -= browser_LoadCompleted;
			
			browser.Opacity = 1;
			browser.FadeIn();

			txtLoading.Visibility = Visibility.Collapsed;
			progressBar.Visibility = Visibility.Collapsed;
			progressBar.IsIndeterminate = false;
		}

		private void GetPage()
		{
			// The response is parsed in the request callback, and the page is loaded on the
			// control's dispatcher, where the cancel flag is checked just before navigating. An
			// error response or a parse failure leaves the loading text and progress bar showing.
			WebRequestService.Current.QueueNormalPriorityRequest(EventUri, RequestHelper.Headers,
				response =>
					{
						try
						{
						if (!response.HasError)
						{
							var gameDetail = JsonHelper.DeserializeJson<GameDetail>(response.ResponseStream);
							Dispatcher.BeginInvoke(() =>
								{
									if (!_isCancelled)
									{
										// The game's HTML fills the first format placeholder of
										// WebView.BaseHtml2.
										browser.NavigateToString(string.Format(WebView.BaseHtml2, gameDetail.Screen.WebView.Html));
									}
								});
						}
						}
						catch (Exception)
						{
						}
					});
		}
	}
}
