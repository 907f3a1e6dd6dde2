/*
 * Tests buying and restoring licences from the info tab. Without a store set, the fixed prices are
 * shown, buying fails and restoring finds nothing. With a PaidStore that holds a purchase made
 * yesterday, restoring gives a licence whose length depends on the product. Buying from a
 * PaidStore gives a year from today and shows every match with no adverts. After each test the
 * store is reset before the console is restored.
 */
using System;
using Evvonia.Helpers;
using Phone;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Evvonia.Tests
{
    public class LicenceTests : AppTest, IDisposable
    {
        /// <summary>
        /// Mapped explicitly, so disposing a LicenceTests through IDisposable runs this and then
        /// AppTest's Dispose. Implementation is static, and a store set here would still be in
        /// place for later tests without the reset.
        /// </summary>
        void IDisposable.Dispose()
        {
            CrossInAppBilling.Implementation = null;
            Dispose();
        }

        [Fact]
        public void TheStoreSellsNothingAndFindsNoLicence()
        {
            Start();
            var info = Tab<InfoPage>();
            // Screen shows buttons in square brackets.
            Assert.Contains("[Jahreslizenz - 9,99 €]\n[Quartalslizenz - 2,99 €]\n[Bestehende Lizenz wieder herstellen]\n[Lizenzdetails]", Screen());

            Click(info, "Jahreslizenz - 9,99 €");
            Assert.Contains("[Alert] Fehler: Die Lizenzfunktion des App-Stores ist zur Zeit anscheinend nicht verfügbar.", Output.ToString());
            Click(info, "Bestehende Lizenz wieder herstellen");
            Assert.Contains("[Alert] Nicht gefunden: Es wurde keine bestehende Lizenz gefunden.", Output.ToString());
            // Neither the failed purchase nor the failed restore stored a licence.
            Assert.False(Settings.HasValidLicense);

            Click(info, "Lizenzdetails");
            var details = Shown<LicenseInformation>();
            Assert.Contains("Zur Zeit kannst du zwischen folgenden Abonnements wählen:\nJahreslizenz für 9,99 €\nQuartalslizenz für 2,99 €", Screen());
            Assert.Contains("Datenschutz\nWir speichern keine persönlichen Daten.", Screen());
            Click(details, "Schließen");
            Assert.Same(info, Host.ShownPage);
        }

        [Theory]
        [InlineData("YearSubscription", 12)]
        [InlineData("QuarterSubscription", 3)]
        public void AFoundPurchaseLicensesForItsLength(string licence, int months)
        {
            var store = new PaidStore();
            // The product id is "FussballimFreeTV" followed by the licence name, and the purchase
            // is dated yesterday.
            store.Purchases.Add(new InAppBillingPurchase { ProductId = "FussballimFreeTV" + licence, TransactionDateUtc = DateTime.Today.AddDays(-1) });
            CrossInAppBilling.Implementation = store;
            Start();
            var info = Tab<InfoPage>();

            Click(info, "Bestehende Lizenz wieder herstellen");

            // The end is counted from the purchase date: for YearSubscription that is yesterday
            // plus 12 months, and for QuarterSubscription yesterday plus 3.
            Assert.Equal(DateTime.Today.AddDays(-1).AddMonths(months), Settings.LicenseEndDate);
            Assert.Contains("[Alert] Erfolgreich: Deine bestehende Lizenz wurde aktiviert", Output.ToString());
            // Once the licence is found, the info tab swaps its two license layouts.
            Assert.True(info.FindByName<StackLayout>("HasValidLicenseStackLayout").IsVisible);
            Assert.False(info.FindByName<StackLayout>("HasNoValidLicenseStackLayout").IsVisible);
        }

        [Fact]
        public void ABoughtLicenceShowsItsEndAndAllMatchesWithoutAdverts()
        {
            CrossInAppBilling.Implementation = new PaidStore();
            Start();
            var info = Tab<InfoPage>();

            // With a PaidStore the button text is the product id and a price of 1 €, not
            // "Jahreslizenz - 9,99 €", so the button text depends on the store set.
            Click(info, "FussballimFreeTVYearSubscription - 1 €");

            // A new purchase counts from today, not from a purchase date as a restore does.
            Assert.Equal(DateTime.Today.AddYears(1), Settings.LicenseEndDate);
            Assert.Contains("[Alert] Erfolgreich: Deine Lizenz wurde aktiviert", Output.ToString());
            // "D" is the long date pattern of the current culture.
            Assert.Contains(DateTime.Today.AddYears(1).ToString("D"), Screen());
            Tab<AppointmentsPage>();
            var screen = Screen();
            // This match is hidden on the appointments tab without a licence, as
            // AppointmentsPageTests checks.
            Assert.Contains("FC Bayern München - SV Werder Bremen", screen);
            Assert.DoesNotContain("weitere Spiele", screen);
            Assert.DoesNotContain("(Werbung", screen);
        }
    }
}
