/*
 * Defines the shapes Json.NET fills from a score feed: a feed holds dates, and each date holds
 * events directly, by tournament or by day. Each event carries teams, player sides, line scores
 * and a leaderboard. Event's leaderboard is read through LeaderboardConverter into the list its
 * constructor creates. Event.ContainsFavoriteTeam checks the first two teams against the teams
 * saved on the shared ShellViewModel instance. ScoreRefreshFeed carries a bare list of events with
 * no dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using NORROVIO.ScoreCenter.ViewModels;

namespace NORROVIO.ScoreCenter.Models
{
  [JsonObject]
  public class ScoreFeed
  {
    public ScoreFeed()
    {
      // Expiration stays -1 when the JSON has no "expiration" key, so a feed without one can be
      // told apart from one that sends 0.
      Expiration = -1;
    }
    [JsonProperty(PropertyName = "refreshRate")]
    public int RefreshRate { get; set; }
    [JsonProperty(PropertyName = "expiration")]
    public int Expiration { get; set; }
    [JsonProperty(PropertyName = "live")]
    public bool Live { get; set; }
    [JsonProperty(PropertyName = "dates")]
    public List<EventDate> Dates { get; set; }
  }

  [JsonObject]
  public class ScoreRefreshFeed
  {
    [JsonProperty(PropertyName = "events")]
    public List<Event> Events { get; set; }
  }

  /// <summary>
  /// A date can list its events three ways, in Events, under Tournaments or under EventDays; a list
  /// stays null when its key is absent.
  /// </summary>
  [JsonObject]
  public class EventDate
  {
    [JsonProperty(PropertyName = "week")]
    public string Week { get; set; }
    [JsonProperty(PropertyName = "date")]
    public string Date { get; set; }
    [JsonProperty(PropertyName = "events")]
    public List<Event> Events { get; set; }
    [JsonProperty(PropertyName = "tournaments")]
    public List<Tournament> Tournaments { get; set; }
    [JsonProperty(PropertyName = "days")]
    public List<EventDay> EventDays { get; set; }
  }

  [JsonObject]
  public class EventDay
  {
    [JsonProperty(PropertyName = "date")]
    public string DisplayDate { get; set; }
    [JsonProperty(PropertyName = "events")]
    public List<Event> Events { get; set; }
  }

  [JsonObject]
  public class Tournament
  {
    [JsonProperty(PropertyName = "events")]
    public List<Event> Events { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
  }

  [JsonObject]
  public class Event
  {
    /// <summary>
    /// These defaults hold when a key is missing: HasDetails is true unless the feed sends false.
    /// Leaderboard must exist before reading because LeaderboardConverter adds rows to this same
    /// list instead of building a new one.
    /// </summary>
    public Event()
    {
      ChicletType = Constants.NoChicletSpecified;
      Leaderboard = new List<List<object>>();
      HasDetails = true;
    }
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; }
    [JsonProperty(PropertyName = "chicletType")]
    public int ChicletType { get; set; }
    [JsonProperty(PropertyName = "courseName")]
    public string CourseName { get; set; }
    [JsonProperty(PropertyName = "hasDetails")]
    public bool HasDetails { get; set; }
    [JsonProperty(PropertyName = "doubles")]
    public bool IsDoubles { get; set; }
    [JsonConverter(typeof(LeaderboardConverter))]
    [JsonProperty(PropertyName = "leaderboard")]
    public List<List<object>> Leaderboard { get; set; }
    /// <summary>
    /// Each inner list is one row of line-score cells, kept as strings.
    /// </summary>
    [JsonProperty(PropertyName = "linescore")]
    public List<List<string>> LineScore { get; set; }
    [JsonProperty(PropertyName = "live")]
    public bool Live { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "numberOfSets")]
    public int NumberOfSets { get; set; }
    [JsonProperty(PropertyName = "redzone")]
    public bool RedZone { get; set; }
    [JsonProperty(PropertyName = "seasonType")]
    public int SeasonType { get; set; }
    /// <summary>
    /// Each side groups one or more players with its own line-score cells and winner flag.
    /// </summary>
    [JsonProperty(PropertyName = "sides")]
    public List<Side> Sides { get; set; }
    [JsonProperty(PropertyName = "series")]
    public string Series { get; set; }
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }
    [JsonProperty(PropertyName = "sportAbbrev")]
    public string SportAbbreviation { get; set; }
    [JsonProperty(PropertyName = "service")]
    public string Service { get; set; }
    [JsonProperty(PropertyName = "statusNote")]
    public string StatusNote { get; set; }
    [JsonProperty(PropertyName = "started")]
    public bool Started { get; set; }
    [JsonProperty(PropertyName = "teams")]
    public List<Team> Teams { get; set; }
    [JsonProperty(PropertyName = "tv")]
    public string Tv { get; set; }
    [JsonProperty(PropertyName = "url")]
    public string Url { get; set; }

    public int Order { get; set; }

    /// <summary>
    /// True only when Teams has at least two entries and some saved team in MyTeams has the same
    /// sport abbreviation and the TeamId of Teams[0] or Teams[1]; any further teams are ignored.
    /// For teams 5 and 9 in sport "nhl", a saved {nhl, 9} gives true and a saved {nba, 9} gives
    /// false. The value is recomputed on each read from the shared ShellViewModel state, so it
    /// follows changes to MyTeams.
    /// </summary>
    public bool ContainsFavoriteTeam
    {
      get
      {
        return (Teams != null && Teams.Count > 1) && (ShellViewModel.Instance.ShellFeed.MyTeams != null && ShellViewModel.Instance.ShellFeed.MyTeams.Where(m => m.SportAbbreviation.Equals(SportAbbreviation) && (m.TeamId == Teams[0].TeamId || m.TeamId == Teams[1].TeamId)).Count() > 0);
      }
    }
  }
  [JsonObject]
  public class Side
  {
    /// <summary>
    /// The JSON key is the singular "player", but it holds a list with one entry per player on the
    /// side.
    /// </summary>
    [JsonProperty(PropertyName = "player")]
    public List<Player> Players { get; set; }
    [JsonProperty(PropertyName = "linescore")]
    public List<string> LineScore { get; set; }
    [JsonProperty(PropertyName = "winner")]
    public bool IsWinner { get; set; }
  }

  /// <summary>
  /// Player objects also appear inside leaderboard rows, where LeaderboardConverter deserializes
  /// each JSON object with this type.
  /// </summary>
  [JsonObject]
  public class Player
  {
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; }
    [JsonProperty(PropertyName = "country")]
    public string Country { get; set; }
    [JsonProperty(PropertyName = "seed")]
    public int Seed { get; set; }
  }

  [JsonObject]
  public class Team
  {
    [JsonProperty(PropertyName = "teamId")]
    public int TeamId { get; set; }
    [JsonProperty(PropertyName = "needsBackground")]
    public bool NeedsBackground { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "abbrev")]
    public string Abbreviation { get; set; }
    [JsonProperty(PropertyName = "logo")]
    public string Logo { get; set; }
    /// <summary>
    /// Score, ranking and record stay strings exactly as sent, so reading does no number parsing.
    /// </summary>
    [JsonProperty(PropertyName = "score")]
    public string Score { get; set; }
    [JsonProperty(PropertyName = "ranking")]
    public string Ranking { get; set; }
    [JsonProperty(PropertyName = "record")]
    public string Record { get; set; }
    [JsonProperty(PropertyName = "winner")]
    public bool IsWinner { get; set; }
    [JsonProperty(PropertyName = "possession")]
    public bool HasPossession { get; set; }
  }
}
