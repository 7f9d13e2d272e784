// Stand-in for the Prime31 in-app billing plugin (Prime31 IAP combo over Google Play Billing), for running the game's scripts off-engine.
// Billing answers product requests from the store console's listing (the start gives it) and purchases unpaid:
// only a test's own call may register owned items or a succeeding purchase.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public enum GooglePurchaseState { Purchased }

    public class GooglePurchase
    {
        public string productId { get; private set; }
        public GooglePurchaseState purchaseState { get; private set; }

        // Test-only: an item the store reports as owned (see IAP.androidPurchasedItems).
        public GooglePurchase(string productId, GooglePurchaseState purchaseState = GooglePurchaseState.Purchased)
        {
            this.productId = productId;
            this.purchaseState = purchaseState;
        }
    }

    public class GoogleSkuInfo
    {
        public string productId { get; private set; }
        public string title { get; private set; }
        public string price { get; private set; }
        public string description { get; private set; }
        public string priceCurrencyCode { get; private set; }

        public GoogleSkuInfo(Dictionary<string, object> dict)
        {
            productId = Get(dict, "productId");
            title = Get(dict, "title");
            price = Get(dict, "price");
            description = Get(dict, "description");
            priceCurrencyCode = Get(dict, "price_currency_code");
        }

        static string Get(Dictionary<string, object> dict, string key)
        {
            object v;
            return dict.TryGetValue(key, out v) && v != null ? v.ToString() : null;
        }
    }

    public class IAPProduct
    {
        public string productId { get; private set; }
        public string title { get; private set; }
        public string price { get; private set; }
        public string description { get; private set; }
        public string currencyCode { get; private set; }

        public IAPProduct(GoogleSkuInfo prod)
        {
            productId = prod.productId;
            title = prod.title;
            price = prod.price;
            description = prod.description;
            currencyCode = prod.priceCurrencyCode;
        }
    }

    public static class IAP
    {
        const string UnpaidError = "billing unavailable: no store on this machine";

        // Items the store reports as owned: empty unless a test fills it.
        public static readonly List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

        static readonly Dictionary<string, IAPProduct> listing = new Dictionary<string, IAPProduct>();
        static readonly Dictionary<string, KeyValuePair<bool, string>> testPurchaseResults = new Dictionary<string, KeyValuePair<bool, string>>();

        public static void init(string androidPublicKey)
        {
        }

        // Answers with the listed products among the ids asked for (else an empty list).
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            var list = new List<IAPProduct>();
            foreach (var id in androidSkus ?? new string[0])
            {
                IAPProduct p;
                if (id != null && listing.TryGetValue(id, out p))
                    list.Add(p);
            }
            completionHandler?.Invoke(list);
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase(productId, completionHandler);
        }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase(productId, completionHandler);
        }

        static void Purchase(string productId, Action<bool, string> completionHandler)
        {
            KeyValuePair<bool, string> r;
            if (productId == null || !testPurchaseResults.TryGetValue(productId, out r))
                r = new KeyValuePair<bool, string>(false, UnpaidError);
            completionHandler?.Invoke(r.Key, r.Value);
        }

        // Calls back once per owned item in androidPurchasedItems.
        public static void restoreCompletedTransactions(Action<string> completionHandler)
        {
            foreach (var item in androidPurchasedItems.ToArray())
            {
                if (item.purchaseState == GooglePurchaseState.Purchased)
                    completionHandler?.Invoke(item.productId);
            }
        }

        // A product of the store console's listing (the start lists the catalogue; a test may add to it).
        public static void AddProduct(string productId, string title, string price, string description, string currencyCode = "USD")
        {
            var d = new Dictionary<string, object> { { "productId", productId }, { "title", title }, { "price", price }, { "description", description }, { "price_currency_code", currencyCode } };
            listing[productId] = new IAPProduct(new GoogleSkuInfo(d));
        }

        // Test-only: how a purchase of productId answers (error defaults to none on success, else UnpaidError).
        public static void SetTestPurchaseResult(string productId, bool succeed, string error = null)
        {
            testPurchaseResults[productId] = new KeyValuePair<bool, string>(succeed, error ?? (succeed ? null : UnpaidError));
        }

        // Test-only: back to an empty, unpaid store.
        public static void ResetTest()
        {
            listing.Clear();
            testPurchaseResults.Clear();
            androidPurchasedItems.Clear();
        }
    }
}
