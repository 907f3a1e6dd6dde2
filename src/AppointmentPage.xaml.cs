/*
 * Shows the details of one appointment and handles its toolbar and tap actions. The constructor
 * binds the appointment, decides which live-stream, live-ticker, advert and details sections are
 * visible from the current time and settings, and adds one tappable logo for each known tag. The
 * other handlers share the stored appointment: they share it, add it to the calendar after a
 * permission check, toggle its favorite flag, or open the stream, the ticker or tag details. Each
 * tag id is stored on the tap recognizer of its logo and read back when the logo is tapped.
 */
using System;
using System.Xml.Linq;
using Xamarin.Forms;
using Evvonia.Helpers;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Evvonia.Data;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;

namespace Evvonia
{
    public partial class AppointmentPage : ContentPage
    {
        /// <summary>
        /// The same object is the binding context, so ToggleFavorite changes the bound appointment
        /// directly.
        /// </summary>
        private Appointment currentAppointment;
        /// <summary>
        /// Resolved once here and used by the stream, ticker and tag handlers.
        /// </summary>
        private Ads.IAdInterstitial adInterstitial;

        public AppointmentPage(Appointment a)
        {
            InitializeComponent();

            adInterstitial = DependencyService.Get<Ads.IAdInterstitial>();

            currentAppointment = a;

            this.BindingContext = a;

            if (a.IsFavorite) FavoriteToolbarItem.IconImageSource = "ic_star.png";
            else FavoriteToolbarItem.IconImageSource = "ic_star_border.png";

            // The stream is shown only if a URL exists, the start lies more than 15 minutes in the
            // past and the end more than 5 minutes in the future. Example: start 19:00, end 21:00:
            // at 19:20 it is shown, and at 20:56 it is hidden because 21:01 is not before 21:00.
            ShowLiveStream.IsVisible = !string.IsNullOrEmpty(a.URL) && (a.StartDate < DateTime.Now.AddMinutes(-15)) && (a.EndDate > DateTime.Now.AddMinutes(5));
            // Each of these flags reads the ones set before it, so their order matters. Together
            // they make exactly one of the four live-stream sections visible.
            LiveStreamAvailableSoon.IsVisible = (a.Place == "LiveStream") && !ShowLiveStream.IsVisible;
            LiveStreamAvailable.IsVisible = (!string.IsNullOrEmpty(a.URL) && (!ShowLiveStream.IsVisible && !LiveStreamAvailableSoon.IsVisible));
            NoLiveStreamAvailable.IsVisible = (!ShowLiveStream.IsVisible && !LiveStreamAvailable.IsVisible && !LiveStreamAvailableSoon.IsVisible);

            // The ticker is shown only for calendar 5, from the start until 30 minutes after the
            // end.
            ShowLiveTicker.IsVisible = Settings.CurrentCalendarID == 5 && a.StartDate < DateTime.Now && a.EndDate.AddMinutes(30) >= DateTime.Now;

            Advert.IsVisible = !Settings.HasValidLicense;

            MatchDetailsStackLayout.IsVisible = !string.IsNullOrWhiteSpace(a.Details);

            if (a.TagList.Count == 0)
            {
                this.TeamDetailsStackLayout.IsVisible = false;
            }
            else
            {
                // The section starts hidden in both branches. It becomes visible only after a
                // valid logo is added, so a list of only unknown tags leaves it hidden.
                this.TeamDetailsStackLayout.IsVisible = false;

                foreach (string tid in a.TagList)
                {
                    Tag t = Tag.GetTagDetails(tid);

                    // A tag that is null or has an id of zero or less gets no logo.
                    if (t != null && t.TagID > 0)
                    {
                        CachedImage i = new CachedImage();
                        i.Source = t.LogoURL;
                        i.HeightRequest = 100;
                        i.WidthRequest = 100;

                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        // OnTeamIconTapped reads the id back from this parameter on the image's
                        // first gesture recognizer.
                        tgr.CommandParameter = t.TagID;
                        tgr.Tapped += OnTeamIconTapped;

                        i.GestureRecognizers.Add(tgr);
                        this.TeamDetailsImagesStackLayout.Children.Add(i);

                        if (!this.TeamDetailsStackLayout.IsVisible) this.TeamDetailsStackLayout.IsVisible = true;
                    }
                }
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync(true);
        }

        private async void ShareButton_Clicked(object sender, EventArgs e)
        {
            // Show Creative Assets for Sharing

            if (CrossShare.Current.SupportsClipboard && !String.IsNullOrEmpty(currentAppointment.WebPathImageApp))
            {
                // This branch runs only if the platform has a clipboard and an image path is set.
                // The text is copied before the image is shared so the user can paste it next to
                // the image.
                bool success = await CrossShare.Current.SetClipboardText(currentAppointment.SharingSummary);
                if (success)
                {
                    await UserDialogs.Instance.AlertAsync("Der Text wurde in die Zwischenablage kopiert. Du kannst ihn nun mit dem Bild einfügen.");
                }

                ShareImageViewModel vm = new ShareImageViewModel();
                vm.Source = currentAppointment.WebPathImageApp;
                vm.ShareCommand();
            }
            else // Show sharing options for appointment info
            {
                // The fallback shares the title, summary and homepage as one message.
                ShareMessage m = new ShareMessage();
                m.Title = currentAppointment.Subject;
                m.Text = currentAppointment.SocialMediaSummary;
                m.Url = currentAppointment.WebSiteHomepage;

                await CrossShare.Current.Share(m);
            }
        }

        private async void AddToCalendar_Clicked(object sender, EventArgs e)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);
            // On iOS a denied permission is not requested again. The user is offered the app
            // settings instead.
            if (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.iOS)
            {
                if (await UserDialogs.Instance.ConfirmAsync("Du hast den Zugriff auf Deinen Kalender bislang verweigert. Wenn Du das ändern möchtest schau bitte in Deine Einstellungen.",
                                                        "Zugriff verweigert", "Einstellungen ändern", "Abbrechen"))
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
            else if (status != PermissionStatus.Granted)
            {
                // The status is checked again after the request because the next step depends on
                // the result.
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Calendar);
                status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);
            }

            if (status == PermissionStatus.Granted)
            {
                await Navigation.PushModalAsync(new CalendarAddPage(currentAppointment));
            }
            else if (status != PermissionStatus.Denied)
            {
                await UserDialogs.Instance.AlertAsync("Da ist wohl was schiefgelaufen. Bitte probiere es später erneut.",
                                                      "Zugriff verweigert");
            }
        }

        private void ToggleFavorite_Clicked(object sender, EventArgs e)
        {
            // The flag is flipped on the model and the icon is updated to match, with the same
            // icon pair as the constructor.
            var toggle = !currentAppointment.IsFavorite;
            currentAppointment.IsFavorite = toggle;

            if (toggle) FavoriteToolbarItem.IconImageSource = "ic_star.png";
            else FavoriteToolbarItem.IconImageSource = "ic_star_border.png";
        }

        void OnLiveStreamTapped(object sender, EventArgs e)
        {
            // The ad is shown only when the setting allows it. A failed ad is tracked but does not
            // stop the stream from opening.
            if (Settings.ShowInterstitialAdCounterNow)
            {
                if (!adInterstitial.ShowAd())
                {
                    General.TrackEvent("Unable to show interstitial ad.");
                }
            }

            if (!string.IsNullOrEmpty(currentAppointment.URL))
            {
                Device.OpenUri(new Uri(currentAppointment.URL));
            }
        }

        void OnLiveTickerTapped(object sender, EventArgs e)
        {
            if (Settings.ShowInterstitialAdCounterNow)
            {
                if (!adInterstitial.ShowAd())
                {
                    General.TrackEvent("Unable to show interstitial ad.");
                }
            }

            var url = new Uri("https://www.sport.de/fussball/heute-live/");
            Navigation.PushAsync(new WebSitePage("Live-Ticker", url));
        }

        async void OnTeamIconTapped(object sender, System.EventArgs args)
        {
            var image = sender as CachedImage;
            TapGestureRecognizer t = (image.GestureRecognizers[0] as TapGestureRecognizer);

            // The parameter holds the int id set in the constructor. Converting it to text and
            // parsing it back lets a missing value fall into the error path below.
            string target = t.CommandParameter.ToString();

            int tagId = -1;
            // TryParse sets zero on failure, so the check below also catches text that does not
            // parse.
            int.TryParse(target, out tagId);

            if (tagId <= 0)
            {
                General.TrackEvent(string.Format("Error: Appointment: Could not get tag id from '{0}'. Appointment: {1}.", target, currentAppointment.AppointmentID.ToString()));
                await UserDialogs.Instance.AlertAsync("Die Detailseite kann leider nicht angezeigt werden.", "Nicht gefunden");
                return;
            }

            UserDialogs.Instance.ShowLoading("Details werden geladen...");
            // The loading dialog covers the server fetch. A null document leaves td null and leads
            // to the connection error message.
            XDocument xml = await ConnectionManager.RefreshTagDetailFromServer(tagId);
            TagDetails td = xml != null ? new TagDetails(xml) : null;
            UserDialogs.Instance.HideLoading();

            if (td == null)
            {
                Helpers.General.TrackEvent(string.Format("Error: Appointment: Could not get tag details '{0}'. Appointment: {1}.", target, currentAppointment.AppointmentID.ToString()));
                await UserDialogs.Instance.AlertAsync("Die Detailseite kann leider nicht geladen werden. Bitte prüfe Deine Internetverbindung.", "Nicht gefunden");
                return;
            }

            // The ad appears only after the details loaded, just before the details page is
            // pushed.
            if (Settings.ShowInterstitialAdCounterNow)
            {
                if (!adInterstitial.ShowAd())
                {
                    General.TrackEvent("Unable to show interstitial ad.");
                }
            }

            await Navigation.PushAsync(new FavoriteDetailsPage(td));
        }
    }
}
