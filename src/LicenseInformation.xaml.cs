/*
 * Shows a modal page listing the in-app subscriptions currently known to Settings, with their
 * localized prices, next to privacy policy text taken from Impressum. The constructor inflates the
 * XAML first and then fills both labels once, so the text reflects the settings only as they were
 * when the page was built. The buttons open external help and subscription pages, and Close pops
 * the page off the modal stack.
 */
namespace Evvonia
{
    #region Using
    using Helpers;
    using Xamarin.Forms;
    using System;
    using System.Collections.Generic;
    using Data;
    using Plugin.InAppBilling.Abstractions;
    #endregion

    public partial class LicenseInformation : ContentPage
    {
        #region Constructor
        public LicenseInformation()
        {
            // Must run before anything else, because SubscriptionOptions and PrivacyPolicy are
            // XAML-defined controls that only exist after this call.
            InitializeComponent();

            SetInAppPurchasesOptions();

            Impressum myImpressum = new Impressum();

            PrivacyPolicy.Text = myImpressum.ImpressumPrivacyPolicy;
        }

        private void SetInAppPurchasesOptions()
        {
            // Copying into a List gives Count and index access for choosing the message below.
            List<InAppBillingProduct> inAppPurchasesList = new List<InAppBillingProduct>(Settings.AllAvailableInAppPurchases);

            // An empty list is shown to the user as a failure to load from the store, with a hint
            // to retry.
            if (inAppPurchasesList.Count == 0)
            {
                SubscriptionOptions.Text = @"Die Abonnements konnten nicht vom AppStore geladen werden. Bitte probiere es später erneut.";
            }
            else if (inAppPurchasesList.Count == 1)
            {
                SubscriptionOptions.Text = @"Zur Zeit kannst Du dieses Abonnement abschließen:" + Environment.NewLine + 
                    inAppPurchasesList[0].Description + " für " + inAppPurchasesList[0].LocalizedPrice;
            }
            else
            {
                SubscriptionOptions.Text = @"Zur Zeit kannst du zwischen folgenden Abonnements wählen:" + Environment.NewLine;
                // Each product adds one "description für price" line ending in a newline, so two
                // products give a header line plus two product lines.
                foreach (InAppBillingProduct inAppPurchase in inAppPurchasesList)
                {
                    SubscriptionOptions.Text += string.Format("{0} für {1}", inAppPurchase.Description, inAppPurchase.LocalizedPrice) + Environment.NewLine;
                }
            }
        }
        #endregion

        #region Events
        private void ShowInfoAboutInAppPurchases_Clicked(object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://support.apple.com/de-de/HT202023"));
        }

        private void ShowMySubscriptions_Clicked(object sender, System.EventArgs e)
        {
            // Uses the store's app URI scheme instead of a web address, so the subscription
            // management view opens directly.
            Device.OpenUri(new Uri("itms-apps://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/manageSubscriptions"));
        }

        private void ShowSubscriptionWebSitefromApple_Clicked(object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://support.apple.com/de-de/HT202039"));
        }

        private void Close_Clicked(object sender, System.EventArgs e)
        {
            // Assumes the page was pushed modally; the returned task is not awaited.
            Navigation.PopModalAsync();
        }
        #endregion
    }
}
