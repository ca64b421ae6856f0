/*
 * JSON model of a startup response; two of its values arrive as strings and are also exposed as
 * DateTime, parsed again on every read.
 */
using System;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class StartupCheck
    {
        [JsonProperty("showTopEvents")]
        public bool ShowTopEvents { get; set; }

        [JsonProperty("favoritesModified")]
        public string FavoritesModified { get; set; }

        [JsonProperty("chicletCacheVersion")]
        public string ChicletCacheVersion { get; set; }

        public DateTime FavoritesModifiedDateTime
        {
            get
            {
                DateTime favoritesModifiedDateTime;
                // A missing or unparseable value is not an error: TryParse leaves
                // DateTime.MinValue, and that is returned. Parsing follows the current culture.
                DateTime.TryParse(FavoritesModified, out favoritesModifiedDateTime);
                return favoritesModifiedDateTime;
            }
        }

        public DateTime ChicletCacheVersionDateTime
        {
            get
            {
                DateTime ret;
                // Same rule as above: null or unreadable text yields DateTime.MinValue.
                DateTime.TryParse(ChicletCacheVersion, out ret);
                return ret;
            }
        }
    }
}
