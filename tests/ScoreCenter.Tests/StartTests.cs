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
                Assert.Contains("GET http://m.scores.example/mobile/apps/sc/shellv2?version=2.0.0", string.Join("\n", phone.Server.Requests));
            }
        }
    }
}
