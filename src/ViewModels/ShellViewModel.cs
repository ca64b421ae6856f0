/*
 * Keeps the app's shell state: the saved or downloaded shell feed, the card view models built from
 * it, the selected card, and the ticker loop for the bottom line. Load reads the feed saved in
 * isolated storage and either applies it, runs a startup check first, or fetches a fresh one
 * through GetShellFeed. Assigning ShellFeed rebuilds Cards, picks SelectedCard, and starts the
 * bottom line and did-you-know fetches unless Refresh asked to skip them. Pause and resume calls
 * share the _refreshTimersArePaused flag, which the setters and the ticker callback read before
 * they restart any refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using NORROVIO.ScoreCenter.Services;
using NORROVIO.ScoreCenter.Utilities;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Common.Extensions;

namespace NORROVIO.ScoreCenter.ViewModels
{
    public class ShellViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Names passed to RaisePropertyChanged, so each must match the name of the property it
        /// reports.
        /// </summary>
        public const string BottomLineFeedPropertyName = "BottomLineFeed";
        public const string ShellFeedPropertyName = "ShellFeed";
        public const string SelectedCardPropertyName = "SelectedCard";
        public const string CardsPropertyName = "Cards";
        public const string StartupErrorPropertyName = "StartupError";

        #endregion

        #region Constructor

        private ShellViewModel()
        {
        }

        #endregion

        #region Static Singleton Instance

        /// <summary>
        /// Created on the first read of Instance and shared from then on; the constructor is
        /// private, so this is the only instance.
        /// </summary>
        private static ShellViewModel _instance;

        public static ShellViewModel Instance
        {
            get { return _instance ?? (_instance = new ShellViewModel()); }
        }

        #endregion

        #region Members/Properties

        private ShellFeed _shellFeed;
        private BottomLineFeed _bottomLineFeed;
        private readonly SettingsViewModel _settingsViewModel = new SettingsViewModel();
        private List<CardViewModel> _cards;
        private CardViewModel _selectedCard;
        /// <summary>
        /// Holds the pending ticker fetch; every place that schedules a new one cancels this one
        /// first, so only one fetch is ever pending.
        /// </summary>
        private DelayedAction _bottomLineRefreshLoop;
        private string _defaultAssetUri, _soccerAssetUri, _flagsAssetUri;
        private bool _startupError;
        /// <summary>
        /// Set by Refresh and cleared by the ShellFeed setter, so a manual refresh rebuilds the
        /// cards without refetching the ticker or the did-you-know text.
        /// </summary>
        private bool _suppressNonShellFeeds;
        /// <summary>
        /// Read by the ShellFeed and SelectedCard setters and by the ticker callback, so nothing
        /// they create or select starts refreshing while the page is away.
        /// </summary>
        private bool _refreshTimersArePaused;

        #endregion

        #region Methods

        /// <summary>
        /// When performStartupCheck is false the saved feed is applied at once; otherwise it is
        /// applied only after the check's response arrives.
        /// </summary>
        public void Load(bool performStartupCheck)
        {
            // The read yields an object whose Screen is null when nothing has been saved yet,
            // which the next line tests.
            var shellFeed = IsolatedStorageFile.GetUserStoreForApplication().ReadFromIsoStorage<ShellFeed>(Constants.IsoStorageFileName);
            if (shellFeed.Screen == null) // No shell feed in storage
            {
                GetShellFeed();
            }
            else //There is a saved shell feed
            {
                if (performStartupCheck) // startupCheck and use what is on disk if it fails, or a check if it succeeds.
                {
                    WebRequestService.Current.QueueHighPriorityRequest(new Uri(Constants.StartupCheckUri), RequestHelper.Headers,
                        response =>
                        {
                            try
                            {
                                if (!response.HasError)
                                {
                                    var check = JsonHelper.DeserializeJson<StartupCheck>(response.ResponseStream);
                                    // A newer image cache version on the server empties the local
                                    // image directory, so the images are downloaded again.
                                    if (check.ChicletCacheVersionDateTime > App.Settings.LastCurrentChicletCacheVersion)
                                    {
                                        IsolatedStorageFile.GetUserStoreForApplication().PurgeDirectory(Constants.ImageDir);
                                        App.Settings.LastCurrentChicletCacheVersion = check.ChicletCacheVersionDateTime;
                                    }
                                    // LastCurrentShellFeed is stored in UTC by GetShellFeed and
                                    // converted here before the comparison with the server's
                                    // modified time.
                                    if (check.FavoritesModifiedDateTime > App.Settings.LastCurrentShellFeed.ToLocalTime())
                                    {
                                        GetShellFeed(shellFeed);
                                        // Returns before the disk copy is applied; the fresh feed
                                        // sets ShellFeed itself when it arrives, and if that
                                        // request fails the disk copy is applied then.
                                        return;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore
                            }
                            // Reached on a failed check, a thrown exception, or a check that
                            // reports nothing newer; all three show the copy from disk.
                            ShellFeed = shellFeed;
                        });
                }
                else // use what is on disk
                {
                    ShellFeed = shellFeed;
                }
            }
        }

        public void Refresh()
        {
            // Setting the flag before the request lets the ShellFeed setter see it when the new
            // feed arrives.
            _suppressNonShellFeeds = true;
            GetShellFeed();
        }

        /// <summary>
        /// Pause the refresh timers
        /// used when navigating away from the main page
        /// </summary>
        public void PauseRefreshTimers()
        {
            // The flag is set before the cancellations, so a ticker response that arrives now will
            // not schedule another fetch while a feed is loaded.
            _refreshTimersArePaused = true;
            if (_bottomLineRefreshLoop != null)
            {
                _bottomLineRefreshLoop.Cancel();
            }
            if (_selectedCard != null)
            {
                _selectedCard.PauseRefresh();
            }
        }

        public void ResumeRefreshTimers(bool delayRefresh)
        {
            _refreshTimersArePaused = false;
            if (BottomLineFeed != null)
            {
                // The ticker restarts one full interval later instead of refreshing at once, in
                // place of any loop still set.
                if (_bottomLineRefreshLoop != null)
                    _bottomLineRefreshLoop.Cancel();
                _bottomLineRefreshLoop = new DelayedAction(GetBottomLineFeed, TimeSpan.FromSeconds(BottomLineFeed.RefreshInterval));
            }
            if (_selectedCard != null)
            {
                // delayRefresh is passed on to the card, which decides whether it refreshes now or
                // later.
                _selectedCard.ResumeRefresh(delayRefresh);
            }
        }

        #endregion

        #region Properties

        public ShellFeed ShellFeed
        {
            get { return _shellFeed; }
            set
            {
                // Compared by reference, so assigning a newly deserialized feed always rebuilds
                // the cards, even if its content is the same.
                if (value != _shellFeed)
                {
                    _shellFeed = value;
                    RaisePropertyChanged(ShellFeedPropertyName);
                    // Each assignment creates new CardViewModel objects, and the old ones are
                    // dropped. If the timers are paused, the new cards are paused before one is
                    // selected.
                    Cards = ShellFeed.Screen.Cards.Select(card => new CardViewModel(card)).ToList();
                    if (_refreshTimersArePaused)
                    {
                        Cards.ForEach(card => card.PauseRefresh());
                    }
                    // The sport of the card already shown wins over the one saved in settings. For
                    // example, with Soccer shown and a new feed holding Soccer and Tennis cards,
                    // the new Soccer card is selected.
                    var sportToSelect = SelectedCard == null
                                            ? App.Settings.LastCard
                                            : SelectedCard.Card.Title.Sport;
                    // Falls back to the first card when the sport is gone from the new feed. An
                    // empty card list has no card to select, and the card shown stays selected.
                    var cardToSelect = Cards.FirstOrDefault(c => c.Card.Title.Sport == sportToSelect) ?? MyTeamsCard;
                    if (cardToSelect != null)
                        SelectedCard = cardToSelect;
                    if (!_suppressNonShellFeeds)
                    {
                        GetBottomLineFeed();
                        GetNextDidYouKnow();
                    }
                    // Cleared after each feed is applied, so a Refresh skips the extra fetches
                    // once only.
                    _suppressNonShellFeeds = false;
                }
            }
        }

        public BottomLineFeed BottomLineFeed
        {
            get { return _bottomLineFeed; }
            set
            {
                if (value != _bottomLineFeed)
                {
                    _bottomLineFeed = value;
                    RaisePropertyChanged(BottomLineFeedPropertyName);
                }
            }
        }

        public List<CardViewModel> Cards
        {
            get { return _cards; }
            set
            {
                if (value != _cards)
                {
                    _cards = value;
                    RaisePropertyChanged(CardsPropertyName);
                }
            }
        }

        /// <summary>
        /// Switching cards pauses the old card's refresh and resumes the new one. It also restores
        /// the filter and tab last saved for that sport, or sends tracking data for a frame card.
        /// </summary>
        public CardViewModel SelectedCard
        {
            get { return _selectedCard; }
            set
            {
                if (value != _selectedCard)
                {
                    if (_selectedCard != null)
                    {
                        // pause the current card if there is one
                        _selectedCard.PauseRefresh();
                    }
                    _selectedCard = value;
                    if (!_refreshTimersArePaused)
                    {
                        // Skipped while the timers are paused; ResumeRefreshTimers resumes the
                        // selected card later.
                        _selectedCard.ResumeRefresh(false);
                    }
                    // save this in case we load in the last card
                    App.Settings.LastCard = _selectedCard.Card.Title.Sport;

                    if (_selectedCard.Card.NativeView != null)
                    {
                        NativeViewGroupFilter filter = null;
                        if (_selectedCard.Card.NativeView.Groups != null && _selectedCard.Card.NativeView.Groups.Filters != null)
                        {
                            if (_selectedCard.Card.NativeView.Groups.Filters.Count > 0)
                            {
                                // With no saved filter for this sport the first filter is used. A
                                // saved name that no filter has any more gives a null filter. With
                                // no filters at all, filter stays null.
                                if (!App.Settings.LastFilter.ContainsKey(SelectedCard.Card.Title.Sport))
                                {
                                    filter = _selectedCard.Card.NativeView.Groups.Filters.FirstOrDefault();
                                }
                                else
                                {
                                    filter =
                                        _selectedCard.Card.NativeView.Groups.Filters.FirstOrDefault(
                                            x => x.Name == App.Settings.LastFilter[SelectedCard.Card.Title.Sport]);
                                }
                            }
                        }

                        Tab tab;
                        // Tabs are restored in the same way: the first tab when none is saved for
                        // this sport, otherwise the tab whose title matches, or null if none
                        // matches.
                        if (!App.Settings.LastTab.ContainsKey(SelectedCard.Card.Title.Sport))
                        {
                            tab = _selectedCard.Card.NativeView.Tabs.FirstOrDefault();
                        }
                        else
                        {
                            tab = _selectedCard.Card.NativeView.Tabs.FirstOrDefault(
                                x => x.Title == App.Settings.LastTab[SelectedCard.Card.Title.Sport]);
                        }

                        _selectedCard.SelectTabAndFilter(tab, filter);
                    }
                    else // frame
                    {
                        // The hierarchy value is the card's sport in lower case; for example, a
                        // Soccer card sends "soccer".
                        OmnitureHelper.SendTrackingData(new Omniture
                        {
                            PageName = "scores",
                            Account = ShellFeed.Omniture.Account.ToLowerInvariant(),
                            Hier1 = SelectedCard.Card.Title.Sport.ToLowerInvariant()
                        });
                    }

                    RaisePropertyChanged(SelectedCardPropertyName);
                }
            }
        }

        public SettingsViewModel Settings
        {
            get { return _settingsViewModel; }
        }

        /// <summary>
        /// Each asset URI is built from the feed current at its first read and then reused. It is
        /// rebuilt only while the cached string is empty, and BuildAssetUrl always returns text
        /// that contains "/".
        /// </summary>
        public string FlagsAssetUri
        {
            get
            {
                if (string.IsNullOrEmpty(_flagsAssetUri))
                {
                    _flagsAssetUri = BuildAssetUrl(_shellFeed.Assets.FlagsAssets.BaseURL, _shellFeed.Assets.FlagsAssets.Pattern);
                }
                return _flagsAssetUri;
            }
        }

        public string SoccerAssetUri
        {
            get
            {
                if (string.IsNullOrEmpty(_soccerAssetUri))
                {
                    _soccerAssetUri = BuildAssetUrl(_shellFeed.Assets.SoccerAssets.BaseURL, _shellFeed.Assets.SoccerAssets.Pattern); 
                }
                return _soccerAssetUri;
            }
        }

        public string DefaultAssetUri
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultAssetUri))
                {
                    _defaultAssetUri = BuildAssetUrl(_shellFeed.Assets.DefaultAssets.BaseURL, _shellFeed.Assets.DefaultAssets.Pattern);
                }
                return _defaultAssetUri;
            }
        }

        /// <summary>
        /// Returns the first card, or null before any feed has been applied.
        /// </summary>
        public CardViewModel MyTeamsCard
        {
            get
            {
                return Cards == null
                           ? null
                           : Cards.FirstOrDefault();
            }
        }

        public bool StartupError
        {
            get { return _startupError; }
            // Raises the change event on every assignment, even when the value is the same.
            set
            {
                _startupError = value;
                RaisePropertyChanged(StartupErrorPropertyName);
            }
        }

        #endregion

        #region Private Helper Functions

        // async, update default view, retry on non-default view where appropriate
        private void GetShellFeed(ShellFeed savedFeed = null)
        {
            // Runs at high priority. savedFeed is the disk copy that Load passes in, so a failed
            // download can still put something on screen.
            WebRequestService.Current.QueueHighPriorityRequest(new Uri(Constants.ShellFeedUri),
                    RequestHelper.Headers,
                    response =>
                    {
                        try
                        {
                            if (!response.HasError)
                            {
                                // Assigning here runs the whole ShellFeed setter before the
                                // tracking data is sent and the feed is saved.
                                ShellFeed = JsonHelper.DeserializeJson<ShellFeed>(response.ResponseStream);
                                OmnitureHelper.SendTrackingData(ShellFeed.Omniture); // reset tracking data
                                App.Settings.LastCurrentShellFeed = DateTime.UtcNow;
                                // The saved copy is what Load reads at the next start.
                                IsolatedStorageFile.GetUserStoreForApplication().WriteToIsoStorage(Constants.IsoStorageFileName, ShellFeed);
                            }
                            else
                            {
                                HandleShellFeedError(response.ErrorMessage, savedFeed);
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleShellFeedError(ex.Message, savedFeed);
                        }
                    });
        }

        private void HandleShellFeedError(string error, ShellFeed savedFeed)
        {
            // The error is shown only when nothing is on screen yet and no saved feed can be shown
            // instead; a failed refresh keeps the current feed.
            if (ShellFeed == null)
            {
                if (savedFeed != null)
                    ShellFeed = savedFeed;
                else
                    StartupError = true;
            }
        }

        // async, update bottom line feed
        private void GetBottomLineFeed()
        {
            // Called from the ShellFeed setter and by its own DelayedAction, so each tick reads
            // the ticker address of whichever feed is current then.
            WebRequestService.Current.QueueNormalPriorityRequest(ShellFeed.Feeds.BaselineFeed, RequestHelper.Headers, response =>
            {
                if (!response.HasError)
                {
                    try
                    {
                        BottomLineFeed = BottomLineFeed.ParseFeed(response.ResponseStream);
                    }
                    catch (Exception)
                    {

                    }
                }
                // Falls back to 60 seconds when no ticker has loaded yet. A failed fetch keeps the
                // earlier feed and its interval, and the loop is rescheduled so it keeps retrying,
                // unless the timers are paused with a feed loaded: resuming starts it again then.
                var refreshInterval = TimeSpan.FromSeconds(BottomLineFeed == null ? 60 : _bottomLineFeed.RefreshInterval);

                // Each response schedules the next fetch in place of any loop still set, so only
                // one loop runs.
                if (_refreshTimersArePaused && BottomLineFeed != null)
                    return;
                if (_bottomLineRefreshLoop != null)
                    _bottomLineRefreshLoop.Cancel();
                _bottomLineRefreshLoop = new DelayedAction(GetBottomLineFeed, refreshInterval);
            });
        }

        // async, update did you know feed
        private void GetNextDidYouKnow()
        {
            // The fetch is skipped when the feed has no did-you-know address.
            if (ShellFeed != null && ShellFeed.Feeds != null && ShellFeed.Feeds.DykURL != null)
            {
                // Runs at the lowest priority. Only a response that parses updates the stored
                // splash text; a failure keeps the earlier text.
                WebRequestService.Current.QueueLowPriorityRequest(ShellFeed.Feeds.DykURL, RequestHelper.Headers, response =>
                {
                    if (!response.HasError)
                    {
                        try
                        {
                            var feed = JsonHelper.DeserializeJson<DidYouKnowFeed>(response.ResponseStream);
                            App.Settings.DidYouKnow = feed.SplashScreen.DidYouKnow.Text;
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        #endregion

        #region Static Helper Functions

        /// <summary>
        /// Turns a pattern into a format string by putting numbered placeholders where the image
        /// token was. For example, a pattern that splits into "a", "b" and "c" becomes "a{0}b{1}c",
        /// and the result is baseUrl + "/a{0}b{1}c". A pattern with no token is kept as it is.
        /// </summary>
        private static string BuildAssetUrl(string baseUrl, string pattern)
        {
            var parts = pattern.Split(new[] { Constants.ImageToken }, StringSplitOptions.None).ToList();
            for (int j = parts.Count, k = 0; k < j - 1; k++)
            {
                // Each insert lengthens the list by one, so the k-th placeholder goes at 2k+1,
                // between the original parts. The doubled braces produce a literal "{k}".
                parts.Insert(2*k + 1, string.Format("{{{0}}}", k));
            }

            return string.Format("{0}/{1}", baseUrl, string.Join(string.Empty, parts.ToArray()));
        }

        #endregion
    }
}
