/*
 * Tests the appointments tab. The first test loads the served feeds and checks the day groups, the
 * advert, the row that stands for matches without a licence and the toast for a bad item; it then
 * changes settings and pulls to refresh. The second test closes the feed server for the start and
 * expects the two alerts for no connection and no appointments.
 */
using System.Collections.Generic;
using System.Linq;
using DataServer;
using Evvonia.Data;
using Evvonia.Helpers;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class AppointmentsPageTests : AppTest
    {
        [Fact]
        public void TheServedMatchesShowByDayWithAdvertsAndTheLockedRest()
        {
            Start();
            var page = Shown<AppointmentsPage>();

            // In Screen's text a day group is a "# " heading with its count in brackets.
            var screen = Screen();
            Assert.Contains("# Morgen (", screen);
            Assert.Contains("# Übermorgen (", screen);
            Assert.Contains("SV Werder Bremen - VfB Stuttgart · Bundesliga · Morgen um 18:30 Uhr · Sport1", screen);
            Assert.Contains("(Werbung Standardbanner)", screen);
            // The two matches checked as missing below show up on the appointments tab only
            // without a licence, as the licence tests show.
            Assert.Contains("2 weitere Spiele", screen);
            Assert.DoesNotContain("Borussia Dortmund - VfB Stuttgart", screen);
            Assert.DoesNotContain("FC Bayern München - SV Werder Bremen", screen);
            // The toast stub writes to the console, which AppTest sends into Output.
            Assert.Contains("[Toast] Ein fehlerhafter Termin wird nicht angezeigt.", Output.ToString());

            // The store's prices are known after the first load, so a refresh names the year price.
            // A root that can't be reached is passed over for the next.
            Settings.IgnoreLocations = new List<string> { "Sport1" };
            // Settings written here are read by the refresh that follows, not by the load already
            // done.
            Settings.RootURLs = new List<string> { "http://localhost:1/", Settings.RootURLs[0] };
            var list = page.FindByName<ListView>("allAppointments");
            Host.Run(((IListViewController)list).SendRefreshing);
            Assert.DoesNotContain("Sport1", Screen());
            // Single throws unless the row appears exactly once across all groups.
            var locked = ((IEnumerable<AppointmentListGrouped>)list.ItemsSource).SelectMany(g => g).Single(a => a.Subject == "2 weitere Spiele");
            Assert.Contains("Eine Jahreslizenz kostet nur 9,99 €", locked.Details);
            // False here shows the refresh ran to its end and cleared the flag.
            Assert.False(list.IsRefreshing);
            Assert.DoesNotContain("Keine Internetverbindung", Output.ToString());
        }

        [Fact]
        public void WithoutAServerTheUserIsTold()
        {
            // A closed HttpListener cannot be started again, so a new one is made in finally, even
            // when Start throws; later tests share the static Server and would find no feeds
            // otherwise.
            Server.Close();
            try
            {
                Start();
            }
            finally
            {
                Server = FeedServer.Start(FeedServer.Folder, FeedServer.Port);
            }

            var output = Output.ToString();
            Assert.Contains("[Alert] Keine Internetverbindung: Bitte prüfe die Verbindung.", output);
            Assert.Contains("[Alert] Keine Termine: Es konnten leider keine Termine geladen werden (Android 2.1).", output);
        }
    }
}
