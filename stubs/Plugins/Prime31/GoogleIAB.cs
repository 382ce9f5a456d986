// Stand-in for the Prime31 Google IAB plugin: GoogleIAB, a store that answers unpaid (purchases fail as cancelled unless a test allows one).
using System;
using System.Collections.Generic;

public class GooglePurchase
{
    public string productId;
    public string orderId;
    public string signature;
}

public class GoogleSkuInfo
{
    public string productId;
    public string description;
    public string price;
    public long priceAmountMicros;
    public string priceCurrencyCode;
}

public static class GoogleIAB
{
    static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
    static bool nextPurchaseSucceeds;

    public static void TestSetPurchaseOutcome(bool succeed)
    {
        nextPurchaseSucceeds = succeed;
    }

    /// <summary>
    /// publicKey is ignored, and billing is always reported as supported.
    /// </summary>
    public static void init(string publicKey)
    {
        GoogleIABManager.Post(GoogleIABManager.BillingSupported);
    }

    public static void unbindService()
    {
    }

    public static void queryInventory(string[] skus)
    {
        List<GooglePurchase> purchases = owned.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
        List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
        {
            // Every SKU gets the same fixed price, with its ID as the description, instead of the
            // store's real listing.
            infos.Add(new GoogleSkuInfo { productId = sku, description = sku, price = "$0.99", priceAmountMicros = 990000, priceCurrencyCode = "USD" });
        }
        GoogleIABManager.Post(() => GoogleIABManager.QueryInventorySucceeded(purchases, infos));
    }

    public static void purchaseProduct(string sku)
    {
        // A purchase succeeds only if TestSetPurchaseOutcome(true) came just before it; the flag
        // then resets, so later purchases fail as user-cancelled.
        bool succeed = nextPurchaseSucceeds;
        nextPurchaseSucceeds = false;
        if (owned.Exists(p => p.productId == sku))
        {
            GoogleIABManager.Post(() => GoogleIABManager.PurchaseFailed("Unable to buy item (response: 7:Item Already Owned)"));
        }
        else if (succeed)
        {
            GooglePurchase purchase = new GooglePurchase { productId = sku, orderId = Guid.NewGuid().ToString(), signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) };
            owned.Add(purchase);
            GoogleIABManager.Post(() => GoogleIABManager.PurchaseSucceeded(purchase));
        }
        else
        {
            GoogleIABManager.Post(() => GoogleIABManager.PurchaseFailed("User canceled. (response: -1005:User cancelled)"));
        }
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase = owned.Find(p => p.productId == sku);
        if (purchase != null)
        {
            owned.Remove(purchase);
            GoogleIABManager.Post(() => GoogleIABManager.ConsumeSucceeded(purchase));
        }
        else
        {
            GoogleIABManager.Post(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku));
        }
    }
}
