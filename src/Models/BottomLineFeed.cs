/*
 * Reads an XML feed of text items grouped by sport into one flat list and keeps the feed's refresh
 * attribute. Each item takes its group's name, a relative link and its text, with CDATA markers
 * removed.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System;

namespace NORROVIO.ScoreCenter.Models
{
    public class BottomLineFeed
    {
        public int RefreshInterval { get; set; }

        public List<BottomLineFeedItem> Items { get; set; }

        public BottomLineFeed()
        {
            Items = new List<BottomLineFeedItem>();
        }

        public static BottomLineFeed ParseFeed(Stream stream)
        {
            BottomLineFeed feed = new BottomLineFeed();
            XDocument xdoc = XDocument.Load(stream);
            // int.Parse throws if the refresh attribute is not a whole number; a missing root
            // element or attribute throws a NullReferenceException.
            feed.RefreshInterval = int.Parse(xdoc.Element("bottomline").Attribute("refresh").Value);
            foreach (var sport in xdoc.Element("bottomline").Elements("sport"))
            {
                foreach (XElement item in sport.Elements("item"))
                {
                    BottomLineFeedItem bottomlineitem = new BottomLineFeedItem();
                    bottomlineitem.Sport = sport.Attribute("name").Value;
                    // A link that is an absolute URI makes this constructor throw, since only
                    // relative forms are accepted.
                    bottomlineitem.Link = new Uri(RemoveCDATA(item.Element("link").Value), UriKind.Relative);
                    bottomlineitem.Text = RemoveCDATA(item.Element("text").Value);
                    feed.Items.Add(bottomlineitem);
                }
            }
            return feed;
        }

        private static string RemoveCDATA(string s)
        {
            // Markers are removed anywhere in the string, so "<![CDATA[Goal]]>" becomes "Goal".
            return s.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
        }
    }

    public class BottomLineFeedItem
    {
        public string Sport { get; set; }

        public Uri Link { get; set; }

        public string Text { get; set; }
    }
}
