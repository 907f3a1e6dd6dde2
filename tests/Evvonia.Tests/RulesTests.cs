/*
 * Tests the app's rules directly on Settings and the data helpers, without opening pages. The
 * rules covered are date wording, cache ages, the interstitial counter, update notes, bundled
 * defaults, appointment filtering and locking, list grouping, team grouping, team details, and the
 * hide-if-empty converter. Feeds builds the XML input, which the tests pass either as an argument
 * or through Settings.AppointmentsXML and Settings.TagsXML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evvonia.Data;
using Evvonia.Helpers;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace Evvonia.Tests
{
    public class RulesTests : AppTest
    {
        /// <summary>
        /// German culture makes the expected weekday and month names match the app's German
        /// wording.
        /// </summary>
        static readonly CultureInfo German = new CultureInfo("de-DE");

        public RulesTests()
        {
            // xUnit creates a new instance for each test, so every test starts from the bundled
            // values loaded here.
            Settings.SetDefaultsFromFile(true);
        }

        [Fact]
        public void DateToTextNamesPastAndComingTimes()
        {
            var now = DateTime.Now;
            // Each time is moved one extra second back, so at least whole minutes have passed even
            // if the clock ticks during the test. For example, Ago(61) lies 61 minutes and 1
            // second back and reads "Seit 1 Stunde und 1 Minute".
            string Ago(int minutes) => General.DateToText(now.AddMinutes(-minutes).AddSeconds(-1), "Seit ");
            // Relative wording holds only for times earlier today. Up to 150 minutes back must
            // still fall on today, so these checks run only from 03:00.
            if (now.Hour >= 3)
            {
                Assert.Equal("jetzt", Ago(0));
                Assert.Equal("Seit 1 Minute", Ago(1));
                Assert.Equal("Seit 5 Minuten", Ago(5));
                Assert.Equal("Seit 1 Stunde", Ago(60));
                Assert.Equal("Seit 1 Stunde und 1 Minute", Ago(61));
                Assert.Equal("Seit 1 Stunde und 15 Minuten", Ago(75));
                Assert.Equal("Seit 2 Stunden", Ago(120));
                Assert.Equal("Seit 2 Stunden und 1 Minute", Ago(121));
                Assert.Equal("Seit 2 Stunden und 30 Minuten", Ago(150));
            }
            // Ten hours back turns into a clock time. That point is still today only from 11:00
            // on.
            if (now.Hour >= 11)
            {
                Assert.Equal($"Seit {now.AddHours(-10).AddSeconds(-1):HH:mm} Uhr", Ago(600));
            }
            // Yesterday and the day before use words plus the clock time. Five days back falls
            // back to day and month.
            Assert.Equal("Seit gestern 18:30 Uhr", General.DateToText(DateTime.Today.AddDays(-1).AddHours(18.5), "Seit "));
            Assert.Equal("vorgestern 18:30 Uhr", General.DateToText(DateTime.Today.AddDays(-2).AddHours(18.5), ""));
            var older = DateTime.Today.AddDays(-5).AddHours(18.5);
            Assert.Equal($"Seit {older:dd.MM.} 18:30 Uhr", General.DateToText(older, "Seit "));

            // From 23:00 on, 23:30 today could already be past, so this check runs only before
            // then.
            if (now.Hour < 23)
            {
                Assert.Equal("Heute um 23:30 Uhr", General.DateToText(DateTime.Today.AddHours(23.5), "Seit "));
            }
            Assert.Equal("Morgen um 20:45 Uhr", General.DateToText(DateTime.Today.AddDays(1).AddHours(20.75), "Seit "));
            Assert.Equal("Übermorgen um 20:45 Uhr", General.DateToText(DateTime.Today.AddDays(2).AddHours(20.75), "Seit "));
            var later = DateTime.Today.AddDays(3).AddHours(20.75);
            // From three days ahead, the weekday and date are written, with the year only when it
            // differs from the current year.
            var format = later.Year == DateTime.Today.Year ? "dddd, dd. MMMM" : "dddd, dd. MMMM yyyy";
            Assert.Equal($"{later.ToString(format, German)} um 20:45 Uhr", General.DateToText(later, "Seit "));
            var nextYear = DateTime.Today.AddYears(1).AddHours(20.75);
            Assert.Equal($"{nextYear.ToString("dddd, dd. MMMM yyyy", German)} um 20:45 Uhr", General.DateToText(nextYear, "Seit "));
        }

        [Fact]
        public void CachedDataAgesByHoursAndDays()
        {
            // Appointments need a refresh when they were never fetched, or fetched before today's
            // midnight, even one tick before.
            Assert.True(Settings.NeedUpdateAppointments);
            Settings.LastDataRetrievalAppointments = DateTime.Now;
            Assert.False(Settings.NeedUpdateAppointments);
            Settings.LastDataRetrievalAppointments = DateTime.Today.AddTicks(-1);
            Assert.True(Settings.NeedUpdateAppointments);

            // Tags expire at an age between 143 and 145 hours, roughly six days.
            Settings.LastDataRetrievalTags = DateTime.Now.AddHours(-143);
            Assert.False(Settings.NeedUpdateTags);
            Settings.LastDataRetrievalTags = DateTime.Now.AddHours(-145);
            Assert.True(Settings.NeedUpdateTags);
            // Locations fetched just before midnight still count as fresh, unlike appointments.
            Settings.LastDataRetrievalLocations = DateTime.Today.AddTicks(-1);
            Assert.False(Settings.NeedUpdateLocations);
            Assert.True(Settings.NeedUpdateCategories);
            // An empty but non-null product list counts as loaded.
            Settings.AllAvailableInAppPurchases = new List<InAppBillingProduct>();
            Assert.False(Settings.NeedUpdateInAppPurchases);
        }

        [Fact]
        public void EverySixthReadShowsAnInterstitialUnlessLicensed()
        {
            // Each read advances the counter, so in twelve reads in a row only index 5 and index
            // 11 are true.
            var reads = Enumerable.Range(0, 12).Select(_ => Settings.ShowInterstitialAdCounterNow).ToList();
            Assert.Equal(new[] { 5, 11 }, reads.Select((shown, i) => shown ? i : -1).Where(i => i >= 0));

            // A license ending today still counts as active, so none of the six reads shows an ad.
            Settings.LicenseEndDate = DateTime.Today;
            Assert.DoesNotContain(true, Enumerable.Range(0, 6).Select(_ => Settings.ShowInterstitialAdCounterNow));
            Settings.LicenseEndDate = DateTime.Today.AddDays(-1);
            Assert.False(Settings.ShowInterstitialAdCounterNow);
        }

        /// <summary>
        /// The newer the stored version, the fewer notes are gathered. An equal version or an empty
        /// one gathers none.
        /// </summary>
        [Theory]
        [InlineData("2.0", 2)]
        [InlineData("1.0", 3)]
        [InlineData("0.9", 4)]
        [InlineData("2.1", 0)]
        [InlineData("", 0)]
        public void NewAppUpdatesGathersTheShownNotesOfNewerVersions(string stored, int notes)
        {
            Settings.CurrentAppVersion = stored;
            // After each read, 2.1 is stored. The shortcut is reset to its bundled value except
            // when the stored version already equals 2.1.
            Settings.ApplicationShortcut = "old";

            Assert.Equal(notes, Settings.NewAppUpdates.Count);
            Assert.Equal("2.1", Settings.CurrentAppVersion);
            Assert.Equal(stored == "2.1" ? "old" : "fussball", Settings.ApplicationShortcut);
        }

        [Fact]
        public void DefaultsComeFromTheBundledSettings()
        {
            // These are the bundled values loaded in the constructor.
            Assert.Equal(5, Settings.CurrentCalendarID);
            Assert.Equal(new[] { "http://localhost:5311/" }, Settings.RootURLs);
            Assert.Equal("http://localhost:5311/icons/[tagname].png", Settings.TagsIconsUrl);
            Assert.Equal("http://localhost:5311/datatags/", Settings.TagDetailsUrl);
            Assert.Equal("https://apps.example/download/fussball", Settings.AppDownloadLink);
            Assert.Equal(28, Settings.DaysWithoutLicense);
            Assert.True(Settings.ShowFavoritesDetailsPage);
            Assert.Equal(new[] { "Bundesliga", "2. Bundesliga", "Nationalmannschaft", "International" }, Settings.TagCategories);
            Assert.Equal("IconAndTextView", Settings.SelectedView);

            // False keeps values the user changed, and true restores the bundled ones.
            // SelectedView keeps the user's choice in both cases.
            Settings.SelectedView = "TextOnlyView";
            Settings.DaysWithoutLicense = 3;
            Settings.SetDefaultsFromFile(false);
            Assert.Equal(3, Settings.DaysWithoutLicense);
            Settings.SetDefaultsFromFile(true);
            Assert.Equal(28, Settings.DaysWithoutLicense);
            Assert.Equal("TextOnlyView", Settings.SelectedView);
        }

        [Fact]
        public void AppointmentsAreFilteredAndLockedPastTheFreeDays()
        {
            // Items 1 and 2 are tomorrow and item 3 is the day after. Item 4 is three hours past,
            // and items 5 and 6 lie beyond the 28 free days. Item 7 has only an id.
            var day = DateTime.Today.AddDays(1).AddHours(18);
            var feed = Feeds.Of(
                Feeds.Match(1, day, place: "ARD", tags: "Team A, Team C II"),
                Feeds.Match(2, day, place: "Sky", tags: "Hertha BSC, Team C"),
                Feeds.Match(3, day.AddDays(1), category: "Pokal"),
                Feeds.Match(4, DateTime.Now.AddHours(-3)),
                Feeds.Match(5, DateTime.Today.AddDays(30)),
                Feeds.Match(6, DateTime.Today.AddDays(31)),
                Feeds.Item(("AppointmentID", 7)));
            Settings.IgnoreLocations = new List<string> { "Sky" };
            Settings.IgnoreCategories = new List<string> { "Pokal" };
            Settings.MyFavoriteAppointments = new List<int> { 3 };
            Settings.MyFavoriteTags = new List<string> { "Hertha BSC" };
            Settings.AllAvailableInAppPurchases = new[] { new InAppBillingProduct { ProductId = "FussballimFreeTVYearSubscription", LocalizedPrice = "9,99 €" } };
            List<int> Ids(bool favourites, bool byLocation, bool byCategory, DateTime date, List<string> tags = null) =>
                Appointment.GetAllAppointmentsFromLocal(favourites, byLocation, byCategory, date, tags, feed).Select(a => a.AppointmentID).ToList();

            // Unfiltered, the past match 4 is dropped. Matches 5 and 6 become one locked entry
            // with id int.MaxValue, and the incomplete item 7 is skipped with a toast.
            Assert.Equal(new[] { 1, 2, 3, int.MaxValue }, Ids(false, false, false, DateTime.MinValue));
            // The location and category filters drop 2, whose place is ignored, and 3, whose
            // category is ignored.
            Assert.Equal(new[] { 1, int.MaxValue }, Ids(false, true, true, DateTime.MinValue));
            Assert.Equal(new[] { 3, int.MaxValue }, Ids(false, false, false, day.AddDays(1).Date));
            // Favourites mode keeps 3 as a favourite appointment and 2 because it carries a
            // favourite tag.
            Assert.Equal(new[] { 2, 3, int.MaxValue }, Ids(true, false, false, DateTime.MinValue));
            // The tag "Team C" selects match 2 but not match 1, which carries "Team C II". Tags
            // therefore compare as whole comma-separated names.
            Assert.Equal(new[] { 2, int.MaxValue }, Ids(false, false, false, DateTime.MinValue, new List<string> { "Team C" }));
            Assert.Contains("[Toast] Ein fehlerhafter Termin wird nicht angezeigt.", Output.ToString());
            var locked = Appointment.GetAllAppointmentsFromLocal(false, false, false, DateTime.MinValue, null, feed).Last();
            // The locked entry counts the two hidden matches, quotes the yearly price, and is
            // dated at the end of the free days, today plus 28.
            Assert.Equal("2 weitere Spiele", locked.Subject);
            Assert.Contains("Eine Jahreslizenz kostet nur 9,99 €", locked.Details);
            Assert.Equal(DateTime.Today.AddDays(28), locked.StartDate);

            Settings.LicenseEndDate = DateTime.Today;
            // With a license, no locked entry appears and 5 and 6 show, while the past match stays
            // out.
            Assert.Equal(new[] { 1, 2, 3, 5, 6 }, Ids(false, false, false, DateTime.MinValue));
        }

        [Fact]
        public void TheListGroupsByDayAndPlacesAdverts()
        {
            // After 22:00, thirty minutes ahead could cross midnight, so the current time is used
            // instead.
            var today = DateTime.Now.Hour < 22 ? DateTime.Now.AddMinutes(30) : DateTime.Now;
            var days = new[] { 1, 2, 4, 10, 400 }.Select(d => DateTime.Today.AddDays(d).AddHours(12)).ToList();
            // Eleven matches: one today, one each at +1, +2, +4 and +10 days, then six more at +10
            // days.
            var dates = new[] { today }.Concat(days.Take(4)).Concat(Enumerable.Repeat(days[3], 6)).ToList();
            Settings.AppointmentsXML = Feeds.Of(dates.Select((d, i) => Feeds.Match(i + 1, d)).ToArray());

            var rows = AppointmentListGrouped.GetAppointmentList().SelectMany(g => g).Select(a => a.Subject == "Werbung" ? 0 : a.AppointmentID);
            // An advert row, shown as 0, follows match 4, and another closes the list after match
            // 11.
            Assert.Equal(new[] { 1, 2, 3, 4, 0, 5, 6, 7, 8, 9, 10, 11, 0 }, rows);

            Settings.LicenseEndDate = DateTime.Today;
            // Licensed, and with a twelfth match 400 days out, the headers read: today, tomorrow,
            // the day after, "Nächsten" with the weekday for +4, a plain date for +10 (year only
            // if different), and +400 always with the year. No advert rows appear.
            Settings.AppointmentsXML = Feeds.Of(dates.Append(days[4]).Select((d, i) => Feeds.Match(i + 1, d)).ToArray());
            var groups = AppointmentListGrouped.GetAppointmentList();
            Assert.Equal(new[]
            {
                $"Heute ({DateTime.Today.ToString("dddd, dd. MMMM", German)})",
                $"Morgen ({days[0].ToString("dddd, dd. MMMM", German)})",
                $"Übermorgen ({days[1].ToString("dddd, dd. MMMM", German)})",
                days[2].ToString("'Nächsten' dddd (dd. MMMM)", German),
                days[3].ToString(days[3].Year == DateTime.Today.Year ? "dddd, dd. MMMM" : "dddd, dd. MMMM yyyy", German),
                days[4].ToString("dddd, dd. MMMM yyyy", German)
            }, groups.Select(g => g.LongName));
            Assert.DoesNotContain(groups.SelectMany(g => g), a => a.Subject == "Werbung");
        }

        [Fact]
        public void TeamsGroupInTheSettingsOrderWithTheRestInTheLastGroup()
        {
            // Team C's category is not listed in TagCategories, so it joins the last configured
            // group.
            Settings.TagsXML = Feeds.Of(
                Feeds.Team(1, "Team A", "International"),
                Feeds.Team(2, "Team B", "Bundesliga"),
                Feeds.Team(3, "Team C", "Regionalliga"),
                Feeds.Team(4, "Team D", "Bundesliga"));
            string Groups(bool favourites) => string.Join("; ", TagListGrouped.GetTagList(favourites).Select(g => g.LongName + ": " + string.Join(", ", g.Select(t => t.TagName))));

            Assert.Equal("Bundesliga: Team B, Team D; International: Team A, Team C", Groups(false));
            Settings.MyFavoriteTags = new List<string> { "Team D" };
            Assert.Equal("Bundesliga: Team D", Groups(true));
            // Without a configured order, each category forms its own group, in the order
            // asserted.
            Settings.TagCategories = null;
            Assert.Equal("Bundesliga: Team B, Team D; International: Team A; Regionalliga: Team C", Groups(false));
        }

        [Fact]
        public void TeamDetailsReadTheNumberedWebsites()
        {
            // Only websites 0 and 1 come out. They keep their index order despite websiteSort, and
            // the lone websiteURL3 is ignored.
            var details = new TagDetails(Feeds.Of(Feeds.Item(("TagName", "Team A"), ("TwitterTag", ""), ("Category", ""), ("Homepage", ""),
                ("Arena", ""), ("ArenaAddress", ""), ("ArenaPostCode", ""), ("ArenaCity", ""), ("ArenaRegion", ""), ("ArenaCountry", ""),
                ("ArenaHomepage", ""), ("Facebook", ""), ("Twitter", ""), ("Youtube", ""), ("Instagram", ""), ("GooglePlus", ""),
                ("ClubTV", ""), ("Tickets", ""), ("Fanshop", ""), ("Wikipedia", ""), ("Description", ""), ("RSS", ""),
                ("websiteURL0", "https://a.example/"), ("websiteTitle0", "A"), ("websiteDescription0", "Erste"), ("websiteSort0", 2), ("websiteLogoURL0", "https://a.example/logo.png"),
                ("websiteURL1", "https://b.example/"), ("websiteTitle1", "B"), ("websiteDescription1", "Zweite"), ("websiteSort1", 1), ("websiteLogoURL1", ""),
                ("websiteURL3", "https://d.example/"))));

            Assert.Equal(new[] { "A", "B" }, details.Webseiten.Select(w => w.Title));
            Assert.Equal(new[] { 2, 1 }, details.Webseiten.Select(w => w.Sort));
            Assert.Equal("https://a.example/logo.png", details.Webseiten[0].LogoURL);
            // LogoURL comes from the team name: "Team A" becomes team_a.png under the large icons
            // folder.
            Assert.Equal("http://localhost:5311/icons/large/team_a.png", details.LogoURL);
        }

        [Fact]
        public void EmptyValuesHide()
        {
            // Zero numbers, null and whitespace-only strings hide; non-zero numbers and real text
            // show.
            var converter = new HideIfEmptyConverter();
            bool Shows(object value) => (bool)converter.Convert(value, typeof(bool), null, CultureInfo.InvariantCulture);

            Assert.False(Shows(0));
            Assert.False(Shows(0.0));
            Assert.True(Shows(3L));
            Assert.False(Shows(null));
            Assert.False(Shows(" "));
            Assert.True(Shows("https://a.example/"));
        }
    }
}
