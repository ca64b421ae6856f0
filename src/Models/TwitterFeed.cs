/*
 * Maps a Twitter feed's JSON for Json.NET: an omniture block plus a content list of tweets, whose
 * author, text, date and url are all kept as plain strings, with the date left unparsed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class TwitterFeed
    {
        [JsonProperty("omniture")]
        public Omniture Omniture { get; set; }

        [JsonProperty("content")]
        public List<TwitterFeedItem> Content { get; set; }
    }

    [JsonObject]
    public class TwitterFeedItem
    {
        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Absolute address of the tweet, opened in the in-app browser.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
