/*
 * Checks that a new GameRunner first shows the LogoScreen, then reaches the MainMenu within 10
 * seconds.
 */
using Syriren.Game.Menu;
using Xunit;

namespace Syriren.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameShowsTheLogoThenTheTitle()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                Assert.IsType<LogoScreen>(l_runner.ActiveContext);

                l_runner.Until(() => l_runner.ActiveContext is MainMenu, 10f, "the title");
            }
        }
    }
}
