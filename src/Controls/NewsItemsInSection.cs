/*
 * A list of news items under a section heading whose key is upper-cased; a header with an empty
 * key reports itself as collapsed.
 */
using System.Collections.Generic;
using System.Windows;
using NORROVIO.ScoreCenter.Models;

namespace NORROVIO.ScoreCenter.Controls
{
    public class NewsItemsInSection : List<NewsFeedItem>
    {
        public NewsItemsInSection(string section)
        {
            // A null section throws here.
            this.Key = section.ToUpperInvariant();
        }

        public string Key { get; set; }
        public Visibility Visibility
        {
            get { return string.IsNullOrEmpty(Key) ? Visibility.Collapsed : Visibility.Visible; }
        }
    }
}
