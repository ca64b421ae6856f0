/*
 * Drives the settings screen. It fetches the settings feed from the shell feed's user-preferences
 * URL, records that feed's base URL, and builds each action and branch URI by appending a
 * ContentsItem's OnSelected text to it. Branch feeds form a navigation stack: the branch on screen
 * is pushed before a new one loads and popped to go back, and fetched branches are cached by URI
 * until the settings feed reloads. Only the latest branch request may set BranchFeed. Its id is
 * kept in _currentBranchRequestId under _branchLock and cancelled when it is replaced. Action,
 * toggle, reorder, login and logout requests post to the server and then refresh the shell feed,
 * the settings feed or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.Services;
using NORROVIO.ScoreCenter.Utilities;
using System.Windows;
using System.Threading;
using System.Net;

namespace NORROVIO.ScoreCenter.ViewModels
{
    /// <summary>
    /// View/Model for the settings screen.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        public const string SettingsFeedPropertyName = "SettingsFeed";
        public const string BranchFeedPropertyName = "BranchFeed";
        public const string LoginFeedPropertyName = "LoginFeed";
        public const string LoadingBranchPropertyName = "LoadingBranch";
        public const string SettingsErrorPropertyName = "SettingsError";
        public const string BranchFeedErrorPropertyName = "BranchFeedError";
        public const string LoginFeedErrorPropertyName = "LoginFeedError";


        private SettingsFeed _settingsFeed = null;
        private SettingsFeed _branchFeed = null;
        private LoginFeed _loginFeed = null;

        /// <summary>
        /// When true, the next Load fetches the settings feed even if one is already held. It is
        /// set by Refresh, ExecuteToggle and Reorder.
        /// </summary>
        private bool _needsRefresh = false;
        private bool _loadingBranch;
        private string _settingsError;
        private string _branchFeedError;
        private string _loginFeedError;
        private string _baseUrl;

        /// <summary>
        /// int.MinValue means no branch request is outstanding. Every cancel path checks for this
        /// value before calling CancelRequest and then resets the field to it.
        /// </summary>
        private int _currentBranchRequestId = int.MinValue;
        /// <summary>
        /// Guards the branch request id, the branch cache and the stack pop in
        /// LoadParentBranchFeed. These are touched both by callers and by web request callbacks.
        /// </summary>
        private readonly object _branchLock = new object();
        /// <summary>
        /// Holds the branch feeds shown before the current one. LoadBranchFeed pushes onto it,
        /// LoadParentBranchFeed pops from it, and ClearBranchFeed empties it.
        /// </summary>
        private readonly Stack<SettingsFeed> _branchFeedStack = new Stack<SettingsFeed>();
        /// <summary>
        /// Keyed by the full branch URI. Entries are added when a branch response succeeds, and the
        /// whole cache is cleared each time the settings feed loads successfully.
        /// </summary>
        private readonly Dictionary<Uri, SettingsFeed> _branchFeedCache = new Dictionary<Uri, SettingsFeed>();
        /// <summary>
        /// The URI of the last branch fetched from the network. RefreshBranchFeed reloads it.
        /// </summary>
        private Uri _currentBranchUri;

        public void Load()
        {
            Load(() => { });
        }

        /// <summary>
        /// The callback is called immediately when a settings feed is already held. Otherwise it is
        /// called from the request's completion, whether the request succeeded or failed.
        /// </summary>
        public void Load(Action callback)
        {
            // if we don't have a settings feed, go to web
            if (SettingsFeed == null || _needsRefresh)
                GetSettingsFeeds(callback);
            else
                callback();
            // The flag is cleared as soon as the request is queued, not when it completes. A
            // second Load before the response arrives therefore does not start another fetch
            // unless SettingsFeed is still null.
            _needsRefresh = false;
        }

        public void Refresh()
        {
            _needsRefresh = true;
            Load();
        }

        public void LoadBranchFeed(ContentsItem item)
        {
            // The branch URI is the settings feed's base URL followed directly by OnSelected, so
            // _baseUrl must already be set by a settings feed load.
            LoadBranchFeed(new Uri(_baseUrl + item.OnSelected));
        }

        public void LoadBranchFeed(Uri uri)
        {
            // Gates the display of a branch until the settings feed is known. When _baseUrl is
            // empty, Load starts a settings fetch (or answers at once if a feed is held) and sets
            // the event from its callback. Otherwise the event is set right away.
            ManualResetEvent settingsLoadedEvent = new ManualResetEvent(false);
            if (string.IsNullOrEmpty(_baseUrl))
                Load(() => settingsLoadedEvent.Set());
            else
                settingsLoadedEvent.Set();

            // The branch currently on screen is saved so that LoadParentBranchFeed can return to
            // it.
            if (BranchFeed != null)
                _branchFeedStack.Push(BranchFeed);

            // A branch still loading is cancelled, so its late response can't replace this one.
            lock (_branchLock)
            {
                if (_currentBranchRequestId != int.MinValue)
                {
                    WebRequestService.Current.CancelRequest(_currentBranchRequestId);
                    _currentBranchRequestId = int.MinValue;
                }
            }
            
            // if cached (read under the lock, as the settings feed's response clears the cache)
            SettingsFeed cachedFeed;
            lock (_branchLock)
                _branchFeedCache.TryGetValue(uri, out cachedFeed);
            // A cached branch is shown without a network request. WaitOne blocks the calling
            // thread until the settings load signals, and then the loading flag and error are
            // reset before the feed is swapped in.
            if (cachedFeed != null)
            {
                // we can have a race condition where a user leaves the page before the settings feed gets loaded
                if (settingsLoadedEvent != null) 
                    settingsLoadedEvent.WaitOne();
                
                LoadingBranch = false;
                BranchFeedError = string.Empty;
                BranchFeed = cachedFeed;
            }
            else
            {
                // On a cache miss the event is passed along, and the response callback waits on it
                // instead.
                GetBranchFeed(uri, settingsLoadedEvent);
            }
        }

        public void RefreshBranchFeed()
        {
            // Goes through LoadBranchFeed like any other navigation, so the stack push and the
            // cache lookup apply to this URI as well.
            LoadBranchFeed(_currentBranchUri);
        }

        public void LoadLoginFeed(Uri uri)
        {
            GetLoginFeed(uri);
        }

        public void ExecuteOnSelected(ContentsItem selectedItem)
        {
            ExecuteOnSelected(selectedItem, true);
        }

        public void ExecuteOnSelected(ContentsItem selectedItem, bool refreshOnComplete)
        {
            // SettingsFeed is cleared before posting, so views bound to it empty out. It is
            // refilled only by the GetSettingsFeeds call on success when refreshOnComplete is
            // true.
            Uri postUri = new Uri(_baseUrl + selectedItem.OnSelected);
            SettingsFeed = null;
            WebRequestService.Current.QueueHighPriorityRequest(postUri, RequestHelper.Headers, response => {
                try
                {
                    if (!response.HasError)
                    {
                        // Remove favorites item from last feed filter.
                        if (selectedItem.OnSelected.StartsWith("deleteFavorite"))
                            App.Settings.LastFilter.TryRemoveByValue(selectedItem.TitleLine1);

                        // refresh the settings feed afterwards
                        if (refreshOnComplete)
                        {
                            ShellViewModel.Instance.Refresh();
                            GetSettingsFeeds();
                        }
                    }
                    else
                    {
                        // A failed response leaves SettingsFeed null from the start of the method,
                        // with only this error message set.
                        SettingsError = StringLibrary.MessageUnableToLoad;
                    }
                }
                catch (Exception)
                {
                    SettingsError = StringLibrary.MessageUnableToLoad;
                }
            });
        }

        public void ExecuteToggle(ContentsItem ci, bool value)
        {
            // The toggle state is appended as a query parameter, for example OnSelected followed
            // by "&switch=on" when value is true and "&switch=off" when it is false.
            Uri postUri = new Uri(_baseUrl + ci.OnSelected + "&switch=" + (value ? "on" : "off"));
            WebRequestService.Current.QueueNormalPriorityPostRequest(postUri, RequestHelper.Headers, string.Empty, response => {
                try
                {
                    if (!response.HasError)
                    {
                        ShellViewModel.Instance.Refresh();
                        // The settings feed is not fetched again here. It is only marked stale, so
                        // the next Load fetches it.
                        _needsRefresh = true;
                    }
                }
                catch (Exception)
                { // catch for safety
                }
            });
        }

        public bool BranchFeedHasParent()
        {
            // Lets callers check that LoadParentBranchFeed has something to pop.
            return _branchFeedStack.Any();
        }

        public void LoadParentBranchFeed()
        {
            lock (_branchLock)
            {
                // cancel the outstanding request, if any
                if (_currentBranchRequestId != int.MinValue)
                {
                    WebRequestService.Current.CancelRequest(_currentBranchRequestId);
                    _currentBranchRequestId = int.MinValue;
                }
                LoadingBranch = false;
                BranchFeedError = string.Empty;
                // Stack.Pop throws InvalidOperationException when the stack is empty, so this is
                // only valid after BranchFeedHasParent returns true.
                BranchFeed = _branchFeedStack.Pop();
            }
        }

        public void ClearBranchFeed()
        {
            // we have to stop the current download first, or else it might restore the feed
            lock (_branchLock)
            {
                // Clearing happens under the lock, together with cancelling the request. A
                // response that is already waiting on the lock then sees a changed request id and
                // does not restore a branch.
                BranchFeed = null;
                _branchFeedStack.Clear();
                if (_currentBranchRequestId != int.MinValue)
                {
                    WebRequestService.Current.CancelRequest(_currentBranchRequestId);
                    _currentBranchRequestId = int.MinValue;
                }
            }
        }

        public void Login(string username, string password, Action<bool> onComplete)
        {
            // When no login feed has been loaded, the method returns without calling onComplete.
            if (LoginFeed == null)
                return;

            Dictionary<string, string> postParameters = new Dictionary<string, string> {
                { "username", username },
                { "password", password },
                { "action", "login" }
            };
            // The post goes to the first login feed entry with a non-empty LoginUrl. First throws
            // if there is none, and it does so outside the callback's try block, so the exception
            // reaches the caller.
            Uri postUri = new Uri(LoginFeed.First(x => !string.IsNullOrEmpty(x.LoginUrl)).LoginUrl, UriKind.Absolute);
            WebRequestService.Current.QueueNormalPriorityPostRequest(postUri, RequestHelper.Headers, postParameters, response => {
                bool success = true;
                try
                {
                    if (response.HasError)
                    {
                        success = false;
                        Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageSignInFailed));
                    }
                    else
                    {
                        var results = JsonHelper.DeserializeJson<List<LoginResponse>>(response.ResponseStream);
                        // The login status is read from the second element of the response list,
                        // and only the exact text "success" counts as signed in.
                        if (results[1].LoginStatus != "success")
                        {
                            success = false;
                            Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageInvalidUsernameOrPassword));
                        }
                        else
                        {
                            // After a successful login the shell is refreshed and the settings
                            // feed is dropped and fetched again, so the screen reflects the
                            // signed-in user.
                            ShellViewModel.Instance.Refresh();
                            SettingsFeed = null;
                            Load();
                        }
                    }
                }
                catch (Exception)
                {
                    success = false;
                    Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageSignInFailed));
                }

                // Runs on the request callback, after any failure message has been queued to the
                // dispatcher, so onComplete can run before that message box shows.
                onComplete(success);
            });
        }

        public void Logout(Action<bool> onComplete)
        {
            if (LoginFeed == null)
                return;

            Dictionary<string, string> postParameters = new Dictionary<string, string> {
                { "action", "logout" }
            };
            Uri postUri = new Uri(LoginFeed.First(x => !string.IsNullOrEmpty(x.LoginUrl)).LoginUrl, UriKind.Absolute);
            WebRequestService.Current.QueueNormalPriorityPostRequest(postUri, RequestHelper.Headers, postParameters, response => {
                bool success = true;
                try
                {
                    if (!response.HasError) 
                    {
                        // As with login, a successful logout refreshes the shell and reloads the
                        // settings feed from scratch.
                        ShellViewModel.Instance.Refresh();
                        SettingsFeed = null;
                        Load();
                    }
                    else
                    {
                        success = false;
                        Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageSignOutFailed));
                    }
                }
                catch (Exception)
                {
                    success = false;
                    Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageSignOutFailed));
                }

                onComplete(success);
            });
        }

        public void Reorder(List<ContentsItem> items)
        {
            // With no items there is nothing to reorder, and no request is sent.
            if (items.Count == 0)
                return;

            // The first item alone decides the parameter name. An OnSelected containing
            // "type=team" sends reorderedTeamAbbrev, and anything else sends reorderedSportAbbrev,
            // so the list is expected to hold one kind of item.
            var isSportItem = !items[0].OnSelected.Contains("type=team");

            WebRequestService.Current.QueueNormalPriorityPostRequest(new Uri(SettingsFeed.SettingsScreenFeed.BaseURL + SettingsFeed.SettingsScreenFeed.SortURL), 
                RequestHelper.Headers, 
                new Dictionary<string, string> {{ isSportItem ? "reorderedSportAbbrev" : "reorderedTeamAbbrev", BuildFavoriteOrderingParam(items) }}, 
                response => {
                    try
                    {
                        if (!response.HasError)
                        {
                            // Done. Force app to reload on Settings preview refreshes.
                            ShellViewModel.Instance.Refresh();
                            // The settings feed is only marked stale here, so the new order
                            // appears the next time Load runs.
                            _needsRefresh = true;
                        }
                    }
                    catch (Exception)
                    { // catch for safety
                    }
                }
            );
        }

        /// <summary>
        /// Builds the order string from each item's query text. For example,
        /// "sportAbbrev=abc&amp;objectId=7" gives "abc:7", and an empty objectId gives just "abc".
        /// Items are joined with '-', so two such items give "abc:7-abc". First throws if an item
        /// lacks either parameter.
        /// </summary>
        private static string BuildFavoriteOrderingParam(IEnumerable<ContentsItem> items)
        {
            return string.Join("-", items.Select(t => {
                // Parse objectId and sportAbbrev.
                var @params = t.OnSelected.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                var sportParam = @params.First(p => p.StartsWith("sportAbbrev="));
                var sportAbbrev = sportParam.Substring(sportParam.IndexOf('=') + 1);
                var objectIdParam = @params.First(p => p.StartsWith("objectId="));
                var objectId = objectIdParam.Substring(objectIdParam.IndexOf('=') + 1);

                return sportAbbrev + (string.IsNullOrEmpty(objectId) ? string.Empty : ":" + objectId);
            }).ToArray());
        }

        private void GetSettingsFeeds()
        {
            GetSettingsFeeds(() => { });
        }

        private void GetSettingsFeeds(Action onComplete)
        {
            SettingsError = string.Empty;
            // The URL comes from the shell feed, so ShellViewModel.Instance.ShellFeed must already
            // be loaded before the settings feed can be requested.
            WebRequestService.Current.QueueNormalPriorityRequest(ShellViewModel.Instance.ShellFeed.Feeds.SettingsUserPreferences, RequestHelper.Headers, response => {
                try
                {
                    if (!response.HasError)
                    {
                        // Branches cached under the previous settings feed are dropped before the
                        // new one is published. Later branch loads then fetch fresh copies.
                        lock (_branchLock)
                            _branchFeedCache.Clear();
                        SettingsFeed = JsonHelper.DeserializeJson<SettingsFeed>(response.ResponseStream);
                        // Every OnSelected-based URI built afterwards depends on this base URL,
                        // including the ones in LoadBranchFeed, ExecuteOnSelected and
                        // ExecuteToggle.
                        _baseUrl = SettingsFeed.SettingsScreenFeed.BaseURL;
                        OmnitureHelper.SendTrackingData(SettingsFeed.SettingsScreenFeed.Omniture);
                    }
                    else
                        SettingsError = StringLibrary.MessageUnableToLoad;
                }
                catch (Exception)
                {
                    SettingsError = StringLibrary.MessageUnableToLoad;
                }

                // Called after both success and failure, which guarantees that a
                // settingsLoadedEvent passed in through Load is released.
                onComplete();
            } );
        }

        private void GetBranchFeed(Uri uri, ManualResetEvent settingsLoadedEvent)
        {
            LoadingBranch = true;
            BranchFeedError = string.Empty;
            // The previous branch is cleared, and the loading flag is raised before the request is
            // queued.
            BranchFeed = null;
            _currentBranchUri = uri;
            // we keep track of only the latest branch request at any given time
            // so that if someone repeatedly hits the server it will cancel the old request
            int requestId = int.MinValue;
            // The lambda captures the local requestId, so it sees the id returned by the queue
            // call and can later compare it with the field to tell whether it is still the current
            // request.
            _currentBranchRequestId = requestId = WebRequestService.Current.QueueNormalPriorityRequest(uri, RequestHelper.Headers, response => {
                try
                {
                    // we can have a race condition where a user leaves the page before the settings feed gets loaded
                    if (settingsLoadedEvent != null) 
                        settingsLoadedEvent.WaitOne();
                    
                    lock (_branchLock)
                    {
                        // A request that was cancelled or replaced no longer owns the branch shown.
                        if (requestId != _currentBranchRequestId)
                            return;
                        // The id is reset before the outcome is handled, so later cancel calls do
                        // not target a request that has already finished.
                        _currentBranchRequestId = int.MinValue;

                        if (!response.HasError)
                        {
                            var feed = JsonHelper.DeserializeJson<SettingsFeed>(response.ResponseStream);
                            // The new branch is cached under the exact URI it was fetched with, so
                            // a later LoadBranchFeed with the same URI skips the network.
                            _branchFeedCache.AddOrUpdate(uri, feed);
                            OmnitureHelper.SendTrackingData(feed.SettingsScreenFeed.Omniture);
                            LoadingBranch = false;
                            BranchFeedError = string.Empty;
                            BranchFeed = feed;
                        }
                        else
                        {
                            // don't set the error message if the cancel exception occurred
                            if (response.WebExceptionStatusCode == WebExceptionStatus.RequestCanceled)
                                LoadingBranch = false;
                            else
                            {
                                // set loading to true to keep the message visible
                                LoadingBranch = true;
                                BranchFeedError = StringLibrary.MessageUnableToLoad;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // set loading to true to keep the message visible
                    LoadingBranch = true;
                    // Any exception, including one raised while deserializing, ends in the same
                    // visible error state as a failed response.
                    BranchFeedError = StringLibrary.MessageUnableToLoad;
                }
            });
        }

        private void GetLoginFeed(Uri uri)
        {
            LoginFeedError = string.Empty;
            WebRequestService.Current.QueueNormalPriorityRequest(uri, RequestHelper.Headers, response => {
                try
                {
                    if (!response.HasError)
                    {
                        LoginFeed = JsonHelper.DeserializeJson<LoginFeed>(response.ResponseStream);
                        // Tracking data is sent from the first login entry that carries a non-null
                        // Omniture value.
                        OmnitureHelper.SendTrackingData(LoginFeed.Select(x => x.Omniture).FirstOrDefault(x => x != null));
                    }
                    else
                        LoginFeedError = StringLibrary.MessageUnableToLoad;
                }
                catch (Exception)
                {
                    LoginFeedError = StringLibrary.MessageUnableToLoad;
                }
            } );
        }

        /// <summary>
        /// Gets / sets the settings feed.
        /// </summary>
        public SettingsFeed SettingsFeed
        {
            get
            {
                return _settingsFeed;
            }
            set
            {
                // Compared by reference, so assigning the same feed instance again raises no
                // change notification.
                if (_settingsFeed != value)
                {
                    _settingsFeed = value;
                    RaisePropertyChanged(SettingsFeedPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets / sets the branch feed.
        /// </summary>
        public SettingsFeed BranchFeed
        {
            get
            {
                return _branchFeed;
            }
            set
            {
                if (_branchFeed != value)
                {
                    _branchFeed = value;
                    RaisePropertyChanged(BranchFeedPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets / sets the login feed.
        /// </summary>
        public LoginFeed LoginFeed
        {
            get
            {
                return _loginFeed;
            }
            set
            {
                if (_loginFeed != value)
                {
                    _loginFeed = value;
                    RaisePropertyChanged(LoginFeedPropertyName);
                }
            }
        }

        public string SettingsError
        {
            get
            {
                return _settingsError;
            }
            set
            {
                // Setting an error that is equal to the current one does not notify. Errors are
                // cleared by assigning string.Empty, so views see a change only when the text
                // actually differs.
                if (value != _settingsError)
                {
                    _settingsError = value;
                    RaisePropertyChanged(SettingsErrorPropertyName);
                }
            }
        }

        public string BranchFeedError
        {
            get
            {
                return _branchFeedError;
            }
            set
            {
                if (value != _branchFeedError)
                {
                    _branchFeedError = value;
                    RaisePropertyChanged(BranchFeedErrorPropertyName);
                }
            }
        }

        public string LoginFeedError
        {
            get
            {
                return _loginFeedError;
            }
            set
            {
                if (value != _loginFeedError)
                {
                    _loginFeedError = value;
                    RaisePropertyChanged(LoginFeedErrorPropertyName);
                }
            }
        }

        /// <summary>
        /// True while a branch is loading, and also kept true after a failure so that the error
        /// message stays visible.
        /// </summary>
        public bool LoadingBranch
        {
            get
            {
                return _loadingBranch;
            }
            set
            {
                if (value != _loadingBranch)
                {
                    _loadingBranch = value;
                    RaisePropertyChanged(LoadingBranchPropertyName);
                }
            }
        }
    }
}
