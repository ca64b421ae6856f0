/*
 * Tab kinds numbered 0 to 2, then Video 4, Twitter 5 and Tracker 6, leaving 3 unused.
 */
namespace NORROVIO.ScoreCenter.Models
{
    public enum TabType
    {
        Scores,
        News,
        Standings,
        Video = 4,
        Twitter,
        Tracker
    }
}
