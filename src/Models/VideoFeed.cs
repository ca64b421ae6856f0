/*
 * JSON models for a video list; each Video keeps its fields as sent and adds two computed strings
 * for display.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class VideoFeed
    {
        [JsonProperty("videos")]
        public List<Video> Videos { get; set; }
    }

    [JsonObject]
    public class Video
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("headline")]
        public string Headline { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        /// <summary>
        /// Json.NET builds the Uri properties from strings; a missing field leaves them null.
        /// </summary>
        [JsonProperty("thumbnailErrorURL")]
        public Uri ThumbnailErrorUrl { get; set; }
        
        [JsonProperty("premium")]
        public bool IsPremium { get; set; }
        
        [JsonProperty("length")]
        public string Length { get; set; }
        
        [JsonProperty("videoURL")]
        public Uri VideoUrl { get; set; }
        
        [JsonProperty("publishDate")]
        public string PublishDate { get; set; }
        
        [JsonProperty("thumbnailURL")]
        public Uri ThumbnailUrl { get; set; }

        public string HeadlineDisplay
        {
            get 
            {
                // Removes every occurrence of "Video: ", not only a leading one, so "Video: Match
                // recap" gives "Match recap". A null Headline throws here.
                return this.Headline.Replace("Video: ", string.Empty);
            }
        }

        public string DateLengthDisplay
        {
            get
            {
                // Example: PublishDate "today" and Length "1:45" give "TODAY | (1:45)". Null parts
                // print as empty, and upper-casing uses the current culture.
                return string.Format("{0} | ({1})", this.PublishDate, this.Length).ToUpper();
            }
        }
    }
}
