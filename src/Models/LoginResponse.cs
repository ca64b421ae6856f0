/*
 * Maps the loginStatus field of a JSON object onto a string property.
 */
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObjectAttribute]
    public class LoginResponse
    {
        [JsonProperty(PropertyName = "loginStatus")]
        public string LoginStatus { get; set; }
    }
}
