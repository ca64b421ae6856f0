/*
 * View model for one card. It tracks the selected tab and filter, keeps one cached feed per tab
 * type, and fetches feeds through the shared web request queue. Selecting a tab or filter ends in
 * Load, which stops running timers, reuses or fetches the tab's feed, and sends tracking data.
 * Each feed setter clears its error text and raises a change notification. Scores, Twitter and
 * Tracker also poll through one-shot DelayedAction timers, which are rescheduled after each
 * response. The AutoRefreshing and AutoRefreshCompleted events bracket those background fetches,
 * and PauseRefresh and ResumeRefresh switch the polling off and on.
 */
using System;
using System.Linq;
using System.Windows;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.Services;
using NORROVIO.ScoreCenter.Utilities;
namespace NORROVIO.ScoreCenter.ViewModels
{
    public class CardViewModel : ViewModelBase
    {
        /// <summary>
        /// Names passed to RaisePropertyChanged; each matches the public property it announces.
        /// </summary>
        public const string ScoreFeedPropertyName = "ScoreFeed";
        public const string ScoreRefreshFeedPropertyName = "ScoreRefreshFeed";
        public const string StandingsFeedPropertyName = "StandingsFeed";
        public const string NewsFeedPropertyName = "NewsFeed";
        public const string VideoFeedPropertyName = "VideoFeed";
        public const string TwitterFeedPropertyName = "TwitterFeed";
        public const string TrackerFeedPropertyName = "TrackerFeed";
        public const string SelectedTabPropertyName = "SelectedTab";
        public const string SelectedFilterPropertyName = "SelectedFilter";
        public const string StandingsErrorPropertyName = "StandingsError";
        public const string ScoresErrorPropertyName = "ScoresError";
        public const string VideoErrorPropertyName = "VideoError";
        public const string NewsErrorPropertyName = "NewsError";
        public const string TwitterErrorPropertyName = "TwitterError";
        public const string TrackerErrorPropertyName = "TrackerError";
        /// <summary>
        /// The card whose NativeView supplies the tabs and URLs, and whose title supplies the sport
        /// used as the key for saved settings.
        /// </summary>
        private readonly Card _card;
        private ScoreFeed _scoreFeed;
        private ScoreRefreshFeed _scoreRefreshFeed;
        private StandingsFeed _standingsFeed;
        private NewsFeed _newsFeed;
        private VideoFeed _videoFeed;
        private TwitterFeed _twitterFeed;
        private TrackerFeed _trackerFeed;
        private string _standingsError;
        private string _newsError;
        private string _videoError;
        private string _scoresError;
        private string _twitterError;
        private string _trackerError;
        /// <summary>
        /// Each holds only the most recently scheduled delayed call for its loop. Scheduling again
        /// replaces the reference, and StopRefresh cancels whatever is stored.
        /// </summary>
        private DelayedAction _scoreRefreshLoop;
        private DelayedAction _twitterRefreshLoop;
        private DelayedAction _trackerRefreshLoop;
        /// <summary>
        /// UTC time of the last full score feed, set only by the ScoreFeed setter. Refresh feeds do
        /// not move it, so expiry is measured from the full fetch.
        /// </summary>
        private DateTime _lastScoreRetrieval;
        /// <summary>
        /// Checked by every Start*Refresh method; while true, no new timer is scheduled and no
        /// immediate fetch starts.
        /// </summary>
        private bool _refreshIsPaused;
        private Tab _selectedTab;
        private NativeViewGroupFilter _selectedFilter;
        /// <summary>
        /// Raised around background fetches so the view can keep its list and scroll position
        /// rather than rebuild them.
        /// </summary>
        public event EventHandler AutoRefreshing;
        public event EventHandler AutoRefreshCompleted;
        /// <summary>
        /// Nothing loads here; the first fetch happens only when a tab is assigned.
        /// </summary>
        public CardViewModel(Card card)
        {
            _card = card;
        }
        /// <summary>
        /// Changes tab and filter together so they cost one load, not two. As in the SelectedFilter
        /// setter, a changed filter drops the feeds loaded under the old one.
        /// </summary>
        public void SelectTabAndFilter(Tab tab, NativeViewGroupFilter filter)
        {
            var reload = false;
            if (tab != _selectedTab)
            {
                // Unlike the SelectedTab setter, ChangeSelectedTab only stores, saves and
                // announces the tab, so the single Load below does the fetching.
                ChangeSelectedTab(tab);
                reload = true;
            }
            if (filter != _selectedFilter)
            {
                ChangeSelectedFilter(filter);
                Reset();
                reload = true;
            }
            if (reload)
            {
                // isRefresh false means a feed still cached for its tab is reused and only its
                // refresh timer is restarted.
                Load(false);
            }
        }
        /// <summary>
        /// Passes isRefresh true, so the selected tab's feed is fetched again even if one is
        /// cached.
        /// </summary>
        public void RefreshTab()
        {
            Load(true);
        }
        /// <summary>
        /// The flag is set before the timers are cancelled, so any request already in flight cannot
        /// restart a loop when its response arrives. That response still updates the feed.
        /// </summary>
        public void PauseRefresh()
        {
            _refreshIsPaused = true;
            StopRefresh();
        }
        /// <summary>
        /// With delayRefresh true the next fetch waits a full interval; with false it runs at once.
        /// Tabs without a polling loop only clear the flag.
        /// </summary>
        public void ResumeRefresh(bool delayRefresh)
        {
            _refreshIsPaused = false;
            if (SelectedTab == null)
            {
                return;
            }
            switch (SelectedTab.TabType)
            {
                case TabType.Scores:
                    StartScoreRefresh(delayRefresh);
                    break;
                case TabType.Twitter:
                    StartTwitterRefresh(delayRefresh);
                    break;
                case TabType.Tracker:
                    StartTrackerRefresh(delayRefresh);
                    break;
            }
        }
        /// <summary>
        /// Cancels all three loops whatever the current tab is. The null checks cover loops that
        /// were never created.
        /// </summary>
        private void StopRefresh()
        {
            if (_scoreRefreshLoop != null)
            {
                _scoreRefreshLoop.Cancel();
            }
            if (_trackerRefreshLoop != null)
            {
                _trackerRefreshLoop.Cancel();
            }
            if (_twitterRefreshLoop != null)
            {
                _twitterRefreshLoop.Cancel();
            }
        }
        /// <summary>
        /// Returns without loading or tracking if there is no tab, no NativeView, or the tab does
        /// not belong to this card's NativeView.
        /// </summary>
        private void Load(bool isRefresh)
        {
            if (_selectedTab == null || _card.NativeView == null || !_card.NativeView.Tabs.Contains(_selectedTab))
            {
                return;
            }
            // Stopping first keeps a timer from the previous tab or filter from firing into the
            // new one.
            StopRefresh();
            switch (_selectedTab.TabType)
            {
                case TabType.Scores:
                    // only get fresh score feed if asked or if the current is null
                    if (ScoreFeed == null || isRefresh)
                    {
                        GetScoreFeed();
                    }
                    else
                    {
                        // set the refresh action and delay the next execution
                        StartScoreRefresh(true);
                    }
                    break;
                // News, Standings and Video have no polling loop, so a cached feed is simply left
                // in place.
                case TabType.News:
                    // only get fresh news feed if asked or if the current is null
                    if (NewsFeed == null || isRefresh)
                    {
                        GetNewsFeed();
                    }
                    break;
                case TabType.Standings:
                    // only get fresh standings feed if asked or if the current is null
                    if (StandingsFeed == null || isRefresh)
                    {
                        GetStandingsFeed();
                    }
                    break;
                case TabType.Video:
                    // only get fresh video feed if asked or if the current is null
                    if (VideoFeed == null || isRefresh)
                    {
                        GetVideoFeed();
                    }
                    break;
                case TabType.Twitter:
                    // only get fresh twitter feed if asked or if the current is null
                    if (TwitterFeed == null || isRefresh)
                    {
                        GetTwitterFeed();
                    }
                    else
                    {
                        // set the refresh action and delay the next execution
                        StartTwitterRefresh(true);
                    }
                    break;
                case TabType.Tracker:
                    // only get fresh tracker feed if asked or if the current is null
                    if (TrackerFeed == null || isRefresh)
                    {
                        GetTrackerFeed();
                    }
                    else
                    {
                        // set the refresh action and delay the next execution
                        StartTrackerRefresh(true);
                    }
                    break;
            }
            // Sent on every Load that passes the guard, including one that only reuses a cached
            // feed. The sport comes from the shell's selected card, and Prop35 is the filter id or
            // empty.
            OmnitureHelper.SendTrackingData(new Omniture()
            {
                PageName = _selectedTab.Title.ToLowerInvariant(),
                Account = ShellViewModel.Instance.ShellFeed.Omniture.Account.ToLowerInvariant(),
                Hier1 = ShellViewModel.Instance.SelectedCard.Card.Title.Sport.ToLowerInvariant(),
                Prop35 = _selectedFilter != null ? _selectedFilter.Id : string.Empty
            });
        }
        /// <summary>
        /// Clears the cached feeds that depend on the filter, so the next Load fetches them again.
        /// </summary>
        private void Reset()
        {
            // Each setter also clears its tab's error text. A null ScoreFeed schedules no refresh,
            // so score polling ends until the next full fetch.
            NewsFeed = null;
            ScoreFeed = null;
            ScoreRefreshFeed = null;
            StandingsFeed = null;
            VideoFeed = null;
            TwitterFeed = null;
            TrackerFeed = null;
        }
        /// <summary>
        /// Body of the score polling loop. Example: with Expiration 300 and a full fetch at
        /// 12:00:00 UTC, a tick at 12:04:00 gets the refresh feed, while one at 12:05:30 gets the
        /// full feed again. If no feed is held it returns without rescheduling, so the loop ends.
        /// </summary>
        private void GetOrRefreshScores()
        {
            if (_scoreFeed == null)
            {
                return;
            }
            // get the full feed again once the current one has expired
            if (_lastScoreRetrieval + TimeSpan.FromSeconds(_scoreFeed.Expiration) < DateTime.UtcNow)
            {
                GetScoreFeed();
            }
            else
            {
                GetScoresRefreshFeed();
            }
        }
        /// <summary>
        /// Always reads the Scores tab from the NativeView rather than _selectedTab, so it works
        /// from the timer whichever tab object is selected. With a filter, "&amp;id=" and the
        /// filter id are appended to the tab URL.
        /// </summary>
        private void GetScoreFeed()
        {
            // get main score tab
            var tab = _card.NativeView.Tabs.FirstOrDefault(t => t.TabType == TabType.Scores);
            if (tab == null)
            {
                return;
            }
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", tab.Url, _selectedFilter.Id)) : tab.Url;
            // clear out old feed since this will take a while
            ScoreFeed = null;
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   try
                                                                   {
                                                                       if (!response.HasError)
                                                                       {
                                                                           ScoreFeed = JsonHelper.DeserializeJson<ScoreFeed>(response.ResponseStream);
                                                                       }
                                                                       else
                                                                       {
                                                                           ScoresError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                   }
                                                                   catch (Exception)
                                                                   {
                                                                       ScoresError = StringLibrary.MessageUnableToLoad;
                                                                   }
                                                               });
        }
        /// <summary>
        /// Lighter polling request built from the tab's RefreshUrl, with the same filter id
        /// appended as for the full feed.
        /// </summary>
        private void GetScoresRefreshFeed()
        {
            // get main score tab
            var tab = _card.NativeView.Tabs.FirstOrDefault(t => t.TabType == TabType.Scores);
            if (tab == null)
            {
                return;
            }
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", tab.RefreshUrl, _selectedFilter.Id)) : tab.RefreshUrl;

            // raise the auto refresh start event
            if (AutoRefreshing != null && ScoreFeed != null)
            {
                AutoRefreshing(this, EventArgs.Empty);
            }

            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   string error = null;
                                                                   try
                                                                   {
                                                                       // raise the refresh event
                                                                       if (AutoRefreshCompleted != null)
                                                                       {
                                                                           AutoRefreshCompleted(this, EventArgs.Empty);
                                                                       }
                                                                       // if user already navigated away don't do anything
                                                                       if (_scoreFeed == null)
                                                                       {
                                                                           return;
                                                                       }
                                                                       if (!response.HasError)
                                                                       {
                                                                           // On success the ScoreRefreshFeed setter schedules
                                                                           // the next tick; ScoreFeed itself is left unchanged.
                                                                           ScoreRefreshFeed = JsonHelper.DeserializeJson<ScoreRefreshFeed>(response.ResponseStream);
                                                                       }
                                                                       else
                                                                       {
                                                                           error = response.ErrorMessage;
                                                                       }
                                                                   }
                                                                   catch (Exception e)
                                                                   {
                                                                       error = e.ToString();
                                                                   }
                                                                   // do not bother user with errors in a refresh feed, just try again
                                                                   if (!string.IsNullOrEmpty(error))
                                                                   {
                                                                       StartScoreRefresh(true);
                                                                   }
                                                               });
        }
        /// <summary>
        /// Builds its URL from _selectedTab, so it must only run while the News tab is selected,
        /// which is how Load calls it.
        /// </summary>
        private void GetNewsFeed()
        {
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", _selectedTab.Url, _selectedFilter.Id)) : _selectedTab.Url;
            // clear out old feed since this will take a while
            NewsFeed = null;
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   try
                                                                   {
                                                                       if (!response.HasError)
                                                                       {
                                                                           NewsFeed = JsonHelper.DeserializeJson<NewsFeed>(response.ResponseStream);
                                                                       }
                                                                       else
                                                                       {
                                                                           // Both a failed response and an exception give the
                                                                           // same generic message; response.ErrorMessage is not
                                                                           // shown.
                                                                           NewsError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                   }
                                                                   catch (Exception)
                                                                   {
                                                                       NewsError = StringLibrary.MessageUnableToLoad;
                                                                   }
                                                               });
        }
        /// <summary>
        /// Same pattern as GetNewsFeed: clear, fetch under the selected tab's URL and filter, then
        /// store the feed or a generic error.
        /// </summary>
        private void GetStandingsFeed()
        {
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", _selectedTab.Url, _selectedFilter.Id)) : _selectedTab.Url;
            // clear out old feed since this will take a while
            StandingsFeed = null;
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   try
                                                                   {
                                                                       if (!response.HasError)
                                                                       {
                                                                           StandingsFeed = JsonHelper.DeserializeJson<StandingsFeed>(response.ResponseStream);
                                                                       }
                                                                       else
                                                                       {
                                                                           StandingsError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                   }
                                                                   catch (Exception)
                                                                   {
                                                                       StandingsError = StringLibrary.MessageUnableToLoad;
                                                                   }
                                                               });
        }
        /// <summary>
        /// Same pattern as GetNewsFeed, for the Video tab, with errors going to VideoError.
        /// </summary>
        private void GetVideoFeed()
        {
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", _selectedTab.Url, _selectedFilter.Id)) : _selectedTab.Url;
            // clear out old feed since this will take a while
            VideoFeed = null;
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   try
                                                                   {
                                                                       if (!response.HasError)
                                                                       {
                                                                           VideoFeed = JsonHelper.DeserializeJson<VideoFeed>(response.ResponseStream);
                                                                       }
                                                                       else
                                                                       {
                                                                           VideoError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                   }
                                                                   catch (Exception)
                                                                   {
                                                                       VideoError = StringLibrary.MessageUnableToLoad;
                                                                   }
                                                               });
        }
        /// <summary>
        /// Serves as both the first load and the body of the Twitter polling loop. It never clears
        /// TwitterFeed first, so a shown list stays in place during a refresh.
        /// </summary>
        private void GetTwitterFeed()
        {
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", _selectedTab.Url, _selectedFilter.Id)) : _selectedTab.Url;
            // raise the auto refresh start event so that we don't destroy
            // the list and reset our scroll position, but only if we already
            // have a list
            if (AutoRefreshing != null && TwitterFeed != null)
            {
                AutoRefreshing(this, EventArgs.Empty);
            }
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   string error = null;
                                                                   try
                                                                   {
                                                                       // raise the refresh event
                                                                       if (AutoRefreshCompleted != null)
                                                                       {
                                                                           AutoRefreshCompleted(this, EventArgs.Empty);
                                                                       }
                                                                       if (!response.HasError)
                                                                       {
                                                                           // A successful response schedules the next fetch 30
                                                                           // seconds later and sends the tracking data carried
                                                                           // inside the feed itself.
                                                                           TwitterFeed = JsonHelper.DeserializeJson<TwitterFeed>(response.ResponseStream);
                                                                           StartTwitterRefresh(true);
                                                                           OmnitureHelper.SendTrackingData(TwitterFeed.Omniture);
                                                                       }
                                                                       else
                                                                       {
                                                                           error = response.ErrorMessage;
                                                                       }
                                                                   }
                                                                   catch (Exception e)
                                                                   {
                                                                       error = e.ToString();
                                                                   }
                                                                   // The first load that fails shows TwitterError and
                                                                   // starts no loop. A failed refresh while a feed is
                                                                   // shown stays silent and retries in 30 seconds.
                                                                   if (!string.IsNullOrEmpty(error))
                                                                   {
                                                                       if (TwitterFeed == null)
                                                                       {
                                                                           TwitterError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                       else
                                                                       {
                                                                           StartTwitterRefresh(true);
                                                                       }
                                                                   }
                                                               });
        }
        /// <summary>
        /// Same flow as GetTwitterFeed but without tracking data. Polling continues only while the
        /// returned feed reports Live, because StartTrackerRefresh checks that.
        /// </summary>
        private void GetTrackerFeed()
        {
            var url = _selectedFilter != null ? new Uri(string.Format("{0}&id={1}", _selectedTab.Url, _selectedFilter.Id)) : _selectedTab.Url;
            if (AutoRefreshing != null && TrackerFeed != null)
            {
                AutoRefreshing(this, EventArgs.Empty);
            }
            WebRequestService.Current.QueueNormalPriorityRequest(url, RequestHelper.Headers, response =>
                                                               {
                                                                   string error = null;
                                                                   try
                                                                   {
                                                                       if (AutoRefreshCompleted != null)
                                                                       {
                                                                           AutoRefreshCompleted(this, EventArgs.Empty);
                                                                       }
                                                                       if (!response.HasError)
                                                                       {
                                                                           TrackerFeed = JsonHelper.DeserializeJson<TrackerFeed>(response.ResponseStream);
                                                                           StartTrackerRefresh(true);
                                                                       }
                                                                       else
                                                                       {
                                                                           error = response.ErrorMessage;
                                                                       }
                                                                   }
                                                                   catch (Exception e)
                                                                   {
                                                                       error = e.ToString();
                                                                   }
                                                                   if (!string.IsNullOrEmpty(error))
                                                                   {
                                                                       // With no tracker feed yet, the error is shown and
                                                                       // polling stops. With a feed held, a retry is
                                                                       // scheduled, which StartTrackerRefresh skips if the
                                                                       // held feed is not live.
                                                                       if (TrackerFeed == null)
                                                                       {
                                                                           TrackerError = StringLibrary.MessageUnableToLoad;
                                                                       }
                                                                       else
                                                                       {
                                                                           StartTrackerRefresh(true);
                                                                       }
                                                                   }
                                                               });
        }
        #region Properties

        public Card Card
        {
            get
            {
                return _card;
            }
        }
        /// <summary>
        /// Assigning the tab that is already selected does nothing. A new tab loads with isRefresh
        /// false, so a feed cached for that tab is shown again without a fetch.
        /// </summary>
        public Tab SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (value != _selectedTab)
                {
                    ChangeSelectedTab(value);
                    Load(false);
                }
            }
        }
        /// <summary>
        /// Reset runs before Load, so Load finds no cached feed and fetches again with the new
        /// filter id.
        /// </summary>
        public NativeViewGroupFilter SelectedFilter
        {
            get
            {
                return _selectedFilter;
            }
            set
            {
                if (value != _selectedFilter)
                {
                    ChangeSelectedFilter(value);
                    Reset();
                    Load(false);
                }
            }
        }
        /// <summary>
        /// The title is read from newTab, so the tab passed in must not be null. The tab title is
        /// saved per sport in App.Settings.LastTab.
        /// </summary>
        private void ChangeSelectedTab(Tab newTab)
        {
            _selectedTab = newTab;
            App.Settings.LastTab.AddOrUpdate(Card.Title.Sport, _selectedTab.Title);
            RaisePropertyChanged(SelectedTabPropertyName);
        }
        /// <summary>
        /// A null filter is allowed. Nothing is saved for it, so the previously saved filter for
        /// the sport stays, and URLs are then built without an id.
        /// </summary>
        private void ChangeSelectedFilter(NativeViewGroupFilter newFilter)
        {
            _selectedFilter = newFilter;
            if (_selectedFilter != null)
            {
                App.Settings.LastFilter.AddOrUpdate(Card.Title.Sport, _selectedFilter.Name);
            }
            RaisePropertyChanged(SelectedFilterPropertyName);
        }
        /// <summary>
        /// Polling runs only with a feed present, RefreshRate above zero, Expiration not negative,
        /// refresh not paused and the Scores tab selected. A RefreshRate of 0 turns score polling
        /// off. Example: RefreshRate 30 schedules GetOrRefreshScores 30 seconds later. SelectedTab
        /// must be non-null here.
        /// </summary>
        private void StartScoreRefresh(bool delayRefresh)
        {
            if (_scoreFeed != null && _scoreFeed.RefreshRate > 0 && _scoreFeed.Expiration >= 0 && !_refreshIsPaused && SelectedTab.TabType == TabType.Scores)
            {
                if (delayRefresh)
                {
                    _scoreRefreshLoop = new DelayedAction(GetOrRefreshScores, TimeSpan.FromSeconds(_scoreFeed.RefreshRate));
                }
                else
                {
                    GetOrRefreshScores();
                }
            }
        }
        private void StartTwitterRefresh(bool delayRefresh)
        {
            if (!_refreshIsPaused && SelectedTab.TabType == TabType.Twitter)
            {
                if (delayRefresh)
                {
                    // Twitter uses a fixed 30-second interval and, unlike scores and tracker,
                    // needs no feed to be present before polling.
                    _twitterRefreshLoop = new DelayedAction(GetTwitterFeed, TimeSpan.FromSeconds(30));
                }
                else
                {
                    GetTwitterFeed();
                }
            }
        }
        private void StartTrackerRefresh(bool delayRefresh)
        {
            // Needs a tracker feed that reports Live; once a response says not live, no further
            // timer is set.
            if (_trackerFeed != null && _trackerFeed.Live && !_refreshIsPaused && SelectedTab.TabType == TabType.Tracker)
            {
                if (delayRefresh)
                {
                    _trackerRefreshLoop = new DelayedAction(GetTrackerFeed, TimeSpan.FromSeconds(30));
                }
                else
                {
                    GetTrackerFeed();
                }
            }
        }
        /// <summary>
        /// ScoresError is cleared before the value is stored. A non-null feed stamps
        /// _lastScoreRetrieval and schedules the next delayed tick; this is what keeps score
        /// polling going after each full fetch.
        /// </summary>
        public ScoreFeed ScoreFeed
        {
            get
            {
                return _scoreFeed;
            }
            set
            {
                ScoresError = string.Empty;
                _scoreFeed = value;
                if (_scoreFeed != null)
                {
                    _lastScoreRetrieval = DateTime.UtcNow;
                    StartScoreRefresh(true);
                }
                RaisePropertyChanged(ScoreFeedPropertyName);
            }
        }
        /// <summary>
        /// Holds the latest incremental update beside the full feed. Assigning it does not reset
        /// the expiry time, and a non-null value schedules the next tick.
        /// </summary>
        public ScoreRefreshFeed ScoreRefreshFeed
        {
            get
            {
                return _scoreRefreshFeed;
            }
            set
            {
                ScoresError = string.Empty;
                _scoreRefreshFeed = value;
                if (value != null)
                {
                    StartScoreRefresh(true);
                }
                RaisePropertyChanged(ScoreRefreshFeedPropertyName);
            }
        }
        /// <summary>
        /// Any assignment, null included, clears NewsError first, so storing a feed or starting a
        /// reload also removes an earlier failure message.
        /// </summary>
        public NewsFeed NewsFeed
        {
            get
            {
                return _newsFeed;
            }
            set
            {
                NewsError = string.Empty;
                _newsFeed = value;
                RaisePropertyChanged(NewsFeedPropertyName);
            }
        }
        /// <summary>
        /// Clears StandingsError on every assignment, as the other feed setters clear theirs.
        /// </summary>
        public StandingsFeed StandingsFeed
        {
            get
            {
                return _standingsFeed;
            }
            set
            {
                StandingsError = string.Empty;
                _standingsFeed = value;
                RaisePropertyChanged(StandingsFeedPropertyName);
            }
        }
        public VideoFeed VideoFeed
        {
            get
            {
                return _videoFeed;
            }
            set
            {
                VideoError = string.Empty;
                _videoFeed = value;
                RaisePropertyChanged(VideoFeedPropertyName);
            }
        }
        /// <summary>
        /// Schedules no refresh itself; GetTwitterFeed does that after assigning.
        /// </summary>
        public TwitterFeed TwitterFeed
        {
            get
            {
                return _twitterFeed;
            }
            set
            {
                TwitterError = string.Empty;
                _twitterFeed = value;
                RaisePropertyChanged(TwitterFeedPropertyName);
            }
        }
        /// <summary>
        /// Schedules no refresh itself; GetTrackerFeed does that after assigning, based on the new
        /// feed's Live flag.
        /// </summary>
        public TrackerFeed TrackerFeed
        {
            get
            {
                return _trackerFeed;
            }
            set
            {
                TrackerError = string.Empty;
                _trackerFeed = value;
                RaisePropertyChanged(TrackerFeedPropertyName);
            }
        }
        /// <summary>
        /// Notifies only on a real change, so the repeated clears from feed setters stay quiet. The
        /// first clear from null to empty still raises one notification. The other error properties
        /// work the same way.
        /// </summary>
        public string ScoresError
        {
            get
            {
                return _scoresError;
            }
            set
            {
                if (_scoresError != value)
                {
                    _scoresError = value;
                    RaisePropertyChanged(ScoresErrorPropertyName);
                }
            }
        }
        public string StandingsError
        {
            get
            {
                return _standingsError;
            }
            set
            {
                if (_standingsError != value)
                {
                    _standingsError = value;
                    RaisePropertyChanged(StandingsErrorPropertyName);
                }
            }
        }
        public string NewsError
        {
            get
            {
                return _newsError;
            }
            set
            {
                if (_newsError != value)
                {
                    _newsError = value;
                    RaisePropertyChanged(NewsErrorPropertyName);
                }
            }
        }
        public string VideoError
        {
            get
            {
                return _videoError;
            }
            set
            {
                if (_videoError != value)
                {
                    _videoError = value;
                    RaisePropertyChanged(VideoErrorPropertyName);
                }
            }
        }
        public string TwitterError
        {
            get
            {
                return _twitterError;
            }
            set
            {
                if (_twitterError != value)
                {
                    _twitterError = value;
                    RaisePropertyChanged(TwitterErrorPropertyName);
                }
            }
        }
        public string TrackerError
        {
            get
            {
                return _trackerError;
            }
            set
            {
                if (_trackerError != value)
                {
                    _trackerError = value;
                    RaisePropertyChanged(TrackerErrorPropertyName);
                }
            }
        }

        #endregion
    }
}
