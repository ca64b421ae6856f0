using System.IO.IsolatedStorage;
using Server;
using Xunit;

namespace ScoreCenter.Tests
{
    public class StartTests
    {
        // The phone starts the app: the shell feed is fetched and Home shows the first card.
        [Fact]
        public void AppStartsAndHomeShowsTheFirstCard()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("My Teams", phone.Screen);
                Assert.Contains("Add teams", phone.Screen);
                Assert.Single(phone.Sent("/shellv2?version=2.0.0&ticks="));
            }
        }

        [Fact]
        public void WithoutTheServerHomeShowsTheStartupError()
        {
            var server = Phone.NewServer();
            server.Dispose();
            using (var phone = new Phone(server))
            {
                Assert.Contains("Unable to start.", phone.Screen);
                Assert.DoesNotContain("Add teams", phone.Screen);
            }
        }

        // Quit raises Closing, which saves the settings: the dismissed help splash stays dismissed.
        [Fact]
        public void HelpSplashIsDismissedOnceAndKeptAcrossLaunches()
        {
            var server = Phone.NewServer();
            using (var phone = new Phone(server))
            {
                Assert.Contains("Tap to dismiss", phone.Screen);
                Assert.DoesNotContain("Tap to dismiss", phone.Do("tap Tap to dismiss"));
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("app.settings"));
            using (var phone = new Phone(server, keepStorage: true))
                Assert.DoesNotContain("Tap to dismiss", phone.Screen);
        }

        // A second launch shows the saved shell feed after the startup check; it fetches the shell
        // feed again only once favourites have changed since, and shows the saved one when that
        // fetch fails.
        [Fact]
        public void NextLaunchUsesTheSavedShellFeedUntilFavouritesChange()
        {
            var server = Phone.NewServer();
            using (new Phone(server)) { }
            using (var phone = new Phone(server, keepStorage: true))
            {
                Assert.Contains("Add teams", phone.Screen);
                Assert.Single(phone.Sent("/startupCheckURL"));
                Assert.Single(phone.Sent("/shellv2"));
            }
            server.Handle("GET", new Uri("http://m.scores.example/mobile/apps/sc/settings/add?type=team&sportAbbrev=nfl&objectId=17"), new Dictionary<string, string>(), "");
            using (var phone = new Phone(server, keepStorage: true))
            {
                Assert.Equal(2, phone.Sent("/shellv2").Count);
                Assert.Contains("< *scores* | news >", phone.Screen);
            }
            server.Handle("GET", new Uri("http://m.scores.example/mobile/apps/sc/settings/add?type=team&sportAbbrev=nfl&objectId=3"), new Dictionary<string, string>(), "");
            server.Failing.Add("/shellv2");
            using (var phone = new Phone(server, keepStorage: true))
                Assert.Contains("< *scores* | news >", phone.Screen);
        }

        // A shell feed holding a relative address and a bundle without a path is saved and read
        // back as any other.
        [Fact]
        public void SavedShellFeedKeepsRelativeAddressesAndEmptyBundlePaths()
        {
            var server = Phone.NewServer("shell.json", s => s.Replace("\"http://m.scores.example/pages/bottomline.html\"", "\"pages/bottomline.html\"").Replace("\"bundlePath\": \"bundles/js\", ", ""));
            using (new Phone(server)) { }
            using (var phone = new Phone(server, keepStorage: true))
            {
                Assert.Contains("Add teams", phone.Screen);
                Assert.Single(phone.Sent("/shellv2"));
            }
        }

        // An unhandled exception saves a crash report; the next launch offers it once, and OK
        // opens an e-mail holding it.
        [Fact]
        public void CrashReportIsOfferedOnceOnTheNextLaunch()
        {
            var server = Phone.NewServer();
            using (var phone = new Phone(server))
            {
                phone.Host.Fault("boom in the app");
                Assert.True(phone.Ended);
            }
            using (var phone = new Phone(server, keepStorage: true))
            {
                Assert.Contains("[message] The previous session crashed. Send error detail?", phone.Log);
                var mail = phone.Log.Single(l => l.StartsWith("[launched] e-mail"));
                Assert.Contains("boom in the app", mail);
            }
            using (var phone = new Phone(server, keepStorage: true))
                Assert.DoesNotContain(phone.Log, l => l.Contains("crashed"));
        }

        // A fault in the app's own handling of a tap (a card colour it can't read) ends the app and
        // saves the crash report, as any fault on the UI thread does.
        [Fact]
        public void FaultWhileHandlingATapEndsTheAppWithACrashReport()
        {
            var server = Phone.NewServer("shell.json", s => s.Replace("\"chicletType\": 0, \"cardBackgroundColor\": \"#101010\"", "\"chicletType\": 0, \"cardBackgroundColor\": \"#ZZ1010\""));
            using (var phone = new Phone(server))
            {
                phone.Do("tap Tap to dismiss", "tap My Teams", "tap NFL");
                Assert.True(phone.Ended);
            }
            server.Dispose();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var report = new StreamReader(store.OpenFile(NORROVIO.ScoreCenter.Utilities.CrashHandler.FatalErrorLogFile, FileMode.Open)))
                Assert.Contains("FormatException", report.ReadToEnd());
        }
    }
}
