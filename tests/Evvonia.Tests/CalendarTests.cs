/*
 * Tests adding a match to the calendar from its detail page. The first test checks the one
 * calendar offered, how the reminder label reads at slider values 0, 1 and 60, the saved event
 * with its reminder and the return to the match page. The second test points the setting at a
 * calendar that is not offered, expects the save to be refused with the add page kept open, and
 * then cancels.
 */
using System.Linq;
using Evvonia.Helpers;
using Phone;
using Plugin.Calendars;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class CalendarTests : AppTest
    {
        [Fact]
        public void AMatchGoesIntoTheChosenCalendarWithItsReminder()
        {
            Start();
            var match = OpenMatch("Hamburger SV - Hertha BSC");

            Toolbar(match, "Zu Kalender hinzufügen");
            var add = Shown<CalendarAddPage>();
            var picker = add.FindByName<Picker>("CalendarPicker");
            Assert.Equal(new[] { "Mein Kalender" }, picker.Items);
            // The settings start empty for each test, so the app itself stored this choice when
            // the page opened.
            Assert.Equal("Mein Kalender", Settings.SelectedCalendar);
            var label = add.FindByName<Label>("CalendarReminderMinutesLabel");
            var slider = add.FindByName<Slider>("CalendarReminderMinutes");
            Assert.Equal("Erinnere mich 15 Minuten vor Spielbeginn", label.Text);
            // 0 turns the reminder off, 1 takes the singular "Minute", and 60 is written as "1
            // Stunde".
            Host.Run(() => slider.Value = 0);
            Assert.Equal("Ich möchte keine Erinnerung vor Spielbeginn", label.Text);
            Host.Run(() => slider.Value = 1);
            Assert.Equal("Erinnere mich 1 Minute vor Spielbeginn", label.Text);
            Host.Run(() => slider.Value = 60);
            Assert.Equal("Erinnere mich 1 Stunde vor Spielbeginn", label.Text);

            Click(add, "In Kalender speichern");

            // The event just saved is the last one in the calendar.
            var saved = CrossCalendars.Current.Events.Last();
            Assert.Equal("Hamburger SV - Hertha BSC", saved.Name);
            // 60 is the last slider value set above.
            Assert.Equal(60, saved.Reminders.Single().TimeBefore.TotalMinutes);
            Assert.Contains("[Alert] Termin hinzugefügt: Der Termin wurde in Deinen Kalender übertragen und Du wirst 60 Minuten vorher erinnert.", Output.ToString());
            // After saving, the add page is closed and the same match page object is shown again.
            Assert.Same(match, Host.ShownPage);
        }

        [Fact]
        public void ACalendarThatIsGoneIsRefusedAndCancelCloses()
        {
            Start();
            var match = OpenMatch("Hamburger SV - Hertha BSC");
            Toolbar(match, "Zu Kalender hinzufügen");
            var add = Shown<CalendarAddPage>();

            // Set behind the picker, to a name the calendar list does not hold.
            Settings.SelectedCalendar = "Feiertage";
            Click(add, "In Kalender speichern");
            Assert.Contains("[Alert] Kalender ungültig: Der gewählte Kalender (Feiertage) ist leider nicht gültig.", Output.ToString());
            Assert.Same(add, Host.ShownPage);

            Click(add, "Abbrechen");
            Assert.Same(match, Host.ShownPage);
        }
    }
}
