/*
 * Renders a line score: a name column listing each side's players with an optional flag and seed,
 * one column per set, and a narrow final column for the winner mark. BuildLineScores rebuilds the
 * whole grid on each call and records in topRows the first grid row of each side. Those rows link
 * the grid to the LineScore entries and tell SetWinner where to draw. LoadEventData and
 * UpdateScore both run BuildLineScores before SetWinner, since SetWinner depends on topRows and on
 * the _hasWinner reset done there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;

namespace NORROVIO.ScoreCenter.Controls
{
    public class LineScoreChiclet : Chiclet
    {
        private Grid grid;
        private Style _rowStyle;
        private Style _headerStyle;
        private Style _superscriptStyle;
        /// <summary>
        /// First grid row of each side, in the order of e.Sides; it is rebuilt by each
        /// BuildLineScores call.
        /// </summary>
        private List<int> topRows;
        private bool _hasWinner;

        public LineScoreChiclet()
        {
            DefaultStyleKey = typeof(LineScoreChiclet);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            grid = GetTemplateChild("grid") as Grid;
            _headerStyle = (Application.Current.Resources["NORROVIOTextLineScoreHeaderStyle"] as Style);
            _rowStyle = (Application.Current.Resources["NORROVIOTextLineScoreRowStyle"] as Style);
            _superscriptStyle = (Application.Current.Resources["NORROVIOTextLineScoreSuperscriptStyle"] as Style);

            if (Event != null)
            {
                LoadEventData();
            }
        }        
        
        private void LoadEventData()
        {
            BuildLineScores(this.Event);
            SetWinner(this.Event);
        }

        private void BuildLineScores(Event e)
        {
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            grid.Children.Clear();
            // The winner mark went with the children, so SetWinner may draw it again.
            _hasWinner = false;
            topRows = new List<int>();
            
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(31) });
            // Row 0 is the set-number header, so the first player goes in row 1, and when the loop
            // ends, row is one past the last player row.
            int row = 1;

            foreach (var side in e.Sides)
            {
                // A side is recorded even when it has no players; in that case it shares its top
                // row with the next side.
                topRows.Add(row);
                if (side.Players != null && side.Players.Count > 0)
                {
                    foreach (var player in side.Players)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

                        var txtPlayer = new TextBlock
                        {
                            Style = _rowStyle,
                            Margin = new Thickness(0)
                        };

                        // The flag shares column 0 with the name, and the name's left margin of 32
                        // moves the text past the flag.
                        if (!String.IsNullOrEmpty(player.Country))
                        {
                            var image = new Image();
                            image.Source = new BitmapImage(new Uri(string.Format(ShellViewModel.Instance.FlagsAssetUri, player.Country), UriKind.Absolute));
                            image.Height = 17;
                            image.Margin = new Thickness(0, 1, 0, 0);
                            image.HorizontalAlignment = HorizontalAlignment.Left;
                            Grid.SetRow(image, row);
                            Grid.SetColumn(image, 0);
                            grid.Children.Add(image);
                            txtPlayer.Margin = new Thickness(32, 0, 0, 0);
                        }

                        // A positive seed is added in brackets, so a name with seed 3 shows as
                        // "Name (3)"; a seed of zero or less shows the name alone.
                        txtPlayer.Text = player.Seed > 0 ? string.Format("{0} ({1})", player.Name, player.Seed) : player.Name;


                        Grid.SetRow(txtPlayer, row);
                        Grid.SetColumn(txtPlayer, 0);
                        grid.Children.Add(txtPlayer);

                        row++;
                    }

                }
            }

            if (e.NumberOfSets > 0)
            {
                // Row 0 fills in the set-number headers and adds one Auto column per set. Only
                // rows that are a side's top row get scores; the other cells stay empty text
                // blocks.
                for (int i = 0; i <= row; i++)
                {
                    for (int c = 0; c < e.NumberOfSets; c++)
                    {
                        if (i == 0)
                        {
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        }

                        var txt = new TextBlock
                        {
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Style = (i == 0) ? _headerStyle : _rowStyle
                        };
                        if (i == 0)
                        {
                            txt.Text = (c + 1).ToString();
                        }
                        else if (topRows.Contains(i))
                        {
                            // LineScore is indexed from 1 for sides: with two single-player sides,
                            // topRows is [1, 2], so rows 1 and 2 read LineScore[1] and
                            // LineScore[2].
                            int topIndex = topRows.IndexOf(i) + 1;
                            if (e.LineScore != null)
                            {
                                // A value with a colon is split. The part before it is the main
                                // score, and the part after it is drawn as a right-aligned
                                // superscript in the same cell, so "7:6" shows 7 with a small 6.
                                if (e.LineScore[topIndex][c].Contains(":"))
                                {
                                    var s = e.LineScore[topIndex][c].Split(':');
                                    txt.Text = s[0];

                                    var sup = new TextBlock();
                                    sup.HorizontalAlignment = HorizontalAlignment.Right;
                                    sup.Style = _superscriptStyle;
                                    sup.Text = s[1];
                                    Grid.SetRow(sup, i);
                                    Grid.SetColumn(sup, c + 1);
                                    grid.Children.Add(sup);
                                }
                                else
                                {
                                    txt.Text = e.LineScore[topIndex][c];
                                }

                            }

                        }
                        Grid.SetRow(txt, i);
                        // Set c goes in column c + 1, because column 0 holds the names.
                        Grid.SetColumn(txt, c + 1);
                        grid.Children.Add(txt);

                    }
                }
            }
            else
            {
                var txt = new TextBlock
                {
                    Style = _headerStyle,
                    Text = " "
                };
                Grid.SetRow(txt, 0);
                Grid.SetColumn(txt, 0);
                grid.Children.Add(txt);
            }
            // The narrow trailing column comes after all set columns, at index NumberOfSets + 1,
            // or at index 1 when there are no sets.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
        }
    
        /// <summary>
        /// If both sides are flagged as winner, side 0 is chosen. With three sets and a non-empty
        /// LineScore, the mark goes in column 4, the trailing narrow column. Without line scores it
        /// goes in column 1, which is that narrow column only when there are no sets.
        /// </summary>
        private void SetWinner(Event e)
        {
            if (!_hasWinner)
            {
                if (e.Sides[0].IsWinner || e.Sides[1].IsWinner)
                {
                    var winner = GetWinnerImage();
                    winner.Margin = new Thickness(0, 1, 0, 0);
                    winner.VerticalAlignment = VerticalAlignment.Center;
                    if (e.LineScore != null && e.LineScore.Count > 0)
                    {
                        Grid.SetColumn(winner, e.NumberOfSets + 1);
                    }
                    else
                    {
                        Grid.SetColumn(winner, 1);
                    }
                    Grid.SetRow(winner, e.Sides[0].IsWinner ? topRows[0] : topRows[1]);
                    grid.Children.Add(winner);
                    _hasWinner = true;
                }
            }
        }


        /// <summary>
        /// Each update rebuilds the full table from the passed event and only then places the
        /// winner mark.
        /// </summary>
        public override void UpdateScore(Event e)
        {
            base.UpdateScore(e);
            BuildLineScores(e);
            SetWinner(e);
        }

        protected override bool DisplayTv
        {
            get
            {
               return false;
            }
        }
    }
}
