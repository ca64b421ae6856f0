/*
 * A templated XAML control that shows one sporting event's broadcast channel, status text and
 * status note. OnApplyTemplate looks up the named template parts and four application-wide
 * brushes, then fills the parts from Event if one is already set. UpdateScore later copies fresh
 * values from another Event into the held one and redraws only the status parts. Subclasses can
 * turn off the channel display through DisplayTv and can build a winner marker with
 * GetWinnerImage. TreeHelpers adds extension methods for walking up the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using NORROVIO.ScoreCenter.Models;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace NORROVIO.ScoreCenter.Controls
{
    public class Chiclet : Control
    {
        /// <summary>
        /// Template parts are null until OnApplyTemplate runs, and a part that is absent or of
        /// another type also stays null because of the "as" casts.
        /// </summary>
        protected Grid root;
        protected Border border;
        protected Image tvImage;
        protected TextBlock tvText;
        protected TextBlock txtStatus;
        protected TextBlock txtStatusNote;

        /// <summary>
        /// Read once from application resources when the template is applied.
        /// </summary>
        protected Brush _subtleBrush;
        protected Brush _normalBrush;
        protected Brush _subtleHighlightBrush;
        protected Brush _accentBrush;

        public Chiclet()
        {
        }

        /// <summary>
        /// Only read in OnApplyTemplate and UpdateScore, so setting it after the template is
        /// applied does not redraw the control by itself.
        /// </summary>
        public Event Event { get; set; }

        public override void OnApplyTemplate()
        {
            root = GetTemplateChild("root") as Grid;
            tvImage = GetTemplateChild("tvImage") as Image;
            tvText = GetTemplateChild("tvText") as TextBlock;
            txtStatus = GetTemplateChild("txtStatus") as TextBlock;
            txtStatusNote = GetTemplateChild("txtStatusNote") as TextBlock;
            border = GetTemplateChild("border") as Border;

            _subtleBrush = Application.Current.Resources["NORROVIOSubtleBrush"] as Brush;
            _normalBrush = Application.Current.Resources[Constants.ForegroundBrush] as Brush;
            _subtleHighlightBrush = Application.Current.Resources[Constants.SubtleHighlightBrush] as Brush;
            _accentBrush = Application.Current.Resources["NORROVIOAccentBrush"] as Brush;
            

            // With no event, the parts keep their template content.
            if (Event != null)
            {
                LoadEventData();
            }
        }

        /// <summary>
        /// True when either team or either side is marked as the winner. Any non-null list is read
        /// at indexes 0 and 1, so it must hold at least two entries.
        /// </summary>
        private bool IsEventFinished()
        {
            return (Event.Teams != null && (Event.Teams[0].IsWinner || Event.Teams[1].IsWinner)) ||
                (Event.Sides != null && (Event.Sides[0].IsWinner || Event.Sides[1].IsWinner));
        }

        private void LoadEventData()
        {
            // The channel is shown only when it is non-empty, the subclass allows it and no winner
            // is known. Known codes map to a bundled logo and any other code is shown as plain
            // text. Otherwise both parts keep the visibility the template gives them.
            if (!string.IsNullOrEmpty(Event.Tv) && DisplayTv && !IsEventFinished())
            {
                if (Event.Tv.Equals(Constants.TvNORROVIO))
                {
                    tvImage.Visibility = Visibility.Visible;
                    tvImage.Source = new BitmapImage(new Uri("/Images/NORROVIO.png", UriKind.Relative));
                }
                else if (Event.Tv.Equals(Constants.TvABC))
                {
                    tvImage.Visibility = Visibility.Visible;
                    tvImage.Source = new BitmapImage(new Uri("/Images/ABC.png", UriKind.Relative));
                }
                else if (Event.Tv.Equals(Constants.TvESP2))
                {
                    tvImage.Visibility = Visibility.Visible;
                    tvImage.Source = new BitmapImage(new Uri("/Images/ESP2.png", UriKind.Relative));
                }
                else if (Event.Tv.Equals(Constants.TvNORROVIO3))
                {
                    tvImage.Visibility = Visibility.Visible;
                    tvImage.Source = new BitmapImage(new Uri("/Images/NORROVIO3.png", UriKind.Relative));
                }
                else if (Event.Tv.Equals(Constants.TvESPU))
                {
                    tvImage.Visibility = Visibility.Visible;
                    tvImage.Source = new BitmapImage(new Uri("/Images/ESPU.png", UriKind.Relative));
                }
                else
                {
                    tvText.Visibility = Visibility.Visible;
                    tvText.Text = Event.Tv;
                }
            }

            SetStatusNote(Event);
            SetStatusBrushes(Event);

            txtStatus.Text = Event.Status;
        }

        /// <summary>
        /// A null or empty note collapses the text block, so it takes no layout space.
        /// </summary>
        private void SetStatusNote(Event e)
        {
            if (!string.IsNullOrEmpty(e.StatusNote))
            {
                txtStatusNote.Text = e.StatusNote;
                txtStatusNote.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtStatusNote.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void SetStatusBrushes(Event e)
        {
            // Live events use the normal foreground brush and all others the subtle brush.
            txtStatus.Foreground = e.Live ? _normalBrush : _subtleBrush;
        }

        /// <summary>
        /// Subclasses override this to suppress the channel display.
        /// </summary>
        protected virtual bool DisplayTv { get { return true; } }

        /// <summary>
        /// Event must already be set and the template applied, since both Event and txtStatus are
        /// used directly. The channel display is not re-evaluated here, so a logo shown before a
        /// winner is known stays visible afterwards.
        /// </summary>
        public virtual void UpdateScore(Event e)
        {
            Event.Status = e.Status;
            Event.StatusNote = e.StatusNote;
            Event.Started = e.Started;
            Event.Live = e.Live;
            Event.RedZone = e.RedZone;

            // Scores, possession and winner flags are copied only when both the update and the
            // held event have teams. Indexes 0 and 1 are used on both.
            if (e.Teams != null && e.Teams.Count > 0 && Event.Teams != null)
            {
                Event.Teams[0].Score = e.Teams[0].Score;
                Event.Teams[1].Score = e.Teams[1].Score;
                Event.Teams[0].HasPossession = e.Teams[0].HasPossession;
                Event.Teams[1].HasPossession = e.Teams[1].HasPossession;
                Event.Teams[0].IsWinner = e.Teams[0].IsWinner;
                Event.Teams[1].IsWinner = e.Teams[1].IsWinner;               
            }

            if (e.Sides != null && e.Sides.Count > 0 && Event.Sides != null)
            {
                Event.Sides[0].LineScore = e.Sides[0].LineScore;
                Event.Sides[1].LineScore = e.Sides[1].LineScore;
            }

            // A null leaderboard in the update keeps the old one rather than clearing it.
            if (e.Leaderboard != null)
            {
                Event.Leaderboard = e.Leaderboard;
            }

            txtStatus.Text = e.Status;

            SetStatusNote(e);
            SetStatusBrushes(e);
        }

        /// <summary>
        /// Each call builds a new Image, because one element can have only one parent and each
        /// winner row needs its own.
        /// </summary>
        protected Image GetWinnerImage()
        {
            return new Image 
            {
                Height = 13,
                Width = 7,
                Stretch = System.Windows.Media.Stretch.None,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(0,11,0,0),
                Source = new BitmapImage(new Uri("/Images/WinnerArrow.png", UriKind.Relative))
            };
        }

    }

    static class TreeHelpers
    {
        /// <summary>
        /// Yields ancestors lazily, nearest first, and never the node itself. The walk stops at the
        /// root or at the first parent that is not a FrameworkElement.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            FrameworkElement parent = node.GetVisualParent();

            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
