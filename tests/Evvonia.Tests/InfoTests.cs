/*
 * Tests the filter and info tabs. The first test unchecks a station and a category on the filter
 * tab, checks that they drop out of the appointments tab, and then checks the station again. The
 * second test reads the info tab's counts, impressum, privacy text and version, follows its
 * buttons and links, and then starts a second app whose info tab shows the feedback and rating
 * buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Evvonia.Helpers;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class InfoTests : AppTest
    {
        [Fact]
        public void FilterTogglesStationsAndCategoriesOutOfTheList()
        {
            Start();
            var filter = Tab<FilterPage>();
            var list = filter.FindByName<ListView>("allOptions");
            var groups = ((IEnumerable<FilterListGrouped>)list.ItemsSource).ToList();
            Assert.Equal(new[] { "Fernsehsender", "Kategorien" }, groups.Select(g => g.LongName));
            // In Screen's text a group is a "# " heading with "  - " items, so ARD has row 0 and
            // Sport1 row 4 in group 0.
            Assert.Contains("# Fernsehsender\n  - ARD\n  - ZDF\n  - Sky\n  - DAZN\n  - Sport1\n  - LiveStream\n# Kategorien\n  - Bundesliga", Screen());

            TapRow(list, 0, 4);
            // Row 3 of the categories, which the asserts below show to be Champions League.
            TapRow(list, 1, 3);
            // ItemsSource is read again, so the asserts hold whether the taps changed the items in
            // place or replaced the groups.
            groups = ((IEnumerable<FilterListGrouped>)list.ItemsSource).ToList();
            Assert.False(groups[0].Single(i => i.Name == "Sport1").IsChecked);
            Assert.False(groups[1].Single(i => i.Name == "Champions League").IsChecked);
            // An untapped row keeps its check mark.
            Assert.True(groups[0].Single(i => i.Name == "ZDF").IsChecked);

            Tab<AppointmentsPage>();
            var screen = Screen();
            Assert.DoesNotContain("Sport1", screen);
            Assert.DoesNotContain("Champions League", screen);
            Assert.Contains("Bundesliga", screen);

            // A second tap on the same row checks Sport1 again, so its matches return.
            TapRow(Tab<FilterPage>().FindByName<ListView>("allOptions"), 0, 4);
            Assert.Contains("Sport1", Screen());
        }

        [Fact]
        public void InfoShowsTheDataImpressumAndLinks()
        {
            Start();
            var info = Tab<InfoPage>();

            var screen = Screen();
            // "jetzt" holds because the data was loaded by this Start; the counts come from the
            // sample feeds.
            Assert.Contains("Letzte Datenaktualisierung\njetzt\nAktuell bieten wir Dir 11 Termine, 24 Teams, 6 Sender und 5 Kategorien zur Auswahl!\n[Jetzt aktualisieren]", screen);
            Assert.Contains("Impressum\nFußball im TV Redaktion\nMusterstraße 1\n12345 Musterstadt\nDeutschland\nhttps://fussball.example/impressum\nfeedback@fussball.example\n+49 30 1234567", screen);
            Assert.Contains("Datenschutz\nWir speichern keine persönlichen Daten.", screen);
            Assert.Contains("App-Version\n2.1\n[Im AppStore anzeigen]", screen);

            Click(info, "Jetzt aktualisieren");
            // The loading stub writes its title to the console.
            Assert.Contains("[Loading] Daten werden vom Server geladen...", Output.ToString());
            Click(info, "Im AppStore anzeigen");
            Tap(info.FindByName<Label>("ImpressumHomepage"));
            Tap(info.FindByName<Label>("ImpressumEmail"));
            var output = Output.ToString();
            Assert.Contains("[Open] https://apps.example/android/fussball", output);
            Assert.Contains("[Open] https://fussball.example/impressum", output);
            // The email label opens a mailto: link built from the address shown.
            Assert.Contains("[Open] mailto:feedback@fussball.example", output);

            // The feedback part shows once the impressum is known when the page is made.
            Assert.DoesNotContain("[Nachricht an uns]", screen);
            // The settings file is cleared only when a test begins, so this second app finds what
            // the first one loaded, the impressum included.
            Start();
            info = Tab<InfoPage>();
            Click(info, "Nachricht an uns");
            Assert.Equal("Feedback", Shown<WebSitePage>().Title);
            // Closes the feedback page before the next button is clicked.
            Back();
            Click(info, "App bewerten");
            Shown<RatingPage>();
        }
    }
}
