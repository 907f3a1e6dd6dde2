/*
 * Fills a detail page for one tag. The constructor stores the given TagDetails and calls SetData,
 * which binds it and shows or hides each section depending on which of its fields are filled.
 * Extra websites are split by whether they have a logo: those with one fill a flow grid sized by
 * GetGridContainerHeight, and the others become buttons routed to TagSite_Clicked. Stored
 * appointments for the tag name fill a second grid, or a German notice appears when there are
 * none. The tap handlers open a URL, show an alert when the URL is blank, or push an
 * AppointmentPage, while the favorite toggle and the share button work on the stored td field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Evvonia.Data;
using Evvonia.Helpers;
using Plugin.DeviceInfo;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteDetailsPage : ContentPage
    {
        /// <summary>
        /// Holds the TagDetails given to the constructor so the favorite toggle and the share
        /// handler can reach it after SetData has run.
        /// </summary>
        TagDetails td;

        public FavoriteDetailsPage(TagDetails tagDetails)
        {
            // Must run before SetData, because SetData sets the named controls that loading the
            // XAML creates.
            InitializeComponent();
            td = tagDetails;
            SetData(tagDetails);
        }

        public void SetData(TagDetails tagDetails)
        {
            // set controls and bind data
            Title = tagDetails.TagName;
            // XAML bindings on this page read their values from the tag's own properties.
            BindingContext = tagDetails;

            // show or Hide remove ads item based on license
            Advert.IsVisible = !Helpers.Settings.HasValidLicense;

            // show or hide "addtofavorites" or "removefromfavorites" button
            AddToFavoritesBtn.IsVisible = !tagDetails.IsFavorite;
            // Exactly one of the two favorite buttons is visible at a time, and
            // SwitchFavoriteStatus_Clicked keeps the same pairing.
            RemoveFromFavoritesBtn.IsVisible = tagDetails.IsFavorite;

            // show or hide social media images
            if (string.IsNullOrWhiteSpace(tagDetails.Facebook) &&
                string.IsNullOrWhiteSpace(tagDetails.Twitter) &&
                string.IsNullOrWhiteSpace(tagDetails.GooglePlus) &&
                string.IsNullOrWhiteSpace(tagDetails.Instagram) &&
                string.IsNullOrWhiteSpace(tagDetails.Youtube))
            {
                // Blank or whitespace-only links count as missing, so this row is hidden only when
                // all five social fields are empty.
                SocialMediaStackLayout.IsVisible = false;
            }
            else
            {
                SocialMediaStackLayout.IsVisible = true;
            }

            // show or hide website images
            if (string.IsNullOrWhiteSpace(tagDetails.Homepage) &&
                string.IsNullOrWhiteSpace(tagDetails.Tickets) &&
                string.IsNullOrWhiteSpace(tagDetails.Fanshop) &&
                string.IsNullOrWhiteSpace(tagDetails.ClubTV))
            {
                // The row of site images is hidden only when all four of these links are blank.
                TagSitesStackLayout.IsVisible = false;
            }
            else
            {
                TagSitesStackLayout.IsVisible = true;
            }

            // show or hide websites
            if (tagDetails.Webseiten.Count == 0)
            {
                // Hide the whole MoreSites area
                MoreSitesStackLayout.IsVisible = false;
            }
            else
            {
                // split more sites into two lists (with images / without images)
                var listWithImageUrl = new List<TagDetailsWebsites>();
                // Each website goes into exactly one of the two lists, chosen only by whether
                // LogoURL is blank, and each list keeps the order of Webseiten.
                var listWithoutImageUrl = new List<TagDetailsWebsites>();

                foreach (var website in tagDetails.Webseiten)
                {
                    if (string.IsNullOrWhiteSpace(website.LogoURL))
                    {
                        listWithoutImageUrl.Add(website);
                    }
                    else
                    {
                        listWithImageUrl.Add(website);
                    }                    
                }

                // handle flow layout of websites with images
                if (listWithImageUrl.Count == 0)
                {
                    MoreSitesFlow.IsVisible = false;
                }
                else
                {
                    MoreSitesFlow.IsVisible = true;

                    MoreSitesFlow.FlowItemsSource = listWithImageUrl;

                    // The grid height is set from its row count. For example, 5 sites in 3 columns
                    // give 2 rows, so a RowHeight of 100 requests 200. FlowColumnCount must have a
                    // value here, since .Value on an empty nullable throws.
                    MoreSitesFlow.HeightRequest = GetGridContainerHeight(
                        itemCount: listWithImageUrl.Count,
                        columnCount: MoreSitesFlow.FlowColumnCount.Value,
                        rowHeight: MoreSitesFlow.RowHeight);
                }

                // handle other websites
                if (listWithoutImageUrl.Count == 0)
                {
                    MoreSitesWithoutImagesStackLayout.IsVisible = false;
                }
                else
                {
                    MoreSitesWithoutImagesStackLayout.IsVisible = true;

                    // dynamically construct stacklayout with buttons
                    foreach (var website in listWithoutImageUrl)
                    {
                        var button = new Button();
                        button.Text = website.Title;
                        // The URL rides in CommandParameter so the shared TagSite_Clicked handler
                        // can read it back from whichever button was pressed.
                        button.CommandParameter = website.URL;
                        button.Clicked += TagSite_Clicked;
                        MoreSitesWithoutImagesStackLayout.Children.Add(button);
                    }
                }                
            }

            // show or hide description
            DescriptionStackLayout.IsVisible = !string.IsNullOrWhiteSpace(tagDetails.Description);

            // show or hide arena address
            ArenaStackLayout.IsVisible = !string.IsNullOrWhiteSpace(tagDetails.Arena);

            // The list holds only this tag's name, so only its appointments are loaded.
            var appointments = Appointment.GetAllAppointmentsFromLocal(new List<string>()
            {
                tagDetails.TagName
            });

            if (appointments.Count == 0)
            {
                // Matches
                NextMatchesFlow.IsVisible = false;
                NoNextMatches.IsVisible = true;
                NoNextMatches.Text = string.Format("Es werden demnächst keine Spiele von {0} live im Fernsehen oder Stream gezeigt.", tagDetails.TagName);
            }
            else
            {
                NextMatchesFlow.IsVisible = true;
                NoNextMatches.IsVisible = false;

                NextMatchesFlow.FlowItemsSource = appointments;

                // Sized the same way as the websites grid, with one grid row per group of
                // FlowColumnCount matches.
                NextMatchesFlow.HeightRequest = GetGridContainerHeight(
                    itemCount: appointments.Count,
                    columnCount: NextMatchesFlow.FlowColumnCount.Value,
                    rowHeight: NextMatchesFlow.RowHeight);
            }
        }

        /// <summary>
        /// The parameters are doubles, so the division is not integer division, and Ceiling rounds
        /// a partial last row up. For example, 7 items in 2 columns give 3.5, which rounds to 4
        /// rows. An itemCount of 0 gives a height of 0.
        /// </summary>
        public static double GetGridContainerHeight(double itemCount, double columnCount, int rowHeight)
        {
            var rowCount = Math.Ceiling(itemCount / columnCount);
            return rowCount * rowHeight;
        }

        #region Media Events

        async void OnSocialMediaIconTap(object sender, EventArgs args)
        {
            // The link comes from the tapped gesture's parameter. A non-blank string that is not a
            // valid absolute URI makes the Uri constructor throw.
            var url = (string)((TappedEventArgs)args).Parameter;

            if (string.IsNullOrWhiteSpace(url))
            {
                await UserDialogs.Instance.AlertAsync(
                    "Die Internetseite konnte leider nicht geöffnet werden.", 
                    "Seite nicht gefunden");
            }
            else
            {
                Device.OpenUri(new Uri(url));
            }
        }

        async void TagSite_Clicked(object sender, EventArgs e)
        {
            // The null-conditional turns a missing CommandParameter into null, which takes the
            // alert branch.
            var url = ((Button)sender).CommandParameter?.ToString();

            if (string.IsNullOrWhiteSpace(url))
            {
                await UserDialogs.Instance.AlertAsync(
                    "Die Internetseite konnte leider nicht geöffnet werden.",
                    "Seite nicht gefunden");
            }
            else
            {
                Device.OpenUri(new Uri(url));
            }
        }

        async void OnFlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // FlowLastTappedItem is the cell just tapped. The cast expects this handler to be
            // attached only to the grid of website items.
            var item = (TagDetailsWebsites)((DLToolkit.Forms.Controls.FlowListView)sender).FlowLastTappedItem;

            if (string.IsNullOrWhiteSpace(item.URL))
            {
                await UserDialogs.Instance.AlertAsync(
                    "Die Internetseite konnte leider nicht geöffnet werden.",
                    "Seite nicht gefunden");
            }
            else
            {
                Device.OpenUri(new Uri(item.URL));
            }
        }

        async void OnFlowMatchItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped match opens in its own page pushed onto this page's navigation stack.
            var item = (Appointment)((DLToolkit.Forms.Controls.FlowListView)sender).FlowLastTappedItem;
            await Navigation.PushAsync(new AppointmentPage(item));
        }

        void SwitchFavoriteStatus_Clicked(object sender, EventArgs e)
        {
            // Flips the flag on the same object used as the BindingContext, then re-pairs the two
            // buttons so that only the one matching the new state shows.
            td.IsFavorite = !td.IsFavorite;
            AddToFavoritesBtn.IsVisible = !td.IsFavorite;
            RemoveFromFavoritesBtn.IsVisible = td.IsFavorite;
        }

        async void ShareButton_Clicked(object sender, EventArgs e)
        {
            // share favorites
            var shareMessage = new ShareMessage();
            shareMessage.Title = td.TagName;
            shareMessage.Text = $"In dieser kostenlosen App findest Du die nächsten Spiele von {td.TagName}:";
            // The shared message carries the tag name as title, a German lead-in naming the tag,
            // and the app download link from settings.
            shareMessage.Url = Helpers.Settings.AppDownloadLink;

            await CrossShare.Current.Share(shareMessage);
        }

#endregion

    }

}
