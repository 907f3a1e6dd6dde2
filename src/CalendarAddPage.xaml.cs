/*
 * Lets the user add an appointment to a device calendar and choose how many minutes ahead a
 * reminder fires. The constructor fills the labels and reminder slider from the appointment and
 * stored settings, and each appearance fills the picker with editable calendars if calendar
 * permission is already granted. The picker and slider handlers write straight into
 * Helpers.Settings, which is the state shared with the add handler. That handler reads the
 * settings again, finds the calendar by name, builds the event with an optional reminder, and
 * reports the outcome in a dialog. The modal closes on success or cancel.
 */
using Plugin.Calendars.Abstractions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Calendars;
using Plugin.Permissions;
using Acr.UserDialogs;
using Evvonia.Data;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarAddPage : ContentPage
	{
        /// <summary>
        /// Source of the subject, details, place and start and end dates copied into the new
        /// calendar event.
        /// </summary>
        Appointment currentAppointment;

        public CalendarAddPage(Appointment appointment)
        {
            InitializeComponent();

            CalendarReminderMinutes.Value = Helpers.Settings.CalendarReminderMinutes;
            // The label is set here from the stored setting so its text matches the slider from
            // the start.
            SetCalendarReminderMinutesLabel();

            currentAppointment = appointment;
            Subject.Text = appointment.Subject;
            StartDate.Text = appointment.StartDateRelative;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await SetCalendarPicker();
        }
        
        private async System.Threading.Tasks.Task<bool> SetCalendarPicker()
        {
            // Permission is only checked, not requested; without it the picker stays empty and the
            // method returns false, a result OnAppearing ignores.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);

            if (status != PermissionStatus.Granted)
            {
                return false;
            }

            IList<Calendar> calendars = await CrossCalendars.Current.GetCalendarsAsync();
            // Only calendars that accept new events are offered, matching the check in
            // AddToCalendar_Clicked.
            foreach (Calendar calendar in calendars)
            {
                if (calendar.CanEditEvents)
                {
                    CalendarPicker.Items.Add(calendar.Name);

                    // The item just added is the last one, so that index selects the calendar
                    // whose name matches the stored choice.
                    if (Helpers.Settings.SelectedCalendar == calendar.Name)
                    {
                        CalendarPicker.SelectedItem = CalendarPicker.Items[CalendarPicker.Items.Count - 1];
                    }
                }
            }

            // With no stored match, the first listed calendar is selected.
            if (CalendarPicker.SelectedIndex < 0) { CalendarPicker.SelectedIndex = 0; }
            return true;
        }

        private void CalendarPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The choice is saved at once; AddToCalendar_Clicked finds the target calendar only by
            // this stored name.
            Helpers.Settings.SelectedCalendar = CalendarPicker.SelectedItem.ToString();
        }

        private void CalendarReminderMinutes_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The slider value is truncated toward zero, so 14.7 is stored as 14 minutes.
            Helpers.Settings.CalendarReminderMinutes = (int)e.NewValue;
            SetCalendarReminderMinutesLabel();
        }

        private void SetCalendarReminderMinutesLabel()
        {
            // Zero means no reminder, 1 gets the singular wording, 60 reads as one hour, and any
            // other count uses the plural minutes wording.
            switch (Helpers.Settings.CalendarReminderMinutes)
            {
                case 0:
                    CalendarReminderMinutesLabel.Text = "Ich möchte keine Erinnerung vor Spielbeginn";
                    break;
                case 1:
                    CalendarReminderMinutesLabel.Text = string.Format("Erinnere mich {0} Minute vor Spielbeginn", Helpers.Settings.CalendarReminderMinutes.ToString());
                    break;
                case 60:
                    CalendarReminderMinutesLabel.Text = string.Format("Erinnere mich 1 Stunde vor Spielbeginn", Helpers.Settings.CalendarReminderMinutes.ToString());
                    break;
                default:
                    CalendarReminderMinutesLabel.Text = string.Format("Erinnere mich {0} Minuten vor Spielbeginn", Helpers.Settings.CalendarReminderMinutes.ToString());
                    break;
            }
        }

        private async void AddToCalendar_Clicked(object sender, EventArgs e)
        {
            // set the calendar we are going to put our event in
            IList<Plugin.Calendars.Abstractions.Calendar> calendars = await CrossCalendars.Current.GetCalendarsAsync();
            Plugin.Calendars.Abstractions.Calendar calendar = null;
            foreach (Plugin.Calendars.Abstractions.Calendar c in calendars)
            {
                if (Helpers.Settings.SelectedCalendar == c.Name && c.CanEditEvents)
                {
                    calendar = c;
                    break;
                }
            }

            // Null when no editable calendar has the stored name, for example if that calendar was
            // removed or none was ever selected.
            if (calendar == null)
            {
                await UserDialogs.Instance.AlertAsync(string.Format("Der gewählte Kalender ({0}) ist leider nicht gültig. Bitte wähle einen neuen Kalender aus.", Helpers.Settings.SelectedCalendar), "Kalender ungültig");
            }
            else
            {
                // set the event
                Plugin.Calendars.Abstractions.CalendarEvent calendarEvent = new Plugin.Calendars.Abstractions.CalendarEvent();
                calendarEvent.Name = currentAppointment.Subject;
                calendarEvent.Description = currentAppointment.Details;
                calendarEvent.Location = currentAppointment.Place;
                calendarEvent.Start = currentAppointment.StartDate; // start
                calendarEvent.End = currentAppointment.EndDate; // end
                calendarEvent.AllDay = false;

                // add alert
                if (Helpers.Settings.CalendarReminderMinutes > 0)
                {
                    Plugin.Calendars.Abstractions.CalendarEventReminder reminder = new Plugin.Calendars.Abstractions.CalendarEventReminder();
                    // Minutes beyond 59 roll over, so 90 gives a reminder 1 hour 30 minutes before
                    // the start.
                    reminder.TimeBefore = new TimeSpan(0, Helpers.Settings.CalendarReminderMinutes, 0);
                    calendarEvent.Reminders = new List<Plugin.Calendars.Abstractions.CalendarEventReminder>();
                    calendarEvent.Reminders.Add(reminder);
                }

                // write event to our selected calendar
                bool success = false;
                // Any exception from writing the event counts as failure, which shows an alert and
                // keeps the page open for another try.
                try
                {
                    await CrossCalendars.Current.AddOrUpdateEventAsync(calendar, calendarEvent);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
                if (!success)
                {
                    await UserDialogs.Instance.AlertAsync("Leider konnte der Termin nicht in Deinen Kalender geschrieben werden. Bitte probiere es später erneut.", "Fehler beim Speichern");
                }
                else if (Helpers.Settings.CalendarReminderMinutes == 0)
                {
                    await UserDialogs.Instance.AlertAsync("Der Termin wurde Deinem Kalender hinzugefügt. Es wurde wie gewünscht kein Alarm aktiviert.", "Termin hinzugefügt");
                    await Navigation.PopModalAsync();
                }
                else
                {
                    // The raw minute count is inserted here, so a 60 minute reminder is reported
                    // in minutes.
                    await UserDialogs.Instance.AlertAsync(string.Format("Der Termin wurde in Deinen Kalender übertragen und Du wirst {0} Minuten vorher erinnert.", Helpers.Settings.CalendarReminderMinutes.ToString()), "Termin hinzugefügt");
                    await Navigation.PopModalAsync();
                }
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
