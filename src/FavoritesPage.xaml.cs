/*
 * Shows tags either as a grouped list (all tags or favorites only) or as a flat list filtered by
 * the search text, and handles taps by toggling a tag's favorite flag or opening a details page.
 * The fields hold the shared state: grouped is the grouped list, allAvailableTags is the flat list
 * that search filters, and myFavoritesCount is used to notice favorite changes made while the page
 * was hidden. Each handler updates these fields and then calls RefreshDisplay, which reloads from
 * the server when needed and binds one of the two lists to the list view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Acr.UserDialogs;
using Evvonia.Data;
using Evvonia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : ContentPage
    {
        /// <summary>
        /// Selects which grouped list is built; it starts false, so the page opens showing all
        /// tags, and only ToggleFavorite_Clicked flips it.
        /// </summary>
        bool FavoritesOnly;
        System.Collections.ObjectModel.ObservableCollection<TagListGrouped> grouped;

        Ads.IAdInterstitial adInterstitial;

        /// <summary>
        /// Holds the count seen at construction or at the last OnAppearing; a different count on a
        /// later appearance causes both lists to be rebuilt.
        /// </summary>
        int myFavoritesCount;

        System.Collections.Generic.List<Tag> allAvailableTags;


        public FavoritesPage()
        {
            InitializeComponent();
            adInterstitial = DependencyService.Get<Ads.IAdInterstitial>();
            myFavoritesCount = Tag.GetAllTagsFromLocal(true).Count;
            grouped = TagListGrouped.GetTagList(FavoritesOnly);
            allTags.ItemsSource = grouped;
            allAvailableTags = Tag.GetAllTagsFromLocal(false);
        }





        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var newFavoritesCount = Tag.GetAllTagsFromLocal(true).Count;
            // An empty grouped list forces a server reload first; grouped is rebuilt afterwards
            // regardless, because RefreshDisplay rebuilds it only when it is online.
            if (grouped == null || grouped.Count == 0)
            {
                await RefreshDisplay(true);
                grouped = TagListGrouped.GetTagList(FavoritesOnly);
            }
            if (allAvailableTags == null || allAvailableTags.Count == 0)
            {
                allAvailableTags = Tag.GetAllTagsFromLocal(false);
            }
            // Example: the count was 3 at construction and is 4 now, so grouped and
            // allAvailableTags are rebuilt before the final refresh binds them.
            if (newFavoritesCount != myFavoritesCount)
            {
                grouped = TagListGrouped.GetTagList(FavoritesOnly);
                allAvailableTags = Tag.GetAllTagsFromLocal(false);
            }
            myFavoritesCount = newFavoritesCount;
            // Rebinds the view without forcing a reload, so any search text still in the bar stays
            // applied.
            await RefreshDisplay(false);
        }

        async void ToggleFavorite_Clicked(object sender, EventArgs e)
        {
            // The list for the opposite mode is built before the flag flips, so an empty favorites
            // list only shows the alert and leaves the mode, list and icon unchanged.
            var toggledGrouped = TagListGrouped.GetTagList(!FavoritesOnly);
            if (!FavoritesOnly && toggledGrouped.Count == 0)
            {
                await UserDialogs.Instance.AlertAsync("Bitte wähle zunächst Deine favorisierten Teams aus.", "Keine Favoriten gewählt");
            }
            else
            {
                grouped = toggledGrouped;
                FavoritesOnly = !FavoritesOnly;
                await RefreshDisplay(false);

                if (FavoritesOnly)
                {
                    FavoriteToolbarItem.IconImageSource = "ic_star.png";
                }
                else
                {
                    FavoriteToolbarItem.IconImageSource = "ic_star_border.png";
                }
            }
        }

        public async void OnRefreshing(object sender, EventArgs e)
        {
            await RefreshDisplay(true);
            // Pull-to-refresh always forces a server reload; the spinner is stopped only after
            // RefreshDisplay has finished.
            allTags.IsRefreshing = false;
        }

        /// <summary>
        /// Returns true on every path, including after a caught exception, so callers get no status
        /// from it; failures surface only as the error alert.
        /// </summary>
        public async Task<bool> RefreshDisplay(bool alwaysReloadfromServer)
        {
            try
            {
                bool needsReload;
                if (Helpers.Settings.TagsXML == null || Helpers.Settings.NeedUpdateTags || alwaysReloadfromServer)
                {
                    needsReload = true;
                }
                else
                {
                    if (allAvailableTags == null)
                    {
                        allAvailableTags = Tag.GetAllTagsFromLocal(false);
                    }
                    if (allAvailableTags.Count > 0)
                    {
                        // A negative ID on the first tag is treated as a sign that the local data
                        // must be reloaded, and an empty list is treated the same way.
                        needsReload = allAvailableTags[0].TagID < 0;
                    }
                    else
                    {
                        needsReload = true;
                    }
                }

                // When offline, the reload is skipped and the current local lists are shown.
                if (needsReload && ConnectionManager.IsOnline())
                {
                    UserDialogs.Instance.Toast("Daten werden aktualisiert...", TimeSpan.FromSeconds(3));
                    await ConnectionManager.RefreshTagsFromServer();
                    allAvailableTags = Tag.GetAllTagsFromLocal(false);
                    grouped = TagListGrouped.GetTagList(FavoritesOnly);
                }

                if (String.IsNullOrWhiteSpace(this.TeamSearchBar.Text))
                {
                    allTags.ItemsSource = grouped;
                    if (!allTags.IsGroupingEnabled)
                    {
                        allTags.IsGroupingEnabled = true;
                    }
                }
                else
                {
                    // Matches case-insensitively anywhere in the name, so "ger" matches "Tigers";
                    // the results are sorted by name and shown ungrouped, because they are plain
                    // tags and not groups.
                    allTags.ItemsSource =
                        allAvailableTags.Where(
                            fi => fi.TagName.IndexOf(this.TeamSearchBar.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                            .OrderBy(fi => fi.TagName);

                    if (allTags.IsGroupingEnabled)
                    {
                        allTags.IsGroupingEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Bei der Anzeige der Favoriten ist leider ein Fehler aufgetreten.", "Fehler");
            }

            return true;
        }

        public async void OnItemTapped(object sender, EventArgs e)
        {
            Tag t = ((ListView)sender).SelectedItem as Tag;
            // Tags with an ID of 0 or below, or a disabled details setting, skip the server and
            // only toggle the favorite flag.
            if (Helpers.Settings.ShowFavoritesDetailsPage && t.TagID > 0)
            {
                UserDialogs.Instance.ShowLoading(string.Format("{0} - Details werden geladen...", t.TagName));
                XDocument doc = await ConnectionManager.RefreshTagDetailFromServer(t.TagID);
                Data.TagDetails td;
                if (doc != null)
                {
                    td = new Data.TagDetails(doc);
                }
                else
                {
                    td = null;
                }
                if (td == null)
                {
                    // If the details cannot be loaded, the tap still toggles the favorite;
                    // HideLoading runs before the alert so the loading overlay does not cover it.
                    t.IsFavorite = !t.IsFavorite;
                    grouped = TagListGrouped.GetTagList(FavoritesOnly);
                    await RefreshDisplay(false);
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(
                        string.Format("Wir haben {0} {1}, konnten aber die Detailseite nicht laden. Bitte prüf Deine Internetverbindung.",
                            t.TagName, t.IsFavorite ? "zu Deinen Favoriten hinzugefügt" : "von Deinen Favoriten entfernt"),
                        t.IsFavorite ? "Favorit hinzugefügt" : "Favorit entfernt");
                    return;
                }
                if (Helpers.Settings.ShowInterstitialAdCounterNow)
                {
                    // A failed ad is only tracked as an event and does not block navigation.
                    if (!adInterstitial.ShowAd())
                    {
                        General.TrackEvent("Unable to show interstitial ad.");
                    }
                }


                ((ListView)sender).SelectedItem = null;

                UserDialogs.Instance.HideLoading();

                // Navigation happens after the loading overlay is hidden and the selection is
                // cleared, so the same tag can be tapped again on return.
                await Navigation.PushAsync(new FavoriteDetailsPage(td));
            }
            else
            {
                t.IsFavorite = !t.IsFavorite;
                grouped = TagListGrouped.GetTagList(FavoritesOnly);
                await RefreshDisplay(false);
            }
        }

        private async void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke; clearing the text brings back the grouped view with
            // grouping enabled.
            await RefreshDisplay(false);
        }



    }
}
