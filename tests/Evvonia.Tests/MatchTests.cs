/*
 * Exercises the match detail page through the inherited test helpers. Each test starts the app,
 * opens a match from the list by its subject, and then checks either the rendered screen text or
 * the log lines gathered in Output. The checks cover the layout for a running match, the stream
 * notices for later matches, the interstitial on every sixth opened match, the toolbar and button
 * actions, and the team logos. All tests share Settings, so the order of taps and asserts matters:
 * favouriting twice, for example, toggles the match back out.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Evvonia.Helpers;
using FFImageLoading.Forms;
using Plugin.Share;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class MatchTests : AppTest
    {
        [Fact]
        public void ARunningMatchShowsItsDetailsStreamTickerAndTeams()
        {
            Start();
            var match = OpenMatch("FC Bayern München - Borussia Dortmund");

            var screen = Screen();
            // The screen text has one line per visible element. The expectation stops at "Seit "
            // because the running time that follows depends on the clock.
            Assert.Contains("FC Bayern München - Borussia Dortmund\n(Bild http://localhost:5311/images/app/101.jpg)\n(Werbung DetailsSeitenBanner)\nBundesliga\nSky\nSeit ", screen);
            // Both team logos come from the large icon folder, and the match's own information
            // text follows them.
            Assert.Contains("[Livestream anschauen]\n[Liveticker öffnen]\nMehr Infos über die Teams:\n(Bild http://localhost:5311/icons/large/fc_bayern_muenchen.png)\n(Bild http://localhost:5311/icons/large/borussia_dortmund.png)\nSpielinformationen:\nDer Klassiker", screen);
        }

        [Fact]
        public void LaterMatchesTellWhereTheStreamIs()
        {
            Start();
            // Three later matches cover three stream notices: streamed elsewhere, available at
            // kick-off, and none at all. The first also lacks the ticker button, and the last
            // lacks the information section.
            OpenMatch("Real Madrid - FC Bayern München");
            Assert.Contains("ZDF überträgt die Sendung auch als LiveStream im Internet.", Screen());
            Assert.DoesNotContain("[Liveticker öffnen]", Screen());
            Back();
            OpenMatch("FC Schalke 04 - Fortuna Düsseldorf");
            Assert.Contains("Der Livestream ist verfügbar bei Spielbeginn.", Screen());
            Back();
            OpenMatch("SV Werder Bremen - VfB Stuttgart");
            Assert.Contains("Kein LiveStream verfügbar", Screen());
            Assert.DoesNotContain("Spielinformationen:", Screen());
        }

        [Fact]
        public void EverySixthCountedTapShowsAnInterstitial()
        {
            Start();
            // The same match is opened six times. The ad count must be 0 in rounds i = 0 to 4 and
            // exactly 1 in round 5, so each opening is counted once.
            for (int i = 0; i < 6; i++)
            {
                OpenMatch("SV Werder Bremen - VfB Stuttgart");
                Back();
                // Output keeps every line logged so far, so the regex count is cumulative and a
                // second interstitial would show up as 2.
                Assert.Equal(i == 5 ? 1 : 0, Regex.Matches(Output.ToString(), @"\[Ad\] interstitial shown").Count);
            }
        }

        [Fact]
        public void MatchActionsMarkShareStreamAndTicker()
        {
            Start();
            var match = OpenMatch("FC Bayern München - Borussia Dortmund");

            // The favourite item toggles. The first tap adds id 101 and switches the icon to the
            // filled star, and the second tap removes the id again.
            Toolbar(match, "Favorit");
            Assert.Contains(101, Settings.MyFavoriteAppointments);
            Assert.Equal("ic_star.png", ((FileImageSource)match.FindByName<ToolbarItem>("FavoriteToolbarItem").IconImageSource).File);
            Toolbar(match, "Favorit");
            Assert.DoesNotContain(101, Settings.MyFavoriteAppointments);

            // Sharing copies a text built from the subject and broadcaster to the clipboard,
            // raises an alert, and shares the match picture with the same id.
            Toolbar(match, "Teilen");
            Assert.Equal("FC Bayern München - Borussia Dortmund - live bei Sky. Alle Spiele im Fernsehen findest Du in dieser App.", CrossShare.Current.ClipboardText);
            var output = Output.ToString();
            Assert.Contains("[Alert] : Der Text wurde in die Zwischenablage kopiert.", output);
            Assert.Contains("[Share] picture http://localhost:5311/images/app/101.jpg", output);

            Click(match, "Livestream anschauen");
            Assert.Contains("[Open] http://localhost:5311/live/101", Output.ToString());

            // Unlike the stream button, the ticker opens inside the app as a WebSitePage with a
            // fixed URL that does not depend on the match id.
            Click(match, "Liveticker öffnen");
            var ticker = Shown<WebSitePage>();
            Assert.Equal("Live-Ticker", ticker.Title);
            Assert.Equal("https://www.sport.de/fussball/heute-live/", ((UrlWebViewSource)ticker.FindByName<WebView>("web").Source).Url);
        }

        [Fact]
        public void ATeamLogoOpensTheTeamPageOrTellsItIsMissing()
        {
            Start();
            var match = OpenMatch("Real Madrid - FC Bayern München");
            // The stack holds one CachedImage per team, in the order of the subject. Index 0 has
            // no team page and index 1 has one.
            var logos = match.FindByName<StackLayout>("TeamDetailsImagesStackLayout").Children.Cast<CachedImage>().ToList();

            Tap(logos[0]);
            Assert.Contains("[Alert] Nicht gefunden: Die Detailseite kann leider nicht geladen werden.", Output.ToString());
            // After the missing-page alert, the match page stays on top.
            Assert.Same(match, Shown<AppointmentPage>());

            Tap(logos[1]);
            Assert.Equal("FC Bayern München", Shown<FavoriteDetailsPage>().Title);
        }
    }
}
