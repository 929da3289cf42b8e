// Stand-in for the Prime31 Google billing plugin: billing is supported, nothing is ever paid, only a test can record a purchase.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId;

        public override string ToString()
        {
            return "<GooglePurchase> productId: " + productId;
        }
    }

    public class GoogleSkuInfo { }

    public static class GoogleIABManager
    {
#pragma warning disable CS0067 // events this stand-in never raises
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;
#pragma warning restore CS0067

        internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }

        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
        }

        internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
    }

    // Events are raised synchronously, before each call returns.
    public static class GoogleIAB
    {
        // Google's "user canceled" response code, given to every purchase attempt.
        public const int UNPAID_RESPONSE = 1;

        static readonly List<string> purchases = new List<string>();

        public static void init(string publicKey)
        {
            GoogleIABManager.RaiseBillingSupported();
        }

        // Answers with the purchases a test recorded (none otherwise) and no sku details.
        public static void queryInventory(string[] skus)
        {
            List<GooglePurchase> owned = new List<GooglePurchase>();
            lock (purchases)
                foreach (string id in purchases) owned.Add(new GooglePurchase { productId = id });
            GoogleIABManager.RaiseQueryInventorySucceeded(owned, new List<GoogleSkuInfo>());
        }

        // Nothing can be paid here, so every purchase fails.
        public static void purchaseProduct(string sku)
        {
            GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " not paid: the store stand-in takes no payment", UNPAID_RESPONSE);
        }

        // For tests only: the next inventory query reports this product as owned.
        public static void RecordPurchaseForTest(string productId)
        {
            lock (purchases) purchases.Add(productId);
        }

        public static void ClearPurchasesForTest()
        {
            lock (purchases) purchases.Clear();
        }
    }

    public static class Utils
    {
        // Writes an object, or each item of a list, to standard error.
        public static void logObject(object obj)
        {
            IEnumerable items = obj as IEnumerable;
            if (items == null || obj is string)
            {
                Console.Error.WriteLine(obj);
                return;
            }
            List<string> parts = new List<string>();
            foreach (object item in items) parts.Add(Convert.ToString(item));
            Console.Error.WriteLine("[" + string.Join(", ", parts) + "]");
        }
    }
}
