/*
 * Models a location whose checked state is kept as absence from the Settings.IgnoreLocations name
 * list. Locations are read from a location XML document, optionally filtered against that list,
 * and LocationListGrouped wraps the result in one observable group for grouped display.
 */
using Acr.UserDialogs;
using Evvonia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvonia.Data
{
    public class Location
    {
        public string LocationName { get; set; }

        /// <summary>
        /// Checked means not ignored: a location is checked unless its name appears in the ignore
        /// list.
        /// </summary>
        public bool IsChecked
        {
            get
            { return !(Settings.IgnoreLocations.Contains(this.LocationName)); }
            set
            {
                // Get List
                List<string> liste = Settings.IgnoreLocations;
                // Only a real change writes back: true on an ignored name removes it, false on a
                // non-ignored name adds it; true when already absent or false when already present
                // does nothing, so no duplicates are added.
                if ((liste.Contains(this.LocationName)) && (value) )
                {
                    // Delete Entry
                    liste.Remove(this.LocationName);
                    // Assigning the list back through Settings.IgnoreLocations hands the change to
                    // that setter rather than only editing the returned list.
                    Settings.IgnoreLocations = liste;
                }
                else if ((!liste.Contains(this.LocationName)) && (!value))
                {
                    // insert Entry
                    liste.Add(this.LocationName);
                    Settings.IgnoreLocations = liste;
                }
            }
        }

        public Location(string locationName)
        {
            LocationName = locationName;
        }

        public static List<Location> GetAllLocationsFromLocal(bool FavoritesOnly)
        {
            return GetAllLocationsFromLocal(FavoritesOnly, Settings.LocationsXML);
        }

        public static List<Location> GetAllLocationsFromLocal(bool FavoritesOnly, XDocument xDoc)
        {
            List<Location> list = new List<Location>();
            int fehlerhafteEinträge = 0;
            if (xDoc != null)
            {
                List<string> ignoreLocations;

                // With FavoritesOnly false an empty list is used, so every location passes the
                // filter below.
                if (FavoritesOnly)
                    ignoreLocations = Settings.IgnoreLocations; // read values from settings
                else
                    ignoreLocations = new List<string>(); // read all


                // "Location" is matched without a namespace at any depth; each element's text is
                // taken as the location name.
                foreach (var location in xDoc.Descendants("Location"))
                {
                    try
                    {
                        if ((!FavoritesOnly) || (!ignoreLocations.Contains(location.Value)))
                            list.Add(new Location(location.Value));
                    }
                    catch (Exception)
                    {
                        fehlerhafteEinträge += 1;
                    };
                }
            }
            // Failures are reported in one toast after the loop: one failure gives the singular
            // message, two or more prepend the count, zero shows nothing.
            if (fehlerhafteEinträge == 1)
                UserDialogs.Instance.Toast("Ein fehlerhafter Eintrag wird nicht angezeigt.");
            else if (fehlerhafteEinträge > 1)
                UserDialogs.Instance.Toast(fehlerhafteEinträge.ToString() + " fehlerhafte Einträge werden nicht angezeigt.");
            return list;
        }
    }

    public class LocationListGrouped : System.Collections.ObjectModel.ObservableCollection<Location>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public static System.Collections.ObjectModel.ObservableCollection<LocationListGrouped> GetLocationList(bool favoritesOnly)
        {
            System.Collections.ObjectModel.ObservableCollection<LocationListGrouped> groupedLocations = new System.Collections.ObjectModel.ObservableCollection<LocationListGrouped>();
            List<Location> locations = Location.GetAllLocationsFromLocal(favoritesOnly);
            if (locations.Count > 0)
            {
                // All locations go into a single group; when there are none the result has zero
                // groups rather than one empty group.
                LocationListGrouped grp = new LocationListGrouped() { LongName = "Location", ShortName="1"};
                foreach (Location loc in locations)
                    grp.Add(loc);
                groupedLocations.Add(grp);
            }
            return groupedLocations;
        }
    }
}
