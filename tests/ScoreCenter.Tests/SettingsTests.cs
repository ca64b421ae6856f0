using Xunit;

namespace ScoreCenter.Tests
{
    public class SettingsTests
    {
        private static Phone OnSettings()
        {
            var phone = new Phone();
            phone.Do("tap Tap to dismiss", "tap settings");
            return phone;
        }

        // The settings page shows the feed's sections; back returns to Home.
        [Fact]
        public void SettingsShowsItsSectionsAndBackReturnsHome()
        {
            using (var phone = OnSettings())
            {
                Assert.Contains("Add teams\nChoose sports\n< *alerts* | about >\n[off] Score alerts\n[on] Breaking news\nSign in\nSend crash report", phone.Screen);
                Assert.Contains("My Teams\nsettings\nLog in\nAdd teams", phone.Do("back"));
            }
        }

        // A leaf asks first: Cancel adds nothing, OK adds the team on the Server and My Teams then
        // shows its game.
        [Fact]
        public void AddingAFavouriteAsksAndShowsOnMyTeams()
        {
            using (var phone = OnSettings())
            {
                Assert.Contains("NFL\nNew England Patriots\nNew York Jets", phone.Do("tap Add teams", "tap NFL"));
                phone.Answers.Enqueue(false);
                phone.Do("tap New England Patriots");
                Assert.Empty(phone.Server.Favourites);
                phone.Answers.Enqueue(true);
                Assert.StartsWith("New England Patriots\n[image /Images/Grip.png]\nAdd teams", phone.Do("tap New England Patriots"));
                Assert.Contains("[message] Add New England Patriots?", phone.Log);
                Assert.Equal(17, phone.Server.Favourites.Single().Id);
                Assert.Contains("MY GAMES\n[image http://a.scores.example/i/teamlogos/nfl/ne.png]\nNew England Patriots\n17", phone.Do("back"));
            }
        }

        // Ticking check marks sends nothing until OK, which sends each change; Cancel sends none.
        [Fact]
        public void CheckMarksAreSentOnOkOnly()
        {
            using (var phone = OnSettings())
            {
                phone.Do("tap Choose sports", "tap NFL", "tap NCAA Football");
                Assert.Empty(phone.Sent("settings/sport?"));
                phone.Do("tap cancel");
                Assert.Empty(phone.Sent("settings/sport?"));
                phone.Do("tap Choose sports", "tap NFL", "tap NCAA Football", "tap ok");
                Assert.Equal(2, phone.Sent("settings/sport?").Count);
                Assert.Equal(new[] { "nfl", "ncaaf" }, phone.Server.Favourites.Select(f => f.Sport).OrderByDescending(s => s.Length == 3));
            }
        }

        // A held favourite's Delete removes it; a dragged one is reordered; the Server keeps both.
        [Fact]
        public void FavouritesAreRemovedAndReordered()
        {
            using (var phone = OnSettings())
            {
                foreach (var team in new[] { "Chicago Bears", "Green Bay Packers", "Denver Broncos" })
                    phone.Do("tap Add teams", "tap NFL", "tap " + team);
                Assert.StartsWith("Green Bay Packers\n[image /Images/Grip.png]\nChicago Bears\n[image /Images/Grip.png]\nDenver Broncos", phone.Do("drag Green Bay Packers up"));
                Assert.Equal(new[] { 9, 3, 7 }, phone.Server.Favourites.Select(f => f.Id));
                Assert.Contains("delete", phone.Do("hold Chicago Bears"));
                Assert.StartsWith("Green Bay Packers\n[image /Images/Grip.png]\nDenver Broncos\n[image /Images/Grip.png]\nAdd teams", phone.Do("tap delete"));
                Assert.Equal(new[] { 9, 7 }, phone.Server.Favourites.Select(f => f.Id));
            }
        }

        // A toggle sends switch=on or switch=off, and the settings feed shows the new state.
        [Fact]
        public void AlertSwitchesAreSentAndShown()
        {
            using (var phone = OnSettings())
            {
                phone.Do("check Score alerts", "check Breaking news");
                Assert.Single(phone.Sent("POST http://m.scores.example/mobile/apps/sc/settings/alert?id=scores&switch=on"));
                Assert.Single(phone.Sent("settings/alert?id=news&switch=off"));
                Assert.Contains("[on] Score alerts\n[off] Breaking news", phone.Do("back", "tap settings"));
            }
        }

        [Fact]
        public void WebCellOpensTheBrowser()
        {
            using (var phone = OnSettings())
                Assert.Contains("[browser http://m.scores.example/pages/help.html] help.html    Help and support", phone.Do("tap about", "tap Help"));
        }

        // Sign-in: an empty form sends nothing, a wrong password is refused, the right one signs
        // in (also shown in Settings), and sign-out returns to the form.
        [Fact]
        public void SignInChecksTheCredentials()
        {
            using (var phone = OnSettings())
            {
                Assert.Contains("Username\n[txtUsername: ]", phone.Do("tap Sign in"));
                phone.Do("tap Sign In");
                Assert.Empty(phone.Sent("loginAction"));
                phone.Do("type txtUsername fan", "type txtPassword bad", "tap Sign In");
                Assert.Contains("[message] Invalid username or password.", phone.Log);
                Assert.Contains("Signed in as fan\nSign Out", phone.Do("type txtPassword goteam", "tap Sign In"));
                Assert.Contains("Signed in as fan\nSend crash report", phone.Do("back"));
                Assert.Contains("[txtUsername: ]", phone.Do("tap Signed in as fan", "tap Sign Out"));
                Assert.Empty(phone.Server.SignedIn);
                Assert.Contains("[browser http://m.scores.example/pages/register.html]", phone.Do("tap Create account"));
            }
        }

        // My Teams' Login link opens the same sign-in page, from the login feed's whole address.
        [Fact]
        public void MyTeamsLoginLinkOpensSignIn()
        {
            using (var phone = new Phone(Phone.NewServer("shell.json", s => s.Replace("/mobile/apps/sc/login\"", "/mobile/apps/sc/login?from=home&v=2\""))))
            {
                Assert.Contains("My NORROVIO\nUsername", phone.Do("tap Tap to dismiss", "tap Log in"));
                Assert.Single(phone.Sent("/login?from=home&v=2&ticks="));
            }
        }

        // The crash-report cell posts what is stored (the start-up prompt has already taken a
        // report, whatever the answer), shows the reply page and leaves nothing stored.
        [Fact]
        public void CrashReportCellPostsAndShowsTheReply()
        {
            using (var phone = OnSettings())
            {
                var reply = phone.Do("tap Send crash report");
                Assert.Single(phone.Sent("POST http://m.scores.example/mobile/apps/sc/crashreport"));
                Assert.Contains("[browser] Thank you    Your crash report was received", reply);
                using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                    Assert.False(store.FileExists("FatalErrorLog.txt"));
            }
        }
    }
}
