/*
 * Checks the start-up shell. MainPage is a green NavigationPage whose RootPage holds the four tabs
 * in order, the analytics entry names version and platform, and the list shows a match.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void StartShowsTheTabsInAGreenNavigationPageAndLogsTheStart()
        {
            var app = Start();

            var navigation = Assert.IsType<NavigationPage>(app.MainPage);
            Assert.Equal(Color.Green, navigation.BarBackgroundColor);
            var root = Assert.IsType<RootPage>(navigation.RootPage);
            Assert.Equal(new[] { "Termine", "Teams", "Filter", "Info" }, root.Children.Select(c => c.Title));
            Assert.Contains("[Analytics] Application Start 2.1 on Android", Output.ToString());
            Assert.Contains("FC Bayern München - Borussia Dortmund", Screen());
        }
    }
}
