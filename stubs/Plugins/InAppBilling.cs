/*
 * Stand-in for Plugin.InAppBilling: a plain store that answers unpaid. It lists the asked products
 * from StoreCatalogue.xml beside the program, holds no purchases and refuses every purchase.
 * CrossInAppBilling.Implementation takes a store handed in from outside (a test's), which outlives
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public PurchaseError PurchaseError { get; }

        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }
    }

    public interface IInAppBillingVerifyPurchase
    {
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static IInAppBilling store;

        public static bool IsSupported => true;

        public static IInAppBilling Implementation { get; set; }

        public static IInAppBilling Current => Implementation ?? (store = store ?? new StoreStandIn());

        public static void Dispose()
        {
            store = null;
        }
    }

    class StoreStandIn : IInAppBilling
    {
        /// <summary>
        /// Always reports a connection, with no store behind it.
        /// </summary>
        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            // The catalogue file is read on every call; itemType is ignored, and asked ids missing
            // from the file are left out without an error.
            var catalogue = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "StoreCatalogue.xml"));
            var products = catalogue.Descendants("product")
                .Where(p => productIds.Contains((string)p.Attribute("id")))
                .Select(p => new InAppBillingProduct
                {
                    ProductId = (string)p.Attribute("id"),
                    Description = (string)p.Attribute("description"),
                    LocalizedPrice = (string)p.Attribute("price")
                });
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(products.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            Console.WriteLine($"[Store] purchase of {productId} refused");
            // The exception is thrown by the call itself rather than from a returned Task, so a
            // caller that keeps the Task without awaiting it gets the exception at once.
            throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "The store stand-in sells nothing.");
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            // Always empty, whatever itemType is asked.
            return Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());
        }
    }
}
