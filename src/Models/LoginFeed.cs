/*
 * JSON models for a login feed whose top level is an array; each item carries tracking data,
 * login, create and forgot URLs, and a username.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    /// <summary>
    /// JsonArray lets Json.NET fill this List subclass directly from a top-level JSON array.
    /// </summary>
    [JsonArray]
	public class LoginFeed : List<LoginFeedItem>
    {
	}

    [JsonObject]
	public class LoginFeedItem
	{		
		[JsonProperty("omniture")]
		public Omniture Omniture { get; set; }

		[JsonProperty("loginURL")]
		public string LoginUrl { get; set; }

	    [JsonProperty("createURL")]
		public string CreateURL { get; set; }

		[JsonProperty("forgotURL")]
		public string ForgotURL { get; set; }

		[JsonProperty("username")]
		public string Username { get; set; }
	}
}
