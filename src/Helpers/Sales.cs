/*
 * Uses Plugin.InAppBilling to talk to the platform app store: it lists subscription products, buys
 * a licence and looks up earlier purchases. Store product IDs are built by prefixing iapPrefix to
 * a LicenseTypes name, and GetLicenseType maps such an ID back. Each store operation connects
 * first and disconnects in a finally block. Failures are not thrown to callers: listing and lookup
 * return null, and buying returns a German message that is empty on success.
 */
using System;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using System.Collections.Generic;
using System.Linq;
using Plugin.InAppBilling.Abstractions;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace Evvonia.Helpers
{
    public class Sales
    {
        /// <summary>
        /// Both fullProductID and GetLicenseType depend on this prefix, so changing it changes
        /// every ID queried or bought.
        /// </summary>
        const string iapPrefix = "FussballimFreeTV";

        public enum LicenseTypes
        {
            YearSubscription,
            QuarterSubscription,
            MonthSubscription,
            WeekSubscription
        }

        /// <summary>
        /// At 9999 or more days without a licence, GetAllAvailableInAppPurchasesFromStore fetches
        /// no products.
        /// </summary>
        public static bool IsIAPEnabled { get { return Settings.DaysWithoutLicense < 9999; } }

        /// <summary>
        /// The string overload prefixes any raw ID. The enum overload uses the member name, e.g.
        /// iapPrefix + "QuarterSubscription".
        /// </summary>
        static string fullProductID(string productID)
        {
            return iapPrefix + productID;
        }

        static string fullProductID(LicenseTypes license)
        {
            return iapPrefix + license.ToString();
        }

        /// <summary>
        /// Reverse of fullProductID: compares the ID against each enum member and returns null when
        /// none matches, such as an ID without the prefix.
        /// </summary>
        public static LicenseTypes? GetLicenseType(string productID)
        {
            var arr = Enum.GetValues(typeof(LicenseTypes)).Cast<LicenseTypes>();
            foreach (var l in arr)
            {
                if (fullProductID(l) == productID)
                    return l;
            }
            return null;
        }

        /// <summary>
        /// Returns null when IAP is disabled, billing is unsupported, the store cannot be
        /// connected, or an exception is swallowed. Callers must handle null.
        /// </summary>
        public static async Task<IEnumerable<InAppBillingProduct>> GetAllAvailableInAppPurchasesFromStore()
        {
            IEnumerable<InAppBillingProduct> iaps = null;
            if (Sales.IsIAPEnabled)
            {
                if (CrossInAppBilling.IsSupported)
                {
                    // Only the year and quarter subscriptions are requested; month and week are
                    // not queried here.
                    var productIds = new[] 
                    {
                            fullProductID(LicenseTypes.YearSubscription),
                            fullProductID(LicenseTypes.QuarterSubscription)
                        };
                    var billing = CrossInAppBilling.Current;
                    try
                    {
                        // Connect to the app store
                        var connected = await billing.ConnectAsync();
                        // Product info is requested with ItemType.Subscription for the two IDs.
                        if (connected)
                        {
                            // Retrieve the products
                            iaps = await billing.GetProductInfoAsync(ItemType.Subscription, productIds);
                            foreach (var p in iaps)
                            {
                            };
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Disconnect runs even after a failed connect or a caught exception.
                        // Dispose follows after the try statement.
                        await billing.DisconnectAsync();
                    }
                    CrossInAppBilling.Dispose();
                }
            }
            return iaps;
        }


        /// <summary>
        /// Returns an empty string on success, otherwise a German message for the user.
        /// </summary>
        public static async Task<string> PurchaseSubscription(LicenseTypes license)
        {
            return await MakePurchase(fullProductID(license));
        }

        /// <summary>
        /// errorPurchase starts as a generic failure text and is overwritten on each path. Only a
        /// successful purchase leaves it empty, so callers can test for string.Empty.
        /// </summary>
        private static async Task<string> MakePurchase(string productId)
        {
            var errorPurchase = "Einkauf nicht erfolgreich";

            if (!CrossInAppBilling.IsSupported)
            {
                errorPurchase = "Zahlungen im AppStore werden von Deinem Gerät leider nicht unterstützt.";
            } else {
                var billing = CrossInAppBilling.Current;

                try
                {
                    // Connect to the app store
                    if (!(await billing.ConnectAsync()))
                    {
                        // This early return still runs the finally block, so the store is
                        // disconnected and disposed.
                        errorPurchase = "Es konnte keine Verbindung zum AppStore hergestellt werden";
                        General.TrackEvent("Could not purchase item: No connection to AppStore possible");
                        return errorPurchase;
                    }

                    var verifyPurchase = DependencyService.Get<IInAppBillingVerifyPurchase>();

                    // Buys as ItemType.InAppPurchase, passing a device app ID as payload and the
                    // IInAppBillingVerifyPurchase registered with DependencyService.
                    var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, CrossDeviceInfo.Current.GenerateAppId(false, null, null), verifyPurchase);
                    if (purchase == null)
                    {
                        errorPurchase = "Es ist ein Fehler bei der Kommunikation mit dem AppStore aufgetreten. Bitte versuche es erneut.";
                        General.TrackEvent("Error during purchase. return value is null");
                    }
                    else
                    {
                        errorPurchase = string.Empty;
                        General.TrackEvent(string.Format("Purchasing '{0}' was successful", productId));
                    }
                }
                catch (InAppBillingPurchaseException purchaseEx)
                {
                    // Known store errors map to specific German texts. Any other code falls to a
                    // message quoting the exception text and the error name.
                    switch (purchaseEx.PurchaseError)
                    {
                        case PurchaseError.AppStoreUnavailable:
                            errorPurchase = "Der App-Store ist zur Zeit anscheinend nicht verfügbar. Bitte versuche es später erneut.";
                            break;
                        case PurchaseError.BillingUnavailable:
                            errorPurchase = "Die Lizenzfunktion des App-Stores ist zur Zeit anscheinend nicht verfügbar. Bitte versuche es später erneut";
                            break;
                        case PurchaseError.PaymentInvalid:
                            errorPurchase = "Die Zahlung ist anscheinend ungültig. Bitte versuche es noch einmal.";
                            break;
                        case PurchaseError.PaymentNotAllowed:
                            errorPurchase = "Die Zahlung ist anscheinend nicht freigeschaltet. Bitte versuche es noch einmal.";
                            break;
                        case PurchaseError.UserCancelled:
                            errorPurchase = "Du hast die Zahlung leider abgebrochen.";
                            break;
                        default:
                            errorPurchase = string.Format("Leider ist ein Fehler aufgetreten: {0} ({1}). Bitte probiere es später noch einmal.", purchaseEx.Message, purchaseEx.PurchaseError.ToString());
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any other exception yields a generic message and is not tracked.
                    errorPurchase = "Es ist ein allgemeiner Fehler aufgetreten. Bitte probiere es erneut.";
                }
                finally
                {
                    await billing.DisconnectAsync();
                    CrossInAppBilling.Dispose();
                }
            }
            return errorPurchase;
        }


        /// <summary>
        /// Any failure inside GetPurchasedItem, including no connection, counts as not purchased.
        /// </summary>
        public static async Task<bool> WasItemPurchased(LicenseTypes license) {
            if ((await GetPurchasedItem(license)) == null)
                return false;
            return true;
        }


        public static async Task<InAppBillingPurchase> GetPurchasedItem(LicenseTypes license)
        {
            return await GetPurchasedItem(fullProductID(license));
        }

        /// <summary>
        /// Looks up owned purchases as ItemType.InAppPurchase and returns the first whose ProductId
        /// equals productId exactly, or null. Exceptions are logged through General.TrackEvent and
        /// swallowed.
        /// </summary>
        public static async Task<InAppBillingPurchase> GetPurchasedItem(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                // Connect to the app store
                if (!(await billing.ConnectAsync()))
                {
                    return null;
                }
                var verifyPurchase = DependencyService.Get<IInAppBillingVerifyPurchase>();
                IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase, verifyPurchase);
                if (purchases == null)
                    return null;
                var purchase = purchases?.FirstOrDefault(p => p.ProductId == productId);
                return purchase;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                General.TrackEvent(string.Format("Error getting ppurchased item: {0}", purchaseEx.Message));
                return null;
            }
            catch (Exception ex)
            {
                General.TrackEvent(string.Format("Error getting purchased item: {0}", ex.Message));
                return null;
            }
            finally
            {
                // Disconnect runs on every path, including the early null returns.
                await billing.DisconnectAsync();
            }
        }
    }
}
