/*
 * Rotates through a BottomLineFeed's items in two template text blocks, showing one item per
 * five-second tick of an IntervalTimer. Setting Data goes back to the first item and shows it. It
 * also starts the timer if the timer is stopped and the new feed is not null. Each tick is queued
 * on the dispatcher and moves to the next item. Nothing is written until OnApplyTemplate has found
 * the text blocks, and OnApplyTemplate then shows the current item. Pause and Resume pass straight
 * to the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;

namespace NORROVIO.ScoreCenter.Controls
{
    /// <summary>
    /// The bottom line: shows the feed's items one at a time, moving on every few seconds, and
    /// stops moving while paused.
    /// </summary>
    public class BottomLineTicker : Control
    {
        private const string SportElement = "txtSport";
        private const string TextElement = "txtText";
        private static readonly TimeSpan ItemInterval = TimeSpan.FromSeconds(5);

        private readonly IntervalTimer _timer;
        private TextBlock txtSport;
        private TextBlock txtText;
        /// <summary>
        /// Only ever grows while one feed is shown; ShowItem wraps it with the item count, so index
        /// 7 over 3 items shows item 1.
        /// </summary>
        private int _index;

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(BottomLineFeed), typeof(BottomLineTicker), new PropertyMetadata(null, OnDataChanged));

        public BottomLineFeed Data
        {
            get { return (BottomLineFeed)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public BottomLineTicker()
        {
            DefaultStyleKey = typeof(BottomLineTicker);
            // The tick is queued on the dispatcher so that ShowNext writes the text blocks on the
            // UI thread.
            _timer = new IntervalTimer(state => Dispatcher.BeginInvoke(ShowNext)) { Interval = ItemInterval };
        }

        public override void OnApplyTemplate()
        {
            txtSport = GetTemplateChild(SportElement) as TextBlock;
            txtText = GetTemplateChild(TextElement) as TextBlock;
            ShowItem();
        }

        public void Pause()
        {
            _timer.Pause();
        }

        public void Resume()
        {
            _timer.Resume();
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ticker = d as BottomLineTicker;
            // A new feed starts again from its first item.
            ticker._index = 0;
            ticker.ShowItem();

            // Setting Data to null does not stop a running timer; later ticks find no items and
            // show empty text.
            if (ticker._timer.IsStopped && e.NewValue != null)
            {
                ticker._timer.Start();
            }
        }

        private void ShowNext()
        {
            _index++;
            ShowItem();
        }

        private void ShowItem()
        {
            if (txtText == null)
            {
                return;
            }

            if (Data == null || Data.Items.Count == 0)
            {
                txtSport.Text = string.Empty;
                txtText.Text = string.Empty;
                return;
            }

            var item = Data.Items[_index % Data.Items.Count];
            txtSport.Text = item.Sport.ToUpper();
            txtText.Text = item.Text;
        }
    }
}
