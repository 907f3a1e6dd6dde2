/*
 * Builds feeds in the server's RSS shape for the rules tests. Of wraps items in rss and channel.
 * Item makes an "item" element that has no namespace, while each of its fields is in
 * Settings.ItemNamespace. Match and Team fill in all the fields of a match or a team through Item.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Evvonia.Helpers;

namespace Evvonia.Tests
{
    /// <summary>Feeds written in the server's format, for the rules tests.</summary>
    static class Feeds
    {
        /// <summary>
        /// Read again from Settings on each use.
        /// </summary>
        static XNamespace Ns => Settings.ItemNamespace;

        public static XDocument Of(params XElement[] items) => new XDocument(new XElement("rss", new XElement("channel", items)));

        public static XElement Item(params (string Name, object Value)[] fields) =>
            new XElement("item", fields.Select(f => new XElement(Ns + f.Name, f.Value)));

        public static XElement Match(int id, DateTime start, string place = "ARD", string category = "Bundesliga", string tags = "Team A, Team B", int hours = 2)
        {
            // Every field is written, with empty or zero values where a test gives none;
            // CalendarID and CategoryID are fixed whatever the category. Match(7, start) gets the
            // subject "Spiel 7", and its EndDate is start plus hours, 2 by default. Both dates use
            // the "s" format, which writes no time zone.
            var item = Item(("AppointmentID", id), ("CalendarID", 5), ("Subject", $"Spiel {id}"), ("Place", place), ("ImageFilename", ""),
                ("ImageFilename2", ""), ("WebPathImageMatches", ""), ("WebPathImageApp", ""), ("WebPathImageIcons", ""),
                ("StartDate", start.ToString("s")), ("EndDate", start.AddHours(hours).ToString("s")), ("URL", ""), ("CategoryID", 1),
                ("CategorySubject", category), ("Details", ""), ("Latitude", 0), ("Longitude", 0), ("Tags", tags),
                ("WebSiteHomepage", ""), ("SocialMediaSummary", ""), ("SharingSummary", ""));
            return item;
        }

        public static XElement Team(int id, string name, string category) => Item(("TagID", id), ("TagName", name), ("Category", category));
    }
}
