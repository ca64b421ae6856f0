using System.IO.IsolatedStorage;
using Server;
using Xunit;

namespace ScoreCenter.Tests
{
    public class HomeTests
    {
        private static Phone OnCard(string card, FeedServer server = null)
        {
            var phone = new Phone(server);
            phone.Do("tap Tap to dismiss", "tap My Teams", "tap " + card);
            return phone;
        }

        // The card list holds the shell feed's cards; the one picked shows its tabs and is still
        // shown on the next launch.
        [Fact]
        public void PickedCardShowsItsTabsAndIsKeptAcrossLaunches()
        {
            var server = Phone.NewServer();
            using (var phone = new Phone(server))
            {
                var list = phone.Do("tap Tap to dismiss", "tap My Teams");
                Assert.Contains("CHOOSE A CARD\nMy Teams\nNFL\nNCAA Football\nGolf", list);
                Assert.Contains("< *scores* | news | standings | video | twitter | draft >", phone.Do("tap NFL"));
                Assert.Contains("scores nfl ", phone.Tracked);
            }
            using (var phone = new Phone(server, keepStorage: true))
                Assert.StartsWith("NFL\n", phone.Screen);
        }

        // The page is shown again when Home is come back to from Settings.
        [Fact]
        public void WebCardShowsItsPageInTheBrowser()
        {
            const string page = "[browser http://m.scores.example/pages/golf.html] golf.html    Golf leaderboard";
            using (var phone = OnCard("Golf"))
            {
                Assert.Contains(page, phone.Screen);
                phone.Do("tap settings");
                Assert.Contains(page, phone.Do("back"));
            }
        }

        // Picking a filter reloads the tabs with &id= that filter; the filter is kept for the sport.
        [Fact]
        public void PickedFilterReloadsTheScoresAndIsKept()
        {
            var server = Phone.NewServer();
            using (var phone = OnCard("NCAA Football", server))
            {
                Assert.Contains("ALA", phone.Screen);
                var screen = phone.Do("tap Top 25", "tap ACC");
                Assert.Contains("CLEM\n31", screen);
                Assert.DoesNotContain("ALA", screen);
                Assert.Single(phone.Sent("type=scores&sport=ncaaf&id=acc"));
            }
            using (var phone = new Phone(server, keepStorage: true))
                Assert.Contains("ACC\nsettings\n< *scores* | news >", phone.Screen);
        }

        // Scores: the refresh feed moves the live game on screen without a reload; a game with
        // details opens its event page in the in-app browser, and back closes it.
        [Fact]
        public void ScoresRefreshAndOpenTheEventPage()
        {
            using (var phone = OnCard("NFL"))
            {
                Assert.Contains("NE\n17\n", phone.Screen);
                var after = phone.Do("wait 5");
                Assert.Matches("NE\n[2-9][0-9]\n", after);
                Assert.DoesNotContain("NE\n17\n", after);
                Assert.Single(phone.Sent("type=scores&sport=nfl"));
                Assert.Contains("[browser http://m.scores.example/pages/game?id=401&timeOffset=", phone.Do("tap NE"));
                Assert.DoesNotContain("[browser", phone.Do("back"));
            }
        }

        // Each tab shows its feed and opens its items; moving back to a tab keeps its feed.
        [Fact]
        public void TabsShowTheirFeedsAndOpenTheirItems()
        {
            using (var phone = OnCard("NFL"))
            {
                Assert.Contains("Patriots pull ahead in the AFC East\n1H AGO\nPackers clinch", phone.Do("tap news"));
                Assert.Contains("[browser http://m.scores.example/pages/story.html?id=1]", phone.Do("tap Patriots pull ahead in the AFC East"));
                Assert.Contains("AFC East\nW\nL\nNew England\n9\n4", phone.Do("back", "tap standings"));
                Assert.Contains("[browser http://m.scores.example/pages/team.html?id=17]", phone.Do("tap New England"));
                Assert.Contains("Fourth-quarter comeback\nDEC 13 | (1:42)", phone.Do("back", "tap video"));
                Assert.Contains("[media http://v.scores.example/clips/501.mp4 Playing]", phone.Do("tap Fourth-quarter comeback"));
                Assert.Contains("@PackersNews\nPlayoffs, here we come.", phone.Do("back", "tap twitter"));
                Assert.Contains("[browser http://m.scores.example/pages/tweet.html?id=2]", phone.Do("tap Playoffs, here we come."));
                Assert.Contains("Pick 4\nChicago Bears\n[image http://a.scores.example/i/teamlogos/nfl/chi.png]\nOn the clock", phone.Do("back", "tap draft"));
                Assert.Contains("[browser http://m.scores.example/pages/player.html?id=1]", phone.Do("tap A. Quarterback"));
                phone.Do("back", "tap news");
                Assert.Single(phone.Sent("type=news&sport=nfl"));
                Assert.Contains("news nfl ", phone.Tracked);
            }
        }

        // A tab whose feed fails shows the error; a tap on it loads again and the error goes.
        [Fact]
        public void FailedTabRetriesOnTap()
        {
            var server = Phone.NewServer();
            server.Failing.Add("type=scores&sport=nfl");
            using (var phone = OnCard("NFL", server))
            {
                Assert.Contains("Unable to load. Tap to try again.", phone.Screen);
                server.Failing.Clear();
                var screen = phone.Do("tap Unable to load. Tap to try again.");
                Assert.Contains("NE\n17\n", screen);
                Assert.DoesNotContain("Unable to load", screen);
            }
        }

        // The bottom line shows its items in turn, their texts without the CDATA wrapper the feed
        // may leave on them, and stands still while the browser is open.
        [Fact]
        public void BottomLineMovesOnAndPausesUnderTheBrowser()
        {
            Func<string, string> ticker = screen => System.Text.RegularExpressions.Regex.Matches(screen, @"^.+ \((3rd|Final)\)$", System.Text.RegularExpressions.RegexOptions.Multiline).Last().Value;
            using (var phone = OnCard("NFL", Phone.NewServer("misc.json", s => s.Replace("\"text\": \"", "\"text\": \"<![CDATA[").Replace(")\" }", ")]]>\" }"))))
            {
                var first = ticker(phone.Screen);
                Assert.NotEqual(first, ticker(phone.Do("wait 5")));
                var paused = ticker(phone.Do("tap NE"));
                Assert.Equal(paused, ticker(phone.Do("wait 6")));
                Assert.NotEqual(paused, ticker(phone.Do("back", "wait 5")));
            }
        }

        // The card's ad slot fetches the ad; the banner shows once its image has loaded and a tap
        // opens the browser at its click-through address.
        [Fact]
        public void BannerAdShowsAndOpensItsAddress()
        {
            using (var phone = OnCard("NFL"))
            {
                Assert.Single(phone.Sent("/DARTProxy/mobile.handler?k=nfl;"));
                Assert.Contains("[image]\nNFL", phone.Screen);
                phone.Do("tap [image]");
                Assert.Contains("[launched] browser http://sponsor.example/offer", phone.Log);
            }
        }

        // The edit button opens Settings in card mode, and the card's settings selector in
        // filter mode.
        [Fact]
        public void EditButtonOpensSettingsOrTheCardsSelector()
        {
            using (var phone = OnCard("NCAA Football"))
            {
                var selector = phone.Do("tap Top 25", "tap edit");
                Assert.Contains("NCAA FOOTBALL\nClemson Tigers", selector);
                Assert.Single(phone.Sent("settings/branch?node=ncaaf"));
                Assert.Contains("Add teams\nChoose sports", phone.Do("back", "tap NCAA Football", "tap edit"));
            }
        }

        // Logos come through the image cache (the GIF one stored as JPEG) and show from isolated
        // storage on the next launch, unless the server's cache version is newer than the one
        // the app recorded (none at first): then they are purged and fetched again.
        [Fact]
        public void LogosAreCachedUntilTheCacheVersionMoves()
        {
            var server = Phone.NewServer();
            using (var phone = OnCard("NFL", server))
                Assert.Contains("[image http://a.scores.example/i/teamlogos/nfl/nyj.png]", phone.Screen);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.Contains(store.GetFileNames("Images/*"), f => { using (var s = store.OpenFile("Images/" + f, FileMode.Open)) return s.ReadByte() == 0xFF && s.ReadByte() == 0xD8; });
            Func<int> logos = () => server.Requests.Count(r => r.Contains("/teamlogos/"));
            var first = logos();
            using (new Phone(server, keepStorage: true))
                Assert.Equal(2 * first, logos());
            using (var phone = new Phone(server, keepStorage: true))
            {
                Assert.Contains("[image http://a.scores.example/i/teamlogos/nfl/nyj.png]", phone.Screen);
                Assert.Equal(2 * first, logos());
            }
        }

        // On an activation the splash shows the did-you-know text and the version.
        [Fact]
        public void ActivationShowsDidYouKnowAndVersion()
        {
            using (var phone = OnCard("NFL"))
            {
                phone.Do("away");
                Assert.Equal("The first televised football game was played in 1939.", (string)phone.Host.Page.FindName("txtDidYouKnow").Text);
                Assert.Equal("Version 2", (string)phone.Host.Page.FindName("txtVersion").Text);
                Assert.Contains("< *scores* |", phone.Screen);
            }
        }
    }
}
