/*
 * Tests the appointments tab's toolbar items. "Anzeige" moves through four views in a fixed order
 * and stores each one in Settings.SelectedView: IconAndTextView, then TextOnlyView, then a list
 * with the app images and adverts, then ImagesView, and back to IconAndTextView. In ImagesView the
 * list is hidden and the FlowListView grid is shown. "Favoriten" turns ShowFavoritesOnly on only
 * when favourites are set and some of their matches are coming; otherwise it stays off and an
 * alert explains why.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DLToolkit.Forms.Controls;
using Evvonia.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class ListOptionsTests : AppTest
    {
        [Fact]
        public void AnzeigeGoesThroughTheFourViews()
        {
            Start();
            var page = Shown<AppointmentsPage>();
            var list = page.FindByName<ListView>("allAppointments");
            var grid = page.FindByName<FlowListView>("FlowAppointments");
            // The first view shows the icons image from the sample feed next to each subject.
            Assert.Contains("(Bild http://localhost:5311/images/icons/102.jpg) · SV Werder Bremen - VfB Stuttgart", Screen());

            Toolbar(page, "Anzeige");
            Assert.Equal("TextOnlyView", Settings.SelectedView);
            Assert.Contains("  - SV Werder Bremen - VfB Stuttgart · Bundesliga · Morgen um 18:30 Uhr", Screen());

            Toolbar(page, "Anzeige");
            // The third view switches to the app image and still shows the advert.
            Assert.Contains("(Bild http://localhost:5311/images/app/102.jpg) · SV Werder Bremen - VfB Stuttgart", Screen());
            Assert.Contains("(Werbung Standardbanner)", Screen());

            Toolbar(page, "Anzeige");
            Assert.Equal("ImagesView", Settings.SelectedView);
            Assert.False(list.IsVisible);
            Assert.True(grid.IsVisible);
            Assert.Contains("(Bild http://localhost:5311/images/app/102.jpg)", Screen());
            // The grid shows only the pictures, without the subjects.
            Assert.DoesNotContain("SV Werder Bremen - VfB Stuttgart", Screen());

            Toolbar(page, "Anzeige");
            Assert.Equal("IconAndTextView", Settings.SelectedView);
            Assert.True(list.IsVisible);
            Assert.False(grid.IsVisible);
        }

        [Fact]
        public void TheStarShowsOnlyFavourites()
        {
            Start();
            var page = Shown<AppointmentsPage>();

            Toolbar(page, "Favoriten");
            Assert.Contains("[Alert] Keine Favoriten gesetzt:", Output.ToString());
            // With no favourites the alert is given and the setting stays off.
            Assert.False(Settings.ShowFavoritesOnly);

            Settings.MyFavoriteTags = new List<string> { "Hertha BSC" };
            // Two kinds of favourite are set: a team name, and an appointment id.
            Settings.MyFavoriteAppointments = new List<int> { 105 };
            Toolbar(page, "Favoriten");
            Assert.True(Settings.ShowFavoritesOnly);
            var shown = Screen();
            Assert.Contains("Hamburger SV - Hertha BSC", shown);
            Assert.Contains("Hertha BSC - FC Schalke 04", shown);
            Assert.Contains("Deutschland - Frankreich", shown);
            // A match with neither favourite is hidden.
            Assert.DoesNotContain("SV Werder Bremen - VfB Stuttgart", shown);

            Toolbar(page, "Favoriten");
            Assert.False(Settings.ShowFavoritesOnly);
            // A second press turns the filter off, and every match shows again.
            Assert.Contains("SV Werder Bremen - VfB Stuttgart", Screen());
        }

        [Fact]
        public void FavouritesWithoutMatchesAreTold()
        {
            Start();
            var page = Shown<AppointmentsPage>();
            // A cached feed with no matches past the free days, and a favourite that plays in none.
            KeepCachedMatches((start, tags) => start <= DateTime.Today.AddDays(28));
            // A team that plays in none of the kept matches.
            Settings.MyFavoriteTags = new List<string> { "Spanien" };

            Toolbar(page, "Favoriten");

            Assert.Contains("[Alert] Keine Spiele: Ihre favorisierten Teams werden demnächst leider nicht live gezeigt.", Output.ToString());
            Assert.False(Settings.ShowFavoritesOnly);
        }
    }
}
