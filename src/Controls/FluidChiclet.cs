/*
 * Shows an event as a name, a course name and a leaderboard table that is built in code inside the
 * template's grid. OnApplyTemplate collects the template parts and two text styles from
 * application resources, then fills everything in if Event is already set. UpdateScore later
 * rebuilds the course name and the table from a newer event. Row 0 of the leaderboard is treated
 * as a header, and column 1 of each later row holds a Player drawn with an optional flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;

namespace NORROVIO.ScoreCenter.Controls
{
    public class FluidChiclet : Chiclet
    {
        private TextBlock txtName;
        private TextBlock txtCourseName;
        private Grid grid;
        private Style _rowStyle;
        private Style _headerStyle;

        public FluidChiclet()
        {
            DefaultStyleKey = typeof(FluidChiclet);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            txtName = GetTemplateChild("txtName") as TextBlock;
            txtCourseName = GetTemplateChild("txtCourseName") as TextBlock;
            grid = GetTemplateChild("grid") as Grid;

            // Every generated cell is styled with one of these two styles, so they must be looked
            // up before any table is built; a missing resource leaves the style null.
            _headerStyle = Application.Current.Resources["NORROVIOTextFluidChicletHeaderStyle"] as Style;
            _rowStyle = Application.Current.Resources["NORROVIOTextFluidChicletRowStyle"] as Style;             
 
            if (Event != null)
            {
                LoadEventData();
            }
        }

        private void LoadEventData()
        {           
            txtName.Text = Event.Name;
            ToggleCourseName(Event);
            BuildLeaderBoard(Event);
        }

        /// <summary>
        /// The course name is shown only while there is no leaderboard, and hidden again once a
        /// leaderboard appears.
        /// </summary>
        private void ToggleCourseName(Event e)
        {
            // When the event has no course name, the visibility is left as it was, so the earlier
            // state carries over across updates.
            if (!String.IsNullOrEmpty(e.CourseName))
            {
                if (e.Leaderboard == null || (e.Leaderboard.Count == 0))
                {
                    txtCourseName.Visibility = Visibility.Visible;
                    txtCourseName.Text = Event.CourseName;
                }
                else
                {
                    txtCourseName.Visibility = Visibility.Collapsed;
                }
            }        
                    
        }

        /// <summary>
        /// Clears rows, columns and children first, so that repeated calls from UpdateScore replace
        /// the table instead of adding to it; a null or empty leaderboard leaves the grid empty.
        /// Column 0 is sized to its content and column 1 takes the remaining width. One more Auto
        /// column is added for each header cell past the second, so a header of 5 cells gives Auto,
        /// Star, Auto, Auto, Auto.
        /// </summary>
        private void BuildLeaderBoard(Event e)
        {
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            grid.Children.Clear();

            if (e.Leaderboard == null || e.Leaderboard.Count <= 0)
            {
                return;
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            for (int i = 2; i < e.Leaderboard[0].Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }


            for (int row = 0; row < e.Leaderboard.Count; row++)
            {       
                    if (row == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(27) });
                    }
                    else
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                    }

                for (int col = 0; col < e.Leaderboard[row].Count; col++)
                {
                    var item = new TextBlock();
                    if (col == 0 || col == 1)
                    {
                        item.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    else
                    {
                        item.HorizontalAlignment = HorizontalAlignment.Center;
                    }

                    item.Style = row == 0 ? _headerStyle : _rowStyle;

                    // Column 0 gets a right gap of 12 and the last column a left gap of 12; a row
                    // with a single cell gets only the column 0 gap, because that check comes
                    // first.
                    if (col == 0)
                    {
                        item.Margin = new Thickness(0, 0, 12, 0);
                    }
                    else if (col == e.Leaderboard[row].Count - 1)
                    {
                       item.Margin = new Thickness(12, 0, 0, 0);
                    }

                    // In data rows, column 1 is read as a Player; the other cells, including the
                    // whole header row, are shown through ToString.
                    if (col == 1 && row > 0)
                    {
                        var player = e.Leaderboard[row][col] as Player;

                        if (!string.IsNullOrEmpty(player.Country))
                        {
                            // The flag URI comes from formatting FlagsAssetUri with the player's
                            // country value. The flag sits in the same grid cell as the name, and
                            // the name's left margin of 44 moves the text past the flag, which
                            // itself starts 12 in.
                            var image = new Image();
                            image.Source = new BitmapImage(new Uri(string.Format(ShellViewModel.Instance.FlagsAssetUri, player.Country), UriKind.Absolute));
                            image.Height = 17;
                            image.Margin = new Thickness(12, 1, 0, 0);
                            image.HorizontalAlignment = HorizontalAlignment.Left;
                            Grid.SetRow(image, row);
                            Grid.SetColumn(image, col);
                            grid.Children.Add(image);
                            item.Margin = new Thickness(44, 0, 0, 0);
                        }
                        
                        
                        item.Text = player.Name;
                    }
                    else
                    { 
                        item.Text = e.Leaderboard[row][col].ToString();
                    }

                    Grid.SetRow(item, row);
                    Grid.SetColumn(item, col);
                    grid.Children.Add(item);
                }
            }
        }

        /// <summary>
        /// Lets the base class take the new event first, then redoes the course name and the table
        /// from the passed event.
        /// </summary>
        public override void UpdateScore(Event e)
        {
            base.UpdateScore(e);
            ToggleCourseName(e);
            BuildLeaderBoard(e);
        }
    }
}
