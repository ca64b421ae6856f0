/*
 * Models a news feed that arrives as JSON: a list of sections, each with header text and a list of
 * items. Beyond its mapped fields, NewsFeedItem derives values for display binding. These are
 * upper-cased source and age text, a Visibility that collapses when that text is absent, a
 * top-story flag, a photo height scaled for display and a team logo address built from the shared
 * asset template. These classes are JSON-only and have no binary Write or Read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class NewsFeed
    {
        [JsonProperty(PropertyName = "sections")]
        public List<NewsFeedSection> Sections
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class NewsFeedSection
    {
        [JsonProperty(PropertyName = "headerText")]
        public string HeaderText
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "items")]
        public List<NewsFeedItem> Items
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class NewsFeedItem
    {
        private const string TopStory = "topStory";

        [JsonProperty(PropertyName = "linkText")]
        public string LinkText
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "linkURL")]
        public Uri LinkUrl
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "dateAgo")]
        public string DateAgo
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "timestamp")]
        public long Timestamp
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "photo")]
        public Uri PhotoUrl
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "photoHeight")]
        public int PhotoHeight
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "headline")]
        public string Headline
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "source")]
        public string Source
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "sportAbbrev")]
        public string SportAbbrev
        {
            get;
            set;
        }

        public string SourceDateDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(Source))
                {
                    // A source that contains "NORROVIO" shows only the age text; any other source
                    // shows as "SOURCE | AGE", for example "AP | 2 HOURS AGO".
                    string txt = !Source.Contains("NORROVIO") ? string.Format("{0} | {1}", Source, DateAgo) : DateAgo;
                    // Suppose the source contains that text and DateAgo is null or empty. Then txt
                    // is empty and the result is null, which SourceDateVisibility turns into
                    // Collapsed.
                    return !string.IsNullOrEmpty(txt) ? txt.ToUpper() : null;
                }

                return null;
            }
        }

        public string SourceDateDisplayMyTeams
        {
            get
            {
                if (!string.IsNullOrEmpty(Source))
                {
                    // This variant always includes the source, even an NORROVIO one, and a null
                    // DateAgo leaves "SOURCE | ".
                    return string.Format("{0} | {1}", Source, DateAgo).ToUpper();
                }

                return null;
            }
        }

        public Visibility SourceDateVisibility
        {
            get
            {
                return string.IsNullOrEmpty(SourceDateDisplay) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool IsTopStory
        {
            get
            {
                // Exact, case-sensitive comparison with the TopStory constant, and a null Type
                // gives false.
                return Type != null ? Type.Equals(TopStory) : false;
            }
        }

        [JsonProperty(PropertyName = "logoName")]
        public String LogoName { get; set; }

        public int AdjustedHeight
        {
            get
            {
                if (PhotoHeight > 0)
                {
                    // Scales the height by 432/320 = 1.35 and truncates. For example, PhotoHeight
                    // 200 gives 320/200 = 1.6, then 432/1.6 = 270. Zero or negative heights return
                    // 0.
                    return (int)((432d / (320d / PhotoHeight)));
                }

                return 0;
            }
        }

        public Uri TeamLogoUrl
        {
            get
            {
                // Any abbreviation in Constants.NCAASports, such as "ncf", becomes "ncaa", and
                // other abbreviations pass through unchanged. A null abbreviation is not found in
                // the list and passes through as null.
                string sport = Constants.NCAASports.Contains(SportAbbrev) ? Constants.SportNCAA : SportAbbrev;
                // DefaultAssetUri is used as a format string, with the sport as {0} and LogoName
                // as {1}. With UriKind.Absolute, the constructor throws UriFormatException if the
                // formatted text is not an absolute address.
                return new Uri(string.Format(ViewModels.ShellViewModel.Instance.DefaultAssetUri, sport, LogoName), UriKind.Absolute);
            }
        }
    }
}
