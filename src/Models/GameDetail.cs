/*
 * JSON model pairing a popup screen read from "screen" with tracking data read from "omniture".
 */
namespace NORROVIO.ScoreCenter.Models
{
    using Newtonsoft.Json;

    [JsonObject]
    public class GameDetail
    {
        [JsonProperty(PropertyName = "screen")]
        public PopupScreen Screen { get; set; }

        [JsonProperty(PropertyName = "omniture")]
        public Omniture Omniture { get; set; }
    }
}
