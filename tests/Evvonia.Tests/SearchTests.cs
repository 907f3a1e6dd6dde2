/*
 * Drives SearchPage from the appointments list. The list's search toolbar item opens the page. The
 * date picker, team search bar, proposal rows and filter switches set the search, and Suchen
 * returns to the list with the search applied. While a search is active, the same toolbar item
 * clears it. The tests check the narrowed list, the day kept across time zones, the limit of
 * twenty chosen teams, cancelling, and sharing the app from the list toolbar.
 */
using System;
using System.Linq;
using Evvonia.Helpers;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class SearchTests : AppTest
    {
        /// <summary>
        /// The toolbar item opens the page only while no search is active; otherwise the same tap
        /// clears the search.
        /// </summary>
        static SearchPage OpenSearch(AppointmentsPage list)
        {
            Toolbar(list, "Suche");
            return Shown<SearchPage>();
        }

        [Fact]
        public void SearchingByTeamAndDayNarrowsTheListUntilCleared()
        {
            Start();
            var list = Shown<AppointmentsPage>();
            var search = OpenSearch(list);
            var days = search.FindByName<Picker>("SelectedDate");
            // Picker index 0 means all dates, 1 today and 2 tomorrow.
            Assert.Equal("Alle Termine", days.Items[0]);
            Assert.StartsWith("Heute (", days.Items[1]);
            Assert.StartsWith("Morgen (", days.Items[2]);

            // A lowercase query still finds the team, and since only one team matches, the second
            // proposal row stays hidden.
            Host.Run(() => search.FindByName<SearchBar>("TeamSearchBar").Text = "hertha");
            Assert.Equal("Hertha BSC", search.FindByName<Label>("TeamProposal1Name").Text);
            Assert.False(search.FindByName<StackLayout>("TeamProposal2").IsVisible);
            Tap(search.FindByName<StackLayout>("TeamProposal1"));
            Assert.Equal("Hertha BSC", search.FindByName<Label>("MySelectedTeams").Text);
            // Index 2 is tomorrow. Together with the chosen team, only that team's match on that
            // day remains.
            Host.Run(() => days.SelectedIndex = 2);
            Host.Run(() => search.FindByName<Switch>("FavoriteCategoriesOnly").IsToggled = false);
            Click(search, "Suchen");
            Assert.False(Settings.ShowFilteredByCategory);

            Assert.Same(list, Host.ShownPage);
            // While a search is active, the search icon becomes a close icon.
            Assert.Equal("ic_close.png", ((FileImageSource)list.FindByName<ToolbarItem>("SearchToolbarItem").IconImageSource).File);
            var found = Screen();
            Assert.Contains("Hamburger SV - Hertha BSC", found);
            Assert.DoesNotContain("Hertha BSC - FC Schalke 04", found);
            Assert.DoesNotContain("SV Werder Bremen - VfB Stuttgart", found);

            // The same toolbar tap now clears the search and brings back the full list.
            Toolbar(list, "Suche");
            Assert.False(Settings.IsSearchActive());
            Assert.Contains("SV Werder Bremen - VfB Stuttgart", Screen());
        }

        [Fact]
        public void SearchingByDayKeepsTheLocalDayWhileTheUtcDateDiffers()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            // The zone is chosen so local and UTC dates differ. The Etc names invert the sign:
            // after 12:00 UTC, UTC+14 is already the next day, and before noon, UTC-12 is still
            // the previous day. ClearCachedData makes TimeZoneInfo read the new zone.
            Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour >= 12 ? "Etc/GMT-14" : "Etc/GMT+12");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Start();
                var list = Shown<AppointmentsPage>();
                var search = OpenSearch(list);
                Host.Run(() => search.FindByName<Picker>("SelectedDate").SelectedIndex = 2);
                Click(search, "Suchen");
                // The stored date must be tomorrow in local time, and only the tomorrow group may
                // show.
                Assert.Equal(DateTime.Today.AddDays(1), Settings.MySearchDate);
                var screen = Screen();
                Assert.Contains("# Morgen (", screen);
                Assert.DoesNotContain("# Heute (", screen);
            }
            finally
            {
                // Restoring TZ and clearing the cache returns later tests in the process to the
                // original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TeamsAreProposedAndChosenUpToTwenty()
        {
            Start();
            var search = OpenSearch(Shown<AppointmentsPage>());
            var bar = search.FindByName<SearchBar>("TeamSearchBar");

            // "a" matches enough teams to fill all ten proposal rows and show the extra "more"
            // row.
            Host.Run(() => bar.Text = "a");
            Assert.True(search.FindByName<StackLayout>("TeamProposal10").IsVisible);
            Assert.True(search.FindByName<StackLayout>("TeamProposalMore").IsVisible);
            // Each tap picks the first proposal and removes it from the list. After 18 picks, no
            // "a" proposal is left, so row 1 hides.
            for (int i = 0; i < 18; i++)
            {
                Tap(search.FindByName<StackLayout>("TeamProposal1"));
            }
            Assert.False(search.FindByName<StackLayout>("TeamProposal1").IsVisible);
            // Two picks from "e" reach 20 teams, and a third tap only raises the maximum alert.
            Host.Run(() => bar.Text = "e");
            Tap(search.FindByName<StackLayout>("TeamProposal1"));
            Tap(search.FindByName<StackLayout>("TeamProposal1"));
            Assert.Equal(20, search.FindByName<Label>("MySelectedTeams").Text.Split(", ").Length);
            Tap(search.FindByName<StackLayout>("TeamProposal1"));
            Assert.Contains("[Alert] Maximum erreicht: Du hast bereits 20 Teams ausgewählt.", Output.ToString());

            Click(search, "Auswahl löschen");
            Assert.Equal("Alle Teams", search.FindByName<Label>("MySelectedTeams").Text);
            Assert.False(search.FindByName<Button>("ClearSelectedTeams").IsVisible);

            // Abbrechen discards the switch change, so ShowFilteredByLocation stays true.
            Host.Run(() => search.FindByName<Switch>("FavoriteLocationsOnly").IsToggled = false);
            Click(search, "Abbrechen");
            Assert.IsType<AppointmentsPage>(Host.ShownPage);
            Assert.True(Settings.ShowFilteredByLocation);
        }

        [Fact]
        public void SharingTheAppSharesTitleTextAndDownloadLink()
        {
            Start();
            Tab<InfoPage>();
            var list = Tab<AppointmentsPage>();

            Toolbar(list, "Teilen");

            // The logged share joins title, text and download link with " | ".
            Assert.Contains("[Share] Fußball im TV | In dieser kostenlosen App findest Du die nächsten Spiele die live im Fernsehen oder Stream gezeigt werden: | https://apps.example/download/fussball", Output.ToString());
        }
    }
}
