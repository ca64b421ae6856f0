/*
 * Reads a JSON array of arrays into a list of rows. Strings and integers are kept as raw values,
 * and JSON objects become Player instances through the serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
  public class LeaderboardConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      return true;
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      // Rows go into the list Json.NET passes in as the property's current value, which Event's
      // constructor creates beforehand.
      var leaderboard = existingValue as List<List<object>>;

      // Two EndArray tokens in a row mean the last row and the outer array have both closed, which
      // ends the loop.
      bool previousWasEndArray = false;

      // The first Read moves past the outer StartArray; if the stream ends there, or the value is
      // null or an empty array, the list comes back with no rows.
      if (reader.TokenType == JsonToken.Null || !reader.Read() || reader.TokenType == JsonToken.EndArray)
        return leaderboard;

      leaderboard.Add(new List<object>());

      // For [["a",1],["b",{...}]] the loop adds "a" and 1 to row 0. It opens row 1 at the second
      // StartArray, adds "b" and a Player, then stops at the double EndArray. Tokens of other
      // types, such as floats or booleans, are skipped.
      while (reader.Read())
      {
        if (reader.TokenType == JsonToken.EndArray)
        {
          if (previousWasEndArray)
            break;

          previousWasEndArray = true;
        }
        else
        {
          previousWasEndArray = false;

          if (reader.TokenType == JsonToken.StartArray)
            leaderboard.Add(new List<object>());
          else if (reader.TokenType == JsonToken.String || reader.TokenType == JsonToken.Integer)
            leaderboard[leaderboard.Count - 1].Add(reader.Value);
          else if (reader.TokenType == JsonToken.StartObject)
            leaderboard[leaderboard.Count - 1].Add(serializer.Deserialize<Player>(reader));
        }
      }

      return leaderboard;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
    }
  }
}
