/*
 * Drives an information page that shows the app version, the time of the last appointment
 * download, impressum and privacy-policy text, counts of locally held data, and, when in-app
 * purchases are enabled, the subscription purchase and license status sections. The constructor
 * fills every section once, and OnAppearing refreshes impressum and purchase data from the server
 * or store before calling SetData again. License state lives in Helpers.Settings.LicenseEndDate,
 * which UpdateLicense only ever moves forward. Both the buy handlers and the restore handler go
 * through UpdateLicense and then switch between the valid-license and no-license sections.
 */
using Acr.UserDialogs;
using Evvonia.Data;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        /// <summary>
        /// Sets each section's visibility from settings and the runtime platform, then calls
        /// SetData to fill the impressum and counter labels.
        /// </summary>
        public InfoPage()
        {
            this.InitializeComponent();

            SalesStackLayout.IsVisible = Helpers.Sales.IsIAPEnabled;
            if (Helpers.Sales.IsIAPEnabled)
            {
                SetInAppPurchasesButtons();
                if (Helpers.Settings.HasValidLicense)
                {
                    // The "D" long-date pattern with de-DE makes this label German regardless of
                    // the device culture.
                    CultureInfo cultureInfo = new CultureInfo("de-DE");
                    this.LicenseEndDate.Text = Helpers.Settings.LicenseEndDate.ToString("D", cultureInfo);
                    HasValidLicenseStackLayout.IsVisible = true;
                }
                else
                {
                    HasValidLicenseStackLayout.IsVisible = false;
                }
                // This is independent of HasValidLicense, so the purchase section can show next to
                // the valid-license one. Example: if today is the 10th, AddDays(3) gives the 13th;
                // an end date on the 12th shows this section and one on the 13th hides it.
                HasNoValidLicenseStackLayout.IsVisible = (Helpers.Settings.LicenseEndDate < DateTime.Today.AddDays(3));
            }
            CurrentAppVersion.Text = Helpers.Settings.CurrentAppVersion;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The store button shows only when this platform's store link is non-blank;
                // ShowAppInStore_Clicked picks the link the same way.
                ShowAppInStore.IsVisible = !string.IsNullOrWhiteSpace(Helpers.Settings.iOSAppStoreLink);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                ShowAppInStore.IsVisible = !string.IsNullOrWhiteSpace(Helpers.Settings.AndroidAppStoreLink);
            }
            else
            {
                ShowAppInStore.IsVisible = false; // Device.UWP does not have it own APP store
            }

            // Rating reuses the store-link check, so both buttons appear or hide together.
            RateAppInStore.IsVisible = ShowAppInStore.IsVisible;
            // The section shows if either value is non-blank, which matches the two branches
            // SendFeedback_Clicked can take.
            FeedbackStackLayout.IsVisible = (!string.IsNullOrWhiteSpace(new Impressum().FeedbackWebsite) || !string.IsNullOrWhiteSpace(new Impressum().Email));

            SetData();
        }

        /// <summary>
        /// Runs on every appearance as async void, so exceptions from the awaited refreshes are not
        /// returned to any caller. Refreshing comes before SetData so the labels show newly loaded
        /// impressum data.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            SalesStackLayout.IsVisible = Helpers.Sales.IsIAPEnabled;

            // Only the first matching branch runs. NeedUpdateInAppPurchases refreshes both store
            // products and impressum; otherwise the impressum is fetched only when its XML is null
            // or the privacy policy is empty.
            if (Helpers.Settings.NeedUpdateInAppPurchases)
            {
                await ConnectionManager.RefreshAvailableInAppPurchasesFromStore();
                await ConnectionManager.RefreshImpressumFromServer();
            }
            else if (Helpers.Settings.ImpressumXML == null)
            {
                await ConnectionManager.RefreshImpressumFromServer();
            }
            else if (String.IsNullOrEmpty(new Impressum().ImpressumPrivacyPolicy))
            {
                await ConnectionManager.RefreshImpressumFromServer();
            }

            SetData();
            // A hidden year button means no year product has been applied to the buttons yet;
            // re-running lets products loaded by the refresh above appear.
            if (!Subscription1Year.IsVisible)
            {
                SetInAppPurchasesButtons();
            }

            if (String.IsNullOrWhiteSpace(CurrentAppVersion.Text))
            {
                CurrentAppVersion.Text = Helpers.Settings.CurrentAppVersion;  // sometimes the value gets lost
            }
        }

        /// <summary>
        /// A feedback website is preferred over email; when both are blank, the tap does nothing.
        /// </summary>
        private void SendFeedback_Clicked(object sender, EventArgs e)
        {
            var data = new Impressum();
            if (!string.IsNullOrEmpty(data.FeedbackWebsite))
            {
                WebSitePage page = new WebSitePage("Feedback", new Uri(data.FeedbackWebsite));
                this.Navigation.PushAsync(page);
            }
            else if (!string.IsNullOrWhiteSpace(data.Email))
            {
                Device.OpenUri(new Uri($"mailto:{data.Email}"));
            }
        }

        /// <summary>
        /// SetInAppPurchasesButtons only shows buttons and never hides them. A null product list
        /// leaves all four untouched. Products whose ID contains none of the four type names are
        /// ignored.
        /// </summary>
        void SetInAppPurchasesButtons()
        {
            var allIAPs = Helpers.Settings.AllAvailableInAppPurchases;
            if (allIAPs != null)
            {
                foreach (var iap in allIAPs)
                {
                    // Matching is by substring of the enum name, checked in year, quarter, month,
                    // week order, so an ID containing several names takes the first match. The
                    // label reads "Description - LocalizedPrice".
                    if (iap.ProductId.Contains(Helpers.Sales.LicenseTypes.YearSubscription.ToString()))
                    {
                        Subscription1Year.Text = $"{iap.Description} - {iap.LocalizedPrice}";
                        Subscription1Year.IsVisible = true;
                    }
                    else if (iap.ProductId.Contains(Helpers.Sales.LicenseTypes.QuarterSubscription.ToString()))
                    {
                        Subscription1Quarter.Text = $"{iap.Description} - {iap.LocalizedPrice}";
                        Subscription1Quarter.IsVisible = true;
                    }
                    else if (iap.ProductId.Contains(Helpers.Sales.LicenseTypes.MonthSubscription.ToString()))
                    {
                        Subscription1Month.Text = $"{iap.Description} - {iap.LocalizedPrice}";
                        Subscription1Month.IsVisible = true;
                    }
                    else if (iap.ProductId.Contains(Helpers.Sales.LicenseTypes.WeekSubscription.ToString()))
                    {
                        Subscription1Week.Text = $"{iap.Description} - {iap.LocalizedPrice}";
                        Subscription1Week.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// SetData rebuilds the last-update label, the impressum lines, the privacy policy and the
        /// counters sentence from current settings and local data; it is safe to call repeatedly.
        /// </summary>
        void SetData()
        {
            // appointments
            if (Helpers.Settings.LastDataRetrievalAppointments == DateTime.MinValue)
            {
                // DateTime.MinValue means no retrieval has been recorded.
                LastUpdate.Text = "---";
            }
            else
            {
                // The time is shown in local time; the "Vor " prefix is passed only when the
                // stored value's date equals today, otherwise an empty string.
                LastUpdate.Text = Helpers.General.DateToText(Helpers.Settings.LastDataRetrievalAppointments.ToLocalTime(), (Helpers.Settings.LastDataRetrievalAppointments.Date == DateTime.Today ? "Vor " : ""));
            }

            // impressum
            var data = new Impressum();
            // Blank values hide their label through SetImpressumLine instead of showing an empty
            // line.
            SetImpressumLine(data.Address1, ImpressumAddress1);
            SetImpressumLine(data.Address2, ImpressumAddress2);
            SetImpressumLine(data.Address3, ImpressumAddress3);
            SetImpressumLine(data.Address4, ImpressumAddress4);
            SetImpressumLine(data.ImpressumHomepage, ImpressumHomepage);
            SetImpressumLine(data.Email, ImpressumEmail);
            SetImpressumLine(data.Telephone, ImpressumTelephone);
            // Null or empty policy text hides the whole privacy section.
            if (String.IsNullOrEmpty(data.ImpressumPrivacyPolicy))
            {
                PrivacyPolicyStackLayout.IsVisible = false;
            }
            else
            {
                PrivacyPolicy.Text = data.ImpressumPrivacyPolicy;
                PrivacyPolicyStackLayout.IsVisible = true;
            }

            // counters: appointments, tags, categories
            int appointmentsCount = Appointment.GetAllAppointmentsFromLocal(false, false, false, DateTime.MinValue, new List<string>(), Helpers.Settings.AppointmentsXML).Count;
            // Only the Count of each local collection is used.
            int tagsCount = Tag.GetAllTagsFromLocal(false).Count;
            int categoriesCount = Category.GetAllCategoriesFromLocal(false).Count;
            int locationsCount = Location.GetAllLocationsFromLocal(false).Count;
            // Each count picks German singular, zero or plural wording: 1 gives "1 Termin", 0
            // gives "keine Termine", 5 gives "5 Termine". Locations are listed before categories,
            // unlike the order of the counts above.
            TotalAppointmentsCount.Text = $"Aktuell bieten wir Dir {(appointmentsCount == 1 ? "1 Termin" : (appointmentsCount == 0 ? "keine Termine" : appointmentsCount + " Termine"))}, {(tagsCount == 1 ? "1 Team" : (tagsCount == 0 ? "keine Teams" : tagsCount + " Teams"))}, {(locationsCount == 1 ? "1 Sender" : (locationsCount == 0 ? "keine Sender" : locationsCount + " Sender"))} und {(categoriesCount == 1 ? "1 Kategorie" : (categoriesCount == 0 ? "keine Kategorien" : categoriesCount + " Kategorien"))} zur Auswahl!";
        }

        /// <summary>
        /// SetImpressumLine returns before touching Text on null or whitespace input, so the label
        /// keeps its old text but stays hidden.
        /// </summary>
        void SetImpressumLine(string text, Label label)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                label.IsVisible = false;
                return;
            }
            label.IsVisible = true;
            label.Text = text;
        }

        /// <summary>
        /// The loading overlay opens before the online check, so both branches must hide it before
        /// showing their alert.
        /// </summary>
        async void RefreshAppointments_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Daten werden vom Server geladen...");

            if (ConnectionManager.IsOnline())
            {
                await ConnectionManager.RefreshAppointmentsFromServer();
                UserDialogs.Instance.HideLoading();

                // Still MinValue after the refresh means no appointments were retrieved, so the
                // label resets to "---"; otherwise SetData reloads the timestamp and counts.
                if (Helpers.Settings.LastDataRetrievalAppointments == DateTime.MinValue)
                {
                    await UserDialogs.Instance.AlertAsync($"Es wurden leider keine Termine gefunden ({Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()} {Helpers.Settings.CurrentAppVersion}). Bitte prüfe Deine Internetverbindung und probiere es später erneut.", "Keine Termine", "OK");
                    LastUpdate.Text = "---";
                }
                else
                {
                    SetData();
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync($"Bitte prüfe Deine Internetverbindung ({Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()} {Helpers.Settings.CurrentAppVersion}). Die Daten konnten nicht aktualisiert werden.", "Keine Datenverbindung", "OK");
            }
        }

        /// <summary>
        /// Restores purchases by loading the product list if needed, asking the store for a
        /// purchase of each product and applying every one found through UpdateLicense. Success is
        /// judged by whether the license end date changed.
        /// </summary>
        async void RecoverExistingSubscription_Clicked(object sender, EventArgs e)
        {
            IEnumerable<InAppBillingProduct> allIAPs = Helpers.Settings.AllAvailableInAppPurchases;
            if (allIAPs == null)
            {
                await ConnectionManager.RefreshAvailableInAppPurchasesFromStore();
                allIAPs = Helpers.Settings.AllAvailableInAppPurchases;
            }

            // If the list is still null after the refresh, the event is tracked and the method
            // returns without any message to the user.
            if (allIAPs == null)
            {
                Helpers.General.TrackEvent("Could not load In-App Purchase Options from AppStore.");
                return;
            }

            UserDialogs.Instance.ShowLoading("Kontaktiere Store...");
            // Because UpdateLicense only lengthens the license, an end date equal to this snapshot
            // means no found purchase extended it.
            DateTime previousLicenseEndDate = Helpers.Settings.LicenseEndDate;
            foreach (var iap in allIAPs)
            {
                var purchase = await Helpers.Sales.GetPurchasedItem(iap.ProductId);
                if (purchase != null)
                {
                    Helpers.General.TrackEvent($"Update purchased license for '{iap.ProductId}.");
                    UpdateLicense(purchase);
                }
            }
            // This swaps to the valid-license section only if it was hidden, and it runs before
            // the loading overlay closes.
            if (Helpers.Settings.HasValidLicense && !HasValidLicenseStackLayout.IsVisible)
            {
                LicenseEndDate.Text = Helpers.Settings.LicenseEndDate.ToString("D");
                HasValidLicenseStackLayout.IsVisible = true;
                HasNoValidLicenseStackLayout.IsVisible = false;
            }
            UserDialogs.Instance.HideLoading();

            // An unchanged end date covers both "no purchase found" and "found purchases that did
            // not extend the license".
            if (Helpers.Settings.LicenseEndDate == previousLicenseEndDate)
            {
                await UserDialogs.Instance.AlertAsync($"Es wurde keine bestehende Lizenz gefunden. Bitte wende dich an den Store falls Du eine bestehende Lizenz hast.", "Nicht gefunden", "OK");
                return;
            }

            LicenseEndDate.Text = Helpers.Settings.LicenseEndDate.ToString("D");
            if (Helpers.Settings.HasValidLicense && !HasValidLicenseStackLayout.IsVisible)
            {
                HasValidLicenseStackLayout.IsVisible = true;
                HasNoValidLicenseStackLayout.IsVisible = false;
            }
            // The success message writes the date in German, for example "5. März" style day,
            // month name and four-digit year.
            CultureInfo cultureInfo = new CultureInfo("de-DE");
            await UserDialogs.Instance.AlertAsync($"Deine bestehende Lizenz wurde aktiviert und ist nun bis zum {Helpers.Settings.LicenseEndDate.ToString("d. MMMM yyyy", cultureInfo)} gültig. Vielen Dank für Deine Unterstützung!", "Erfolgreich", "OK");
        }

        /// <summary>
        /// The four buy handlers differ only in the license type passed; the boolean result of
        /// BuySubscription is discarded.
        /// </summary>
        async void Buy1YearSubscription_Clicked(object sender, EventArgs e)
        {
            await BuySubscription(Helpers.Sales.LicenseTypes.YearSubscription);
        }

        async void Buy1QuarterSubscription_Clicked(object sender, EventArgs e)
        {
            await BuySubscription(Helpers.Sales.LicenseTypes.QuarterSubscription);
        }

        async void Buy1MonthSubscription_Clicked(object sender, EventArgs e)
        {
            await BuySubscription(Helpers.Sales.LicenseTypes.MonthSubscription);
        }

        async void Buy1WeekSubscription_Clicked(object sender, EventArgs e)
        {
            await BuySubscription(Helpers.Sales.LicenseTypes.WeekSubscription);
        }

        /// <summary>
        /// A null or empty message from PurchaseSubscription counts as success; offline, a message
        /// is set and the store is never contacted. Returns true after a successful purchase or
        /// after the purchase-not-found alert, and false after an error alert.
        /// </summary>
        async Task<bool> BuySubscription(Helpers.Sales.LicenseTypes iapProductID)
        {
            string message;
            if (ConnectionManager.IsOnline())
            {
                message = await Helpers.Sales.PurchaseSubscription(iapProductID);
            }
            else
            {
                message = "Du hast im Moment keine Internetverbindung. Bitte prüfe deine Verbindung.";
            }

            if (string.IsNullOrEmpty(message))
            {
                // After a successful purchase the purchase is looked up again so its transaction
                // date can set the license end.
                var purchase = await Helpers.Sales.GetPurchasedItem(iapProductID);
                if (purchase == null)
                {
                    await UserDialogs.Instance.AlertAsync($"Da ist wohl was schiefgelaufen.... Bitte verwende den Button um bestehende Käufe wieder herzustellen.", "Fehler", "OK");
                    return true;
                }

                UpdateLicense(purchase);
                LicenseEndDate.Text = Helpers.Settings.LicenseEndDate.ToString("D");
                if (Helpers.Settings.HasValidLicense && !HasValidLicenseStackLayout.IsVisible)
                {
                    HasValidLicenseStackLayout.IsVisible = true;
                    HasNoValidLicenseStackLayout.IsVisible = false;
                }
                await UserDialogs.Instance.AlertAsync($"Deine Lizenz wurde aktiviert und ist bis zum {Helpers.Settings.LicenseEndDate.ToString("d")} gültig. Vielen Dank für deine Unterstützung!", "Erfolgreich", "OK");
                return true;
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(message, "Fehler", "OK");
            }
            return false;
        }

        /// <summary>
        /// UpdateLicense computes the license end as the purchase's UTC transaction date plus the
        /// subscription term and stores it only if it extends the current end. Returns true only
        /// when LicenseEndDate was changed.
        /// </summary>
        bool UpdateLicense(InAppBillingPurchase purchase)
        {
            if (purchase == null)
            {
                return false;
            }

            // AddMonths clamps to month length, so a month subscription bought on the 31st ends on
            // the last day of a 30-day following month.
            DateTime transactionDate = purchase.TransactionDateUtc;
            var iapType = Helpers.Sales.GetLicenseType(purchase.ProductId);

            // A product ID that GetLicenseType cannot map leaves the license unchanged.
            if (!iapType.HasValue)
            {
                return false;
            }

            // A type matching none of these four branches compares the bare transaction date.
            if (iapType == Helpers.Sales.LicenseTypes.YearSubscription)
            {
                transactionDate = transactionDate.AddYears(1);
            }
            else if (iapType == Helpers.Sales.LicenseTypes.QuarterSubscription)
            {
                transactionDate = transactionDate.AddMonths(3);
            }
            else if (iapType == Helpers.Sales.LicenseTypes.MonthSubscription)
            {
                transactionDate = transactionDate.AddMonths(1);
            }
            else if (iapType == Helpers.Sales.LicenseTypes.WeekSubscription)
            {
                transactionDate = transactionDate.AddDays(7);
            }

            // only update if the license is longer than the previous one
            if (transactionDate > Helpers.Settings.LicenseEndDate)
            {
                // The end date only moves forward: an older or shorter purchase returns false and
                // changes nothing.
                Helpers.Settings.LicenseEndDate = transactionDate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the homepage label's text as a URI; a blank label does nothing.
        /// </summary>
        private void OnImpressumHomepageTapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ImpressumHomepage.Text))
            {
                Device.OpenUri(new Uri(ImpressumHomepage.Text));
            }
        }

        /// <summary>
        /// Builds a mailto URI from the email label text.
        /// </summary>
        private void OnImpressumEmailTapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ImpressumEmail.Text))
            {
                Device.OpenUri(new Uri($"mailto:{ImpressumEmail.Text}"));
            }
        }

        /// <summary>
        /// Shows the rating page modally.
        /// </summary>
        async void RateAppInStore_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushModalAsync(new RatingPage());
        }

        /// <summary>
        /// Picks the store link with the same platform rules as the constructor; platforms other
        /// than iOS and Android get an empty URL and nothing opens.
        /// </summary>
        void ShowAppInStore_Clicked(object sender, EventArgs e)
        {
            string url;
            if (Device.RuntimePlatform == Device.iOS)
            {
                url = Helpers.Settings.iOSAppStoreLink;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                url = Helpers.Settings.AndroidAppStoreLink;
            }
            else
            {
                url = string.Empty; // Device.UWP does not have it own APP store
            }

            if (!string.IsNullOrWhiteSpace(url))
            {
                Device.OpenUri(new Uri(url));
            }
        }

        /// <summary>
        /// Shows the license information page modally with animation.
        /// </summary>
        async void ShowLicenseInfo_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushModalAsync(new LicenseInformation(), true);
        }
    }
}
