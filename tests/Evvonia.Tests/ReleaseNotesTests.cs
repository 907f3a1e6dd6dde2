/*
 * Checks the update notes after a version change. With 2.0 stored, the modal lists only some
 * notes, and OK closes it and stores 2.1 as the current version. A first run opens the list
 * without any notes.
 */
using Evvonia.Helpers;
using Phone;
using Xunit;

namespace Evvonia.Tests
{
    public class ReleaseNotesTests : AppTest
    {
        [Fact]
        public void AfterAnUpdateTheNotesShowUntilOk()
        {
            Settings.CurrentAppVersion = "2.0";
            var app = Start();

            var notes = Shown<VersionUpdateInformationPage>();
            var screen = Screen();
            Assert.Contains("Spiele lassen sich mit Erinnerung in den Kalender eintragen.", screen);
            Assert.DoesNotContain("Interne Fehlerbehebungen.", screen);
            Assert.DoesNotContain("Neu: Die Suche nach Datum und Teams.", screen);
            Click(notes, "OK");
            Assert.Empty(app.MainPage.Navigation.ModalStack);
            Assert.Equal("2.1", Settings.CurrentAppVersion);
        }

        [Fact]
        public void FirstRunShowsNoNotes()
        {
            var app = Start();

            Assert.Empty(app.MainPage.Navigation.ModalStack);
            Assert.IsType<AppointmentsPage>(Host.ShownPage);
        }
    }
}
