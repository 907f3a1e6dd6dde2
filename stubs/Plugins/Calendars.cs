/*
 * Stand-in for Plugin.Calendars: a plain stand-in of the phone's calendar store with one editable
 * and one read-only calendar. Added events are kept with their reminders and written to the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public IList<CalendarEventReminder> Reminders { get; set; }
    }

    public class CalendarEventReminder
    {
        public TimeSpan TimeBefore { get; set; }
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static CalendarsImplementation Current { get; } = new CalendarsImplementation();
    }

    public class CalendarsImplementation
    {
        readonly List<Calendar> calendars = new List<Calendar>
        {
            new Calendar { Name = "Mein Kalender", CanEditEvents = true },
            new Calendar { Name = "Feiertage", CanEditEvents = false }
        };

        public List<CalendarEvent> Events { get; } = new List<CalendarEvent>();

        public Task<IList<Calendar>> GetCalendarsAsync()
        {
            return Task.FromResult<IList<Calendar>>(calendars.ToList());
        }

        /// <summary>
        /// Every call appends the event, even one added before, whereas the real plugin updates an
        /// event it already stores.
        /// </summary>
        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (!calendar.CanEditEvents)
            {
                throw new UnauthorizedAccessException($"{calendar.Name} is read-only");
            }
            Events.Add(calendarEvent);
            var reminders = string.Join(", ", (calendarEvent.Reminders ?? new List<CalendarEventReminder>()).Select(r => $"{r.TimeBefore.TotalMinutes} min before"));
            Console.WriteLine($"[Calendar] {calendar.Name}: {calendarEvent.Name} {calendarEvent.Start:g} - {calendarEvent.End:g} ({calendarEvent.Location}) reminders: {reminders}");
            return Task.CompletedTask;
        }
    }
}
