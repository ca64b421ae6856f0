/*
 * Shows a two-team event with logos, names, rankings, records or scores, a possession marker,
 * series text, a winner mark and a red-zone border colour. OnApplyTemplate collects the named
 * template parts and fills them in if Event is already set, and UpdateScore refreshes scores,
 * winner and border as the event changes. Teams[0] and Teams[1] are read throughout, so each event
 * shown needs at least two teams. The _hasStarted and _hasWinner flags last for the control's
 * lifetime, so the record-to-score restyling and the winner mark each happen at most once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;

namespace NORROVIO.ScoreCenter.Controls
{
    public class GridChiclet : Chiclet
    {
        private Image imgTeam1;
        private Image imgTeam2;
        private TextBlock txtTeam1Ranking;
        private TextBlock txtTeam2Ranking;
        private TextBlock txtTeam1Name;
        private TextBlock txtTeam2Name;
        private TextBlock txtTeam1Score;
        private TextBlock txtTeam2Score;
        private TextBlock txtTeam1Possession;
        private TextBlock txtTeam2Possession;
        private TextBlock txtSeries;
        /// <summary>
        /// Set once a started event has been shown, so UpdateScore restyles the score text from
        /// records to scores only the first time.
        /// </summary>
        private bool _hasStarted;
        private bool _hasWinner;

        /// <summary>
        /// Shared by all instances: no top offset while scores are shown, and 7 from the top while
        /// the smaller record text is shown.
        /// </summary>
        private static Thickness _normalMargin = new Thickness(0, 0, 0, 0);
        private static Thickness _smallMargin = new Thickness(0, 7, 0, 0);

        public bool IsFull { get; set; }

        /// <summary>
        /// Set if a favorite sport so we can highlight
        /// </summary>
        public bool IsFavorite { get; set; }

        public GridChiclet()
        {
            DefaultStyleKey = typeof(GridChiclet);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            imgTeam1 = GetTemplateChild("imgTeam1") as Image;
            imgTeam2 = GetTemplateChild("imgTeam2") as Image;
            txtTeam1Name = GetTemplateChild("txtTeam1Name") as TextBlock;
            txtTeam2Name = GetTemplateChild("txtTeam2Name") as TextBlock;
            txtTeam1Score = GetTemplateChild("txtTeam1Score") as TextBlock;
            txtTeam2Score = GetTemplateChild("txtTeam2Score") as TextBlock;
            txtTeam1Ranking = GetTemplateChild("txtTeam1Ranking") as TextBlock;
            txtTeam2Ranking = GetTemplateChild("txtTeam2Ranking") as TextBlock;
            txtTeam1Possession = GetTemplateChild("txtTeam1Possession") as TextBlock;
            txtTeam2Possession = GetTemplateChild("txtTeam2Possession") as TextBlock;
            txtSeries = GetTemplateChild("txtSeries") as TextBlock;

            if (Event != null)
            {
                LoadEventData();
            }
        }
        
        private void LoadEventData()
        {
            // The favourite highlight is turned off while MyTeamsCard is the selected card.
            // Otherwise a favourite gets the subtle highlight background and any other event gets
            // none.
            if (IsFavorite && ShellViewModel.Instance.SelectedCard != ShellViewModel.Instance.MyTeamsCard)
            {
                border.Background = _subtleHighlightBrush;
            }
            else
            {
                border.Background = null;
            }
            
            txtSeries.Text = Event.Series;

            if (!IsFull)
            {
                txtTeam1Name.Text = Event.Teams[0].Abbreviation;
                txtTeam2Name.Text = Event.Teams[1].Abbreviation;
            }
            else
            {
                txtTeam1Name.Text = Event.Teams[0].Name;
                txtTeam2Name.Text = Event.Teams[1].Name;
            }

            // Sports listed in NCAASports share one asset folder name, SportNCAA; any other sport
            // uses its own abbreviation when the logo URI is formatted.
            var leaguename = Constants.NCAASports.Contains(Event.SportAbbreviation) ? Constants.SportNCAA : Event.SportAbbreviation;

            // Set logos
            if (!String.IsNullOrEmpty(Event.Teams[0].Logo))
            {
                var imageSrc1 = string.Format(ShellViewModel.Instance.DefaultAssetUri, leaguename, Event.Teams[0].Logo);
                // The callbacks are registered before the source is set. The opened callback
                // carries the team index, so OnImageOpened can look up that team's NeedsBackground
                // flag.
                ImageCache.SetOnImageFailed(imgTeam1, OnImageFailed);
                ImageCache.SetOnImageOpened(imgTeam1, i => OnImageOpened(i, 0));
                ImageCache.SetUriSource(imgTeam1, new Uri(imageSrc1, UriKind.Absolute));
            }
            else
            {
                imgTeam1.Visibility = Visibility.Collapsed;
            }

            if (!String.IsNullOrEmpty(Event.Teams[1].Logo))
            {
                var imageSrc2 = string.Format(ShellViewModel.Instance.DefaultAssetUri, leaguename, Event.Teams[1].Logo);
                ImageCache.SetOnImageFailed(imgTeam2, OnImageFailed);
                ImageCache.SetOnImageOpened(imgTeam2, i => OnImageOpened(i, 1));
                ImageCache.SetUriSource(imgTeam2, new Uri(imageSrc2, UriKind.Absolute));
            }
            else
            {
                imgTeam2.Visibility = Visibility.Collapsed;
            }

            // Before the start, the score boxes show each team's record in the smaller 18.667 font
            // with the small margin; UpdateScore later switches them to the larger score style.
            if (!Event.Started) // Not started, set records
            {
                txtTeam1Score.Text = Event.Teams[0].Record;
                txtTeam2Score.Text = Event.Teams[1].Record;
                txtTeam1Score.FontSize = 18.667;
                txtTeam2Score.FontSize = 18.667;
                txtTeam1Score.Margin = _smallMargin;
                txtTeam2Score.Margin = _smallMargin;
            }
            else
            {
                _hasStarted = true;
                SetScores(Event);
            }

            SetRanking(txtTeam1Ranking, Event.Teams[0].Ranking);
            SetRanking(txtTeam2Ranking, Event.Teams[1].Ranking);
            SetWinner(Event);
            SetRedZone(Event);
        }

        private void OnImageFailed(Image image)
        {
            image.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when a logo finishes loading. A team flagged NeedsBackground first gets a pale
        /// backing square behind its logo, and then the image is made visible and faded in.
        /// </summary>
        private void OnImageOpened(Image image, int teamIndex)
        {
            if (Event.Teams[teamIndex].NeedsBackground)
            {
                AddLogoBackground(teamIndex);
            }

            image.Opacity = 1;
            image.FadeIn(350, 1);
        }

        /// <summary>
        /// Team 0's logo row is 1 and team 1's is 3 (TEAM_OFFSET), both in column 1. The 43 by 43
        /// white square at 80% opacity is inserted at index 0 of root's children, so it draws
        /// beneath the later children in that cell.
        /// </summary>
        private void AddLogoBackground(int teamIndex)
        {
            const int TEAM_OFFSET = 3; 

            int topRow = 1;
            if (teamIndex == 1)
            {
                topRow = TEAM_OFFSET;
            }

            Rectangle rect = new Rectangle
            {
                Height = 43,
                Width = 43,
                HorizontalAlignment = HorizontalAlignment.Left,
                Fill = new SolidColorBrush(Colors.White) { Opacity = .8 }
            };

            Grid.SetColumn(rect, 1);
            Grid.SetRow(rect, topRow);

            root.Children.Insert(0, rect);
        }

        /// <summary>
        /// Only a non-empty ranking is shown; an empty one leaves the text block unchanged.
        /// </summary>
        private void SetRanking(TextBlock txt, string ranking)
        {
            if (!String.IsNullOrEmpty(ranking))
            {
                txt.Text = ranking;
                txt.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Scores, winner and border are refreshed on every update. The font size goes from 18.667
        /// to 25.333, and the margin to zero, only on the first update of an event that had not
        /// started at load.
        /// </summary>
        public override void UpdateScore(Event e)
        {
            base.UpdateScore(e);
            SetScores(e);
            SetWinner(e);
            SetRedZone(e);

            if (!_hasStarted)
            {
                _hasStarted = true;
                txtTeam1Score.FontSize = 25.333;
                txtTeam2Score.FontSize = 25.333;
                txtTeam1Score.Margin = _normalMargin;
                txtTeam2Score.Margin = _normalMargin;
            }
        }

        /// <summary>
        /// A red-zone event gets the accent brush as its border, and any other state returns the
        /// border to the subtle highlight brush, so the border follows each update.
        /// </summary>
        private void SetRedZone(Event e)
        {
            if (e.RedZone)
            {
                border.BorderBrush = _accentBrush;
                return;
            }
            border.BorderBrush = _subtleHighlightBrush;
        }

        /// <summary>
        /// If both teams are flagged as winner, team 0 is chosen. The mark goes in column 5 and in
        /// row 1 or 3, the same rows used for the team logos.
        /// </summary>
        private void SetWinner(Event e)
        {
            if (!_hasWinner)
            {
                if (e.Teams[0].IsWinner || e.Teams[1].IsWinner)
                {
                    var winner = GetWinnerImage();
                    Grid.SetColumn(winner, 5);
                    if (e.Teams[0].IsWinner)
                    {
                        Grid.SetRow(winner, 1);
                    }
                    else
                    {
                        Grid.SetRow(winner, 3);
                    }
                    root.Children.Add(winner);
                    _hasWinner = true;
                }
            }
        }

        /// <summary>
        /// Team 0 is checked first, so if both teams report possession, only team 0's marker shows;
        /// with neither, both markers are hidden.
        /// </summary>
        private void SetScores(Event e)
        {
            // Possession indicator
            if (e.Teams[0].HasPossession)
            {
                txtTeam1Possession.Visibility = Visibility.Visible;
                txtTeam2Possession.Visibility = Visibility.Collapsed;
            }
            else if (e.Teams[1].HasPossession)
            {
                txtTeam1Possession.Visibility = Visibility.Collapsed;
                txtTeam2Possession.Visibility = Visibility.Visible;
            }
            else
            {
                txtTeam1Possession.Visibility = Visibility.Collapsed;
                txtTeam2Possession.Visibility = Visibility.Collapsed;
            }

            txtTeam1Score.Text = e.Teams[0].Score;
            txtTeam2Score.Text = e.Teams[1].Score;
        }
    }
}
