/*
 * Tests the teams tab and team pages. FavoritesPage groups teams by category in the configured
 * order and filters them by the search bar and a favourites toggle. Tapping a row either marks a
 * favourite or opens FavoriteDetailsPage. The detail tests check which sections appear for a
 * well-documented team and which drop out for a team with little data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DLToolkit.Forms.Controls;
using Evvonia.Data;
using Evvonia.Helpers;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class TeamsTests : AppTest
    {
        /// <summary>
        /// Finds the row by TagName in the current ItemsSource of allTags, so the team must be
        /// visible there and not hidden by a search or the favourites view.
        /// </summary>
        static void TapTeam(FavoritesPage page, string name)
        {
            TapRow<Tag>(page.FindByName<ListView>("allTags"), t => t.TagName == name);
        }

        [Fact]
        public void TeamsAreGroupedSearchedAndOpened()
        {
            Start();
            var teams = Tab<FavoritesPage>();
            var searchBar = teams.FindByName<SearchBar>("TeamSearchBar");

            var screen = Screen();
            Assert.Contains("# Bundesliga\n  - (Bild http://localhost:5311/icons/fc_bayern_muenchen.png) · FC Bayern München", screen);
            Assert.True(screen.IndexOf("# 2. Bundesliga") < screen.IndexOf("# Nationalmannschaft"));
            Assert.True(screen.IndexOf("# Nationalmannschaft") < screen.IndexOf("# International"));

            // With no favourites chosen, the toggle only raises an alert.
            Toolbar(teams, "Favorite");
            Assert.Contains("[Alert] Keine Favoriten gewählt:", Output.ToString());
            // Searching and then clearing the text must bring back the full grouped list.
            Host.Run(() => searchBar.Text = "bay");
            Host.Run(() => searchBar.Text = "");
            Assert.Contains("# Bundesliga\n  - (Bild http://localhost:5311/icons/fc_bayern_muenchen.png) · FC Bayern München", Screen());

            // Here the tap adds the team to the favourites, whereas the tap on another team at the
            // end opens that team's page.
            TapTeam(teams, "Hertha BSC");
            Assert.Contains("Hertha BSC", Settings.MyFavoriteTags);
            Assert.Contains("[Alert] Favorit hinzugefügt: Wir haben Hertha BSC zu Deinen Favoriten hinzugefügt", Output.ToString());
            // The favourites view leaves out teams that are not favourites.
            Toolbar(teams, "Favorite");
            Assert.DoesNotContain("FC Bayern München", Screen());

            // Toggling back and searching "bay" leaves two teams, in the asserted order.
            Toolbar(teams, "Favorite");
            Host.Run(() => searchBar.Text = "bay");
            Assert.Equal(new[] { "Bayer 04 Leverkusen", "FC Bayern München" }, ((IEnumerable<Tag>)teams.FindByName<ListView>("allTags").ItemsSource).Select(t => t.TagName));

            Host.Run(() => searchBar.Text = "");
            TapTeam(teams, "Borussia Dortmund");
            Assert.Equal("Borussia Dortmund", Shown<FavoriteDetailsPage>().Title);
        }

        [Fact]
        public void TheTeamPageShowsWhatIsKnownOfTheTeam()
        {
            Start();
            TapTeam(Tab<FavoritesPage>(), "FC Bayern München");
            var team = Shown<FavoriteDetailsPage>();

            var screen = Screen();
            Assert.Contains("(Bild http://localhost:5311/icons/large/fc_bayern_muenchen.png)\n(Werbung TagDetailsBanner)\nDeine Favoriten\n[FC Bayern München hinzufügen]\nDie nächsten Spiele", screen);
            Assert.Contains("(Bild http://localhost:5311/images/app/101.jpg) · (Bild http://localhost:5311/images/app/104.jpg)", screen);
            Assert.Contains("Stadion:\nAllianz Arena\nWerner-Heisenberg-Allee 25\n80939\nMünchen\nBayern\nDeutschland\n[Allianz Arena]", screen);
            Assert.Contains("Andere Seiten über FC Bayern München:\n  - (Bild http://localhost:5311/icons/news.png)\n[Fanclub-Seite]", screen);
            Assert.Contains("Über FC Bayern München:\nDer Rekordmeister aus München.", screen);
            // Only visible images with a tap recognizer count as link icons, and the expected list
            // fixes their order.
            var icons = All<Image>(team).Where(i => i.IsVisible && i.GestureRecognizers.Count > 0).Select(i => (i.Source as FileImageSource)?.File);
            Assert.Equal(new[] { "smi_facebook.png", "smi_twitter.png", "smi_instagram.png", "smi_Home.png", "smi_Tickets.png", "smi_Shop.png", "smi_TV.png" }, icons);

            Tap(All<Image>(team).First(i => (i.Source as FileImageSource)?.File == "smi_facebook.png"));
            Click(team, "Allianz Arena");
            Click(team, "Fanclub-Seite");
            // The test builds a row from the ItemTemplate, binds it to the first site, and taps
            // the grid's first child to open that site.
            var sites = team.FindByName<FlowListView>("MoreSitesFlow");
            var row = (ViewCell)sites.ItemTemplate.CreateContent();
            row.BindingContext = ((System.Collections.IList)sites.ItemsSource)[0];
            Tap((View)((Grid)row.View).Children[0]);
            Toolbar(team, "Teilen");
            var output = Output.ToString();
            Assert.Contains("[Open] https://facebook.example/bayern", output);
            Assert.Contains("[Open] https://arena.example/", output);
            Assert.Contains("[Open] https://fans.example/bayern", output);
            Assert.Contains("[Open] https://news.example/bayern", output);
            Assert.Contains("[Share] FC Bayern München | In dieser kostenlosen App findest Du die nächsten Spiele von FC Bayern München: | https://apps.example/download/fussball", output);

            // Once the team is a favourite, the add button turns into a remove button.
            Click(team, "FC Bayern München hinzufügen");
            Assert.Contains("FC Bayern München", Settings.MyFavoriteTags);
            Assert.Contains("[FC Bayern München entfernen]", Screen());
        }

        [Fact]
        public void ATeamWithLittleKnownShowsOnlyThat()
        {
            Start();
            // Without matches past the free days the locked entry goes too.
            KeepCachedMatches((start, tags) => start <= DateTime.Today.AddDays(28) && !tags.Contains("Borussia Dortmund"));
            TapTeam(Tab<FavoritesPage>(), "Borussia Dortmund");

            // Sections without data (social networks, arena, other sites and description) drop
            // out, while the heading for further offers stays.
            var screen = Screen();
            Assert.Contains("Es werden demnächst keine Spiele von Borussia Dortmund live im Fernsehen oder Stream gezeigt.", screen);
            Assert.DoesNotContain("in sozialen Netzwerken", screen);
            Assert.Contains("Weitere Angebote von Borussia Dortmund:", screen);
            Assert.DoesNotContain("Stadion:", screen);
            Assert.DoesNotContain("Andere Seiten", screen);
            Assert.DoesNotContain("Über Borussia Dortmund:", screen);
        }
    }
}
