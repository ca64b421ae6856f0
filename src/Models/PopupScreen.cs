/*
 * JSON model holding the web view read from the "webView" property.
 */
namespace NORROVIO.ScoreCenter.Models
{
    using Newtonsoft.Json;

    [JsonObject]
    public class PopupScreen
    {
        [JsonProperty(PropertyName = "webView")]
        public WebView WebView { get; set; }
    }
}
