/*
 * Stands in for the in-app billing store. Connecting always succeeds, every requested product id
 * comes back with itself as description and a fixed price, and each purchase is recorded in
 * Purchases. GetPurchasesAsync returns those recorded purchases, so the app sees a purchase as
 * owned from the moment it is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Evvonia.Tests
{
    /// <summary>A store where the user has paid: test code only, handed to CrossInAppBilling.Implementation.</summary>
    class PaidStore : IInAppBilling
    {
        public List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            // The Select is deferred, so the products are built only when the caller enumerates
            // them.
            return Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Description = id, LocalizedPrice = "1 €" }));
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            var purchase = new InAppBillingPurchase { ProductId = productId, TransactionDateUtc = DateTime.Today };
            Purchases.Add(purchase);
            return Task.FromResult(purchase);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            // The list itself is returned rather than a snapshot, so purchases added after this
            // call also appear when the caller enumerates later.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases);
        }
    }
}
