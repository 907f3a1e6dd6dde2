/*
 * Turns a date into German display text relative to the current local time, and forwards analytics
 * events to App Center. Both are static helpers, so the class never needs an instance.
 */
using System;
using System.Globalization;
using Microsoft.AppCenter.Analytics;

namespace Evvonia.Helpers
{
    public class General
    {
        public General()
        {
        }

        /// <summary>
        /// Past times get textTimeInPast prepended with no separator, so any space must be part of
        /// that argument. Future times start with a day word or a full date instead.
        /// </summary>
        public static string DateToText(DateTime date, string textTimeInPast)
        {
            // The German culture makes dddd and MMMM produce German weekday and month names
            // whatever the device language is.
            var culture = new CultureInfo("de-DE");
            string txt;
            var dt = date;

            // Times equal to or later than now fall into the future branch.
            if (dt < DateTime.Now)
            {
                if (dt.Date == DateTime.Today)
                {
                    // Minutes and Hours are components of the TimeSpan, not totals. Because dt is
                    // earlier today, hours is 0 to 23 and minutes is 0 to 59. Example: 2 h 5 min
                    // ago gives hours 2, minutes 5 and the text "2 Stunden und 5 Minuten".
                    var minutes = (DateTime.Now - dt).Minutes;
                    var hours = (DateTime.Now - dt).Hours;
                    // Less than a minute ago reads "jetzt" and gets no prefix.
                    if (hours == 0 && minutes == 0)
                    {
                        txt = "jetzt";
                    }
                    else if (hours == 0 && minutes == 1)
                    {
                        txt = textTimeInPast + "1 Minute";
                    }
                    else if (hours == 0 && minutes < 60)
                    {
                        txt = textTimeInPast + string.Format("{0} Minuten", minutes.ToString());
                    }
                    else if (hours == 1 && minutes == 0)
                    {
                        txt = textTimeInPast + "1 Stunde";
                    }
                    else if (hours == 1 && minutes == 1)
                    {
                        txt = textTimeInPast + "1 Stunde und 1 Minute";
                    }
                    else if (hours == 1)
                    {
                        txt = textTimeInPast + string.Format("1 Stunde und {0} Minuten", minutes.ToString());
                    }
                    else if (hours < 10 && minutes == 0)
                    {
                        txt = textTimeInPast + string.Format("{0} Stunden", hours.ToString());
                    }
                    else if (hours < 10 && minutes == 1)
                    {
                        txt = textTimeInPast + string.Format("{0} Stunden und 1 Minute", hours.ToString());
                    }
                    else if (hours < 10)
                    {
                        txt = textTimeInPast + string.Format("{0} Stunden und {1} Minuten", hours.ToString(), minutes.ToString());
                    }
                    else
                    {
                        // From ten hours ago onward the clock time is shown instead of a duration,
                        // e.g. "08:15 Uhr".
                        txt = textTimeInPast + string.Format("{0} Uhr", dt.ToString("HH:mm", culture));
                    }
                }
                else if (dt.Date == DateTime.Today.AddDays(-1))
                {
                    // Yesterday and the day before are compared by calendar date. So 23:50
                    // yesterday reads "gestern" even when it was only minutes ago.
                    txt = textTimeInPast + string.Format("gestern {0} Uhr", dt.ToString("HH:mm", culture));
                }
                else if (dt.Date == DateTime.Today.AddDays(-2))
                {
                    txt = textTimeInPast + string.Format("vorgestern {0} Uhr", dt.ToString("HH:mm", culture));
                }
                else
                {
                    // Anything older shows day and month without the year.
                    txt = textTimeInPast + string.Format("{0} {1} Uhr", dt.ToString("dd.MM.", culture), dt.ToString("HH:mm", culture));
                }
            }
            else
            {
                if (dt.Date == DateTime.Today)
                {
                    txt = string.Format("Heute um {0} Uhr", dt.ToString("HH:mm", culture));
                }
                else if (dt.Date == DateTime.Today.AddDays(1))
                {
                    txt = string.Format("Morgen um {0} Uhr", dt.ToString("HH:mm", culture));
                }
                else if (dt.Date == DateTime.Today.AddDays(2))
                {
                    txt = string.Format("Übermorgen um {0} Uhr", dt.ToString("HH:mm", culture));
                }
                else if (dt.Year != DateTime.Today.Year)
                {
                    // Later future dates include the weekday. The year is added only when it
                    // differs from the current year.
                    txt = string.Format("{0} um {1} Uhr", dt.ToString("dddd, dd. MMMM yyyy", culture), dt.ToString("HH:mm", culture));
                }
                else
                {
                    txt = string.Format("{0} um {1} Uhr", dt.ToString("dddd, dd. MMMM", culture), dt.ToString("HH:mm", culture));
                }
            }

            return txt;
        }

        /// <summary>
        /// Sends the bare event name to App Center Analytics with no extra properties. Sales uses
        /// it to log purchase outcomes.
        /// </summary>
        public static void TrackEvent(string eventText)
        {
            Analytics.TrackEvent(eventText);
        }
    }
}
