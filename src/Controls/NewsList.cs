/*
 * Templated control that shows a NewsFeed in a LongListSelector, with a top story as the list
 * header and the feed's items grouped by section header. Data and ErrorMessage can change before
 * the template is applied. In that case the Data change is skipped and replayed from
 * OnApplyTemplate, and the error text is held in _error until then. Tapping the loading indicator
 * raises RefreshNeeded, and selecting an item opens its link in an InternalWebBrowserTask.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
using Microsoft.Phone.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    public class NewsList : Control
    {
        private const string ListElement = "list";
        private const string LoadingIndicatorElement = "LoadingIndicator";
        
        #region controls

        private LongListSelector list;

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data",
            typeof(NewsFeed), typeof(NewsList), new PropertyMetadata(null, OnDataChanged));

        private LoadingIndicator loadingIndicator;

        #endregion

        /// <summary>
        /// Set at the end of OnApplyTemplate; until then the template parts are null and updates
        /// must be deferred.
        /// </summary>
        bool _templateApplied = false;
        /// <summary>
        /// Holds an error that arrived before the template was applied.
        /// </summary>
        private string _error;

        public event EventHandler RefreshNeeded;

        public NewsList()
        {
            DefaultStyleKey = typeof(NewsList);
        }

        public override void OnApplyTemplate()
        {
            // The template must supply these parts with these exact names and types. Otherwise the
            // `as` casts return null and the next line throws.
            list = GetTemplateChild(ListElement) as LongListSelector;
            list.SelectionChanged += list_SelectionChanged;

            loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
            loadingIndicator.Tap += loadingIndicator_Tap;
            
            // ShowTeamLogo is read only here, and its metadata has no change callback, so setting
            // it after the template is applied does not swap the item template.
            if (ShowTeamLogo)
                list.ItemTemplate = Application.Current.Resources["NewsListItemWithTeamLogoTemplate"] as DataTemplate;
            else
                list.ItemTemplate = Application.Current.Resources["NewsListItemTemplate"] as DataTemplate;

            _templateApplied = true;

            // Replays a Data value that was set before the template existed, since OnDataChanged
            // ignored it.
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

        private void loadingIndicator_Tap(object sender, EventArgs e)
        {
            if (RefreshNeeded != null) RefreshNeeded(this, EventArgs.Empty);
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = list.SelectedItem as NewsFeedItem;
            if (selected == null)
                return ;

            // Clearing the selection lets the same item be tapped again. The SelectionChanged this
            // triggers finds no item and returns early.
            list.SelectedItem = null;

            if (selected.LinkUrl != null)
                OpenLink(selected.LinkUrl);
        }

        private void OpenLink(Uri uri)
        {
            var internalBrowser = new InternalWebBrowserTask
            {
                URL = uri
            };
            internalBrowser.Show();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = d as NewsList;
            // Before the template is applied, the change is dropped here and OnApplyTemplate picks
            // up the current Data.
            if (list._templateApplied)
            {
                list.UpdateData(e.NewValue as NewsFeed);
            }
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = d as NewsList;
            list.SetError(e.NewValue as string);
        }

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage",
            typeof(string), typeof(NewsList), new PropertyMetadata(string.Empty, OnErrorMessageChanged));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ShowTeamLogoProperty = DependencyProperty.Register("ShowTeamLogo",
            typeof (bool), typeof (NewsList), new PropertyMetadata(false));

        public bool ShowTeamLogo
        {
            get { return (bool) GetValue(ShowTeamLogoProperty); }
            set { SetValue(ShowTeamLogoProperty, value); }
        }

        public NewsFeed Data
        {
            get { return (NewsFeed)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// A null feed clears the list and shows the spinner. A feed with no sections changes
        /// nothing. For example, sections [unnamed: top story T, items a, b] and ["Sport": c] give
        /// header T, then group "" holding a and b, then group "Sport" holding c.
        /// </summary>
        public void UpdateData(NewsFeed feed)
        {
            if (feed == null) 
            {
                list.ListHeader = null;
                list.ItemsSource = null;
                loadingIndicator.IsRunning = true;
                return;
            }

            if (feed.Sections != null && feed.Sections.Count > 0)
            {
                // Only the first section is searched for the header story, and only its first top
                // story is used.
                list.ListHeader = feed.Sections[0].Items.Where(i => i.IsTopStory).FirstOrDefault();

                // Top stories are dropped only from unnamed sections; named sections keep theirs.
                // The query is deferred and runs at AddRange.
                var items = feed.Sections.Where(s => string.IsNullOrEmpty(s.HeaderText)).SelectMany(s => s.Items).Where(i => !i.IsTopStory);
                var sections = feed.Sections.Where(s => !string.IsNullOrEmpty(s.HeaderText));

                var itemsInSections = new System.Collections.Generic.List<NewsItemsInSection>();           
                // The unnamed group is always first and is added even when it is empty.
                var itemsInSection = new NewsItemsInSection("");
                itemsInSection.AddRange(items);
                itemsInSections.Add(itemsInSection);

                foreach (var section in sections)
                {
                    itemsInSection = new NewsItemsInSection(section.HeaderText);
                    itemsInSection.AddRange(section.Items);
                    itemsInSections.Add(itemsInSection);
                }   
   
                // The groups are built now, but assigning them to the list and stopping the
                // spinner are queued on the dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    loadingIndicator.IsRunning = false;

                    //Only add margin if header is not set
                    if (list.ListHeader == null)
                    {
                        // A negative top margin pulls the list up when there is no header above
                        // it.
                        list.Margin = new Thickness(0, -20, 0, 0);
                    }
                    else
                    {
                        list.Margin = new Thickness(0);
                    }

                    list.ItemsSource = itemsInSections;
                    // Subscribes for one frame: the handler removes itself on the first Rendering
                    // event, so FadeIn runs once per update.
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                });
            }
        }

        void CompositionTarget_Rendering(object sender, System.EventArgs e)
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            list.FadeIn();
        }

        /// <summary>
        /// Before the template is applied, the message is stored and later shown by
        /// OnApplyTemplate.
        /// </summary>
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
    }
}
