/*
 * Templated control that lists a TwitterFeed and opens a tapped item's URL in an in-app browser.
 * Data and ErrorMessage changes that come before the template is applied are held, Data in its
 * property and the error in _error. OnApplyTemplate then replays them. While Data is null the
 * loading indicator runs; once data is set, the indicator stops after the next rendered frame,
 * when the list fades in. Tapping the indicator raises RefreshNeeded so the owner can reload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;

namespace NORROVIO.ScoreCenter.Controls
{
    public class TwitterList : Control
    {
        private const string ListElement = "list";
        private const string LoadingIndicatorElement = "LoadingIndicator";

        public event EventHandler RefreshNeeded;

        private ListBox list;
        private LoadingIndicator loadingIndicator;
        /// <summary>
        /// Holds an error set before the template existed. It is emptied once OnApplyTemplate has
        /// applied it.
        /// </summary>
        private string _error;
        private bool _templateApplied;

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(TwitterFeed), typeof(TwitterList), new PropertyMetadata(OnDataChanged));

        public TwitterFeed Data
        {
            get { return (TwitterFeed) GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof (string), typeof (TwitterList), new PropertyMetadata(string.Empty, OnErrorMessageChanged));

        public string ErrorMessage
        {
            get { return (string) GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public TwitterList()
        {
            DefaultStyleKey = typeof (TwitterList);
        }
                
        public override void OnApplyTemplate()
        {
            list = (ListBox) GetTemplateChild(ListElement);
            list.SelectionChanged += list_SelectionChanged;

            loadingIndicator = (LoadingIndicator) GetTemplateChild(LoadingIndicatorElement);
            loadingIndicator.Tap += loadingIndicator_Tap;

            _templateApplied = true;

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

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var feedItem = list.SelectedItem as TwitterFeedItem;
            if (feedItem == null || string.IsNullOrEmpty(feedItem.Url))
                return;

            // Clearing the selection lets the same item be tapped again. The SelectionChanged
            // event this raises finds no selected item and returns early.
            list.SelectedItem = null;
            
            var task = new Common.InternalWebBrowserTask { URL = new Uri(feedItem.Url) };
            task.Show();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TwitterList twitterList = d as TwitterList;
            // Before the template exists, list and loadingIndicator are still null. The value is
            // therefore left in the property for OnApplyTemplate to apply.
            if (twitterList._templateApplied)
            {
                twitterList.UpdateData(e.NewValue as TwitterFeed);
            }
        }

        public void UpdateData(TwitterFeed feed)
        {
            // A null feed empties the list and restarts the indicator, so the control shows its
            // loading state again.
            if (feed == null)
            {
                list.ItemsSource = null;
                loadingIndicator.IsRunning = true;
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    list.ItemsSource = feed.Content;
                    // The handler is attached after ItemsSource is set. The fade-in and the
                    // indicator stop then run on the first frame rendered with the new items.
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                });
            }
        }

        static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TwitterList).SetError((e.NewValue as string));
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unsubscribing first makes this run once for each non-null UpdateData call.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            list.FadeIn();
            loadingIndicator.IsRunning = false;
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
    }
}
