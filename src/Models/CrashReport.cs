/*
 * Records one crash as four strings that Json.NET maps to lowercase keys; the empty constructor
 * lets the serializer create an instance when reading.
 */
using System;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
  [JsonObject]
  public class CrashReport
  {
    [JsonProperty(PropertyName = "datetime")]
    public string DateTime;
    [JsonProperty(PropertyName = "type")]
    public string Type;
    [JsonProperty(PropertyName = "message")]
    public string Message;
    [JsonProperty(PropertyName = "stacktrace")]
    public string StackTrace;

    public CrashReport()
    {}
  }
}
