/*
 * JSON data model for a standings table: a feed holds rows, and each row holds styled columns. The
 * attributes map the camel-case JSON keys to these properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NORROVIO.ScoreCenter.Common.Tasks;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class StandingsFeed
    {
        [JsonProperty(PropertyName = "table")]
        public List<StandingsRow> Rows { get; set; }
    }

    [JsonObject]
    public class StandingsRow
    {
        /// <summary>
        /// Colors are kept as the raw strings that were sent.
        /// </summary>
        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        [JsonProperty(PropertyName = "columns")]
        public List<StandingsColumn> Columns { get; set; }
    }

    [JsonObject]
    public class StandingsColumn
    {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "align")]
        public string Align { get; set; }

        /// <summary>
        /// Json.NET converts the linkURL string into a Uri.
        /// </summary>
        [JsonProperty(PropertyName = "linkURL")]
        public Uri LinkUrl { get; set; }

        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        /// <summary>
        /// An absent colspan leaves the default of 0.
        /// </summary>
        [JsonProperty(PropertyName = "colspan")]
        public int ColumnSpan { get; set; }
    }
}
