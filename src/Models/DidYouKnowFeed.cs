/*
 * JSON models for a feed nested as splashscreen.didYouKnow.text, with one class for each level.
 */
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class DidYouKnowFeed
    {
        /// <summary>
        /// If the JSON has no splashscreen object this stays null, so code reading Text must check
        /// each level.
        /// </summary>
        [JsonProperty("splashscreen")]
        public SplashScreen SplashScreen { get; set; }
    }

    [JsonObject]
    public class SplashScreen
    {
        [JsonProperty("didYouKnow")]
        public DidYouKnow DidYouKnow { get; set; }
    }

    [JsonObject]
    public class DidYouKnow
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
