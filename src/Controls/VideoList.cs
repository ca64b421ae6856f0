using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
 
namespace NORROVIO.ScoreCenter.Controls
{
    public class VideoList : Control
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(
               "Data",
               typeof(VideoFeed),
               typeof(VideoList),
               new PropertyMetadata(null, OnDataChanged));

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(
               "ErrorMessage",
               typeof(string),
               typeof(VideoList),
               new PropertyMetadata(string.Empty, OnErrorMessageChanged));

        private const string LoadingIndicatorElement = "LoadingIndicator";
        private const string ListElement = "list";
        private EventHandler refreshNeeded;
        private ListBox list;
        private LoadingIndicator loadingIndicator;

        public event EventHandler RefreshNeeded
        {
            add
            {
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // value it was built from, otherwise the loop retries with the newer value.
                var eventHandler = refreshNeeded;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref refreshNeeded, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                var eventHandler = refreshNeeded;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref refreshNeeded, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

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
        private string _error;
        private bool _templateApplied;

        public VideoList()
        {
            DefaultStyleKey = typeof(VideoList);
        }

        public override void OnApplyTemplate()
        {
            list = GetTemplateChild(ListElement) as ListBox;
            list.SelectionChanged += list_SelectionChanged;
            loadingIndicator = GetTemplateChild(LoadingIndicatorElement) as LoadingIndicator;
            loadingIndicator.Tap += loadingIndicator_Tap;
            // Set before UpdateData and SetError below, because both only touch the template parts
            // once this flag is true.
            _templateApplied = true;
            if (Data != null)
            {
                UpdateData(Data);
            }
            // An error set before the template was applied was parked in _error; it is pushed to
            // the indicator here and then cleared.
            if (!string.IsNullOrEmpty(_error))
            {
                SetError(_error);
                _error = string.Empty;
            }
        }

        private void loadingIndicator_Tap(object sender, EventArgs e)
        {
            if (refreshNeeded != null)
            {
                refreshNeeded(this, EventArgs.Empty);
            }
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Video video;
            video = list.SelectedItem as Video;
            if (video == null)
                return;
            // Clearing the selection means tapping the same clip again raises SelectionChanged
            // once more; the null check above ignores the event this clear raises.
            list.SelectedItem = null;
            InternalMediaPlayerTask ms = new InternalMediaPlayerTask { URL = video.VideoUrl };
            ms.Show();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoList header = d as VideoList;
            // Before the template is applied there is no list to fill; OnApplyTemplate picks up
            // the current Data instead.
            if (header._templateApplied)
            {
                header.UpdateData(e.NewValue as VideoFeed);
            }
        }

        public void UpdateData(VideoFeed feed)
        {
            // A null feed empties the list and shows the loading indicator again.
            if (feed == null)
            {
                list.ItemsSource = null;
                loadingIndicator.IsRunning = true;
                return;
            }
            // Deferred to the dispatcher so the items source is set on the UI thread after the
            // current work finishes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                list.ItemsSource = feed.Videos;
                // The fade-in waits for the next rendered frame, so the indicator keeps running
                // until the list has been drawn.
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }));
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VideoList).SetError(e.NewValue as string);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unhooked first so the fade runs once per data update, not on every frame.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            list.FadeIn();
            loadingIndicator.IsRunning = false;
        }

        /// <summary>
        /// Stores the message until the template exists, since the indicator that shows it comes
        /// from the template.
        /// </summary>
        private void SetError(string error)
        {
            if (_templateApplied)
            {
                loadingIndicator.ErrorMessage = error;
                return;
            }
            _error = error;
        }
    }
}
