/*
 * A templated control shows a video feed in a list box, with a loading indicator that also shows
 * errors and triggers refreshes. Data and error values can arrive before the template is applied,
 * and OnApplyTemplate replays them once it has found the template parts. Setting a feed binds the
 * list on the dispatcher, then waits for the next rendered frame to fade the list in and stop the
 * indicator. Selecting a video clears the selection and plays the video's URL in a media player
 * task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
 
namespace NORROVIO.ScoreCenter.Controls
{
    public class VideoList : Control
    {
        /// <summary>
        /// Changes go through OnDataChanged, which ignores them until the template exists;
        /// OnApplyTemplate then reads the current value.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(
               "Data",
               typeof(VideoFeed),
               typeof(VideoList),
               new PropertyMetadata(null, OnDataChanged));

        /// <summary>
        /// Unlike Data, an error set before the template is applied is kept in _error by SetError.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(
               "ErrorMessage",
               typeof(string),
               typeof(VideoList),
               new PropertyMetadata(string.Empty, OnErrorMessageChanged));

        private const string LoadingIndicatorElement = "LoadingIndicator";
        private const string ListElement = "list";
        private ListBox list;
        private LoadingIndicator loadingIndicator;

        public event EventHandler RefreshNeeded;

        public VideoFeed Data
        {
            get { return GetValue(DataProperty) as VideoFeed; }
            set { SetValue(DataProperty, value); }
        }

        public string ErrorMessage
        {
            get { return GetValue(ErrorMessageProperty) as String; }
            set { SetValue(ErrorMessageProperty, value); }
        }
        /// <summary>
        /// Holds an error that arrived before the template parts existed, so OnApplyTemplate can
        /// show it and then clear it.
        /// </summary>
        private string _error;
        private bool _templateApplied;

        public VideoList()
        {
            DefaultStyleKey = typeof(VideoList);
        }

        public override void OnApplyTemplate()
        {
            // The template must supply a ListBox named "list" and a LoadingIndicator named
            // "LoadingIndicator", because the subscriptions below dereference both.
            list = GetTemplateChild(ListElement) as ListBox;
            list.SelectionChanged += list_SelectionChanged;
            loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
            loadingIndicator.Tap += loadingIndicator_Tap;
            // This is set before the replay so that UpdateData and SetError act on the parts
            // instead of deferring again.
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

        private void loadingIndicator_Tap(object sender, EventArgs e)
        {
            // Tapping the indicator asks the owner to reload the feed.
            if (RefreshNeeded != null)
            {
                RefreshNeeded(this, EventArgs.Empty);
            }
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Video video = list.SelectedItem as Video;
            if (video == null)
                return;
            // Clearing the selection lets the same video be tapped again, and the SelectionChanged
            // this raises returns early on the null item.
            list.SelectedItem = null;
            InternalMediaPlayerTask player = new InternalMediaPlayerTask { URL = video.VideoUrl };
            player.Show();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoList videoList = d as VideoList;
            if (videoList._templateApplied)
            {
                videoList.UpdateData(e.NewValue as VideoFeed);
            }
        }

        public void UpdateData(VideoFeed feed)
        {
            // A null feed empties the list and returns the control to its loading state.
            if (feed == null)
            {
                list.ItemsSource = null;
                loadingIndicator.IsRunning = true;
                return;
            }
            // The Rendering hook waits until a frame with the new items is drawn before the fade
            // starts.
            Dispatcher.BeginInvoke(() =>
            {
                list.ItemsSource = feed.Videos;
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            });
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VideoList).SetError(e.NewValue as string);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unsubscribing first makes the fade and indicator stop run once per feed.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            list.FadeIn();
            loadingIndicator.IsRunning = false;
        }

        private void SetError(string error)
        {
            // Before the template exists, the error is kept for OnApplyTemplate.
            if (_templateApplied)
            {
                loadingIndicator.ErrorMessage = error;
                return;
            }
            _error = error;
        }
    }
}
