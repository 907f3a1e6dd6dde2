/*
 * Shows locations and categories as two checkable groups in the page's list view, with the
 * locations group first and any empty group left out. When the page appears or is pulled to
 * refresh, it first downloads locations and categories from the server if the stored XML is
 * missing, marked as needing an update, or a reload is forced. Downloads happen only while online.
 * Afterwards the list is rebuilt from local data. Tapping a row flips IsChecked on the matching
 * local entry and rebuilds the list through the same refresh path.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Collections.Generic;
using Acr.UserDialogs;
using Evvonia.Data;
using Evvonia.Helpers;

namespace Evvonia
{
    public partial class FilterPage : ContentPage
    {
        /// <summary>
        /// Nothing in this class changes the flag, so every local lookup here receives false.
        /// </summary>
        bool FavoritesOnly = false;

        public FilterPage()
        {
            InitializeComponent();
            // Fills the list from local data right away, before OnAppearing gets a chance to
            // download anything.
            allOptions.ItemsSource = CreateDataList(FavoritesOnly);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Passing false means a download happens only when cached data is missing or flagged
            // for update.
            await RefreshDisplay(false);
        }

        public async void OnRefreshing(object sender, EventArgs e)
        {
            await RefreshDisplay(true);
            // The spinner is stopped only after the awaited refresh. RefreshDisplay catches its
            // own exceptions, so this line is reached even when the refresh fails.
            allOptions.IsRefreshing = false;
        }

        public async System.Threading.Tasks.Task<bool> RefreshDisplay(bool alwaysReloadfromServer)
        {
            try
            {
                // Locations and categories are checked separately, so one can be downloaded
                // without the other. While offline, both downloads are skipped and only stored
                // data is shown.
                if ((Settings.LocationsXML == null || Settings.NeedUpdateLocations == true || alwaysReloadfromServer == true) && ConnectionManager.IsOnline())
                {
                    UserDialogs.Instance.Toast("Daten werden aktualisiert...", TimeSpan.FromSeconds(3));
                    await ConnectionManager.RefreshLocationsFromServer();
                }

                if ((Settings.CategoriesXML == null || Settings.NeedUpdateCategories == true || alwaysReloadfromServer == true) && ConnectionManager.IsOnline())
                {
                    UserDialogs.Instance.Toast("Daten werden aktualisiert...", TimeSpan.FromSeconds(3));
                    await ConnectionManager.RefreshCategoriesFromServer();
                }

                // A new collection replaces the old one instead of being patched, so the view
                // picks up both downloaded data and toggled check marks.
                allOptions.ItemsSource = CreateDataList(FavoritesOnly);
            }
            catch (Exception)
            {
                // If the failure happens before the rebuild above, the list keeps showing its
                // previous contents.
                UserDialogs.Instance.Alert("Bei der Anzeige der Filter ist leider ein Fehler aufgetreten.", "Fehler", null);
            }
            // Returns true whether the refresh succeeded or not.
            return true;
        }

        public async void OnItemTapped(object sender, EventArgs e)
        {
            FilterListItem selectedItem = ((ListView)sender).SelectedItem as FilterListItem;

            // These type strings match those assigned in CreateDataList. Only the first entry
            // whose name matches is toggled, so with duplicate names the later entries stay
            // unchanged.
            if (selectedItem.Type == "Location")
            {
                List<Location> locations = Location.GetAllLocationsFromLocal(FavoritesOnly);
                foreach (var item in locations)
                {
                    if (item.LocationName == selectedItem.Name)
                    {
                        item.IsChecked = !item.IsChecked;
                        break;
                    }
                }
            }
            else if (selectedItem.Type == "Category")
            {
                List<Category> categories = Category.GetAllCategoriesFromLocal(FavoritesOnly);
                foreach (var item in categories)
                {
                    if (item.CategoryName == selectedItem.Name)
                    {
                        item.IsChecked = !item.IsChecked;
                        break;
                    }
                }
            }

            // Does not force a download; it just rebuilds the rows so the new check state shows.
            await RefreshDisplay(false);
        }

        static ObservableCollection<FilterListGrouped> CreateDataList(bool favoritesOnly)
        {
            List<Category> categories = Category.GetAllCategoriesFromLocal(favoritesOnly);
            List<Location> locations = Location.GetAllLocationsFromLocal(favoritesOnly);
            var dataGrouped = new ObservableCollection<FilterListGrouped>();

            // Each group is added only if it has entries, so with no locations the categories
            // group becomes the only group.
            if (locations.Count > 0)
            {
                var groupLocations = new FilterListGrouped("Fernsehsender", "1");
                foreach (var item in locations)
                {
                    groupLocations.Add(new FilterListItem("Location", item.LocationName, item.IsChecked));
                }
                dataGrouped.Add(groupLocations);
            }

            if (categories.Count > 0)
            {
                var groupCategories = new FilterListGrouped("Kategorien", "2");
                foreach (var item in categories)
                {
                    groupCategories.Add(new FilterListItem("Category", item.CategoryName, item.IsChecked));
                }

                dataGrouped.Add(groupCategories);
            }
            return dataGrouped;
        }
    }

    /// <summary>
    /// Each group is itself the collection of its rows, with LongName and ShortName available as
    /// header data.
    /// </summary>
    public class FilterListGrouped : ObservableCollection<FilterListItem>
    {
        public String LongName { get; set; }
        public String ShortName { get; set; }

        public FilterListGrouped(string longName, string shortName) : base()
        {
            LongName = longName;
            ShortName = shortName;
        }
    }

    public class FilterListItem
    {
        /// <summary>
        /// CreateDataList sets this to "Location" or "Category", and OnItemTapped uses it to choose
        /// which local list to search.
        /// </summary>
        public String Type { get; set; }
        public String Name { get; set; }
        public bool IsChecked { get; set; }

        public FilterListItem(string type, string name, bool isChecked)
        {
            Type = type;
            Name = name;
            IsChecked = isChecked;
        }
    }
}
