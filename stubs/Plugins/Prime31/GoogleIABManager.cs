// Stand-in for the Prime31 Google IAB plugin: GoogleIABManager, which raises the billing events on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    /// <summary>
    /// Nothing here raises this event or queryInventoryFailedEvent, which the plugin raises on
    /// failure.
    /// </summary>
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    static GoogleIABManager instance;
    static readonly Queue<Action> pending = new Queue<Action>();

    /// <summary>
    /// Events are queued for the next Update of a lazily made object, not sent by the Android
    /// plugin.
    /// </summary>
    internal static void Post(Action raise)
    {
        if (instance == null)
        {
            pending.Clear();
            GameObject go = new GameObject("prime31");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GoogleIABManager>();
        }
        pending.Enqueue(raise);
    }

    void Update()
    {
        for (int n = pending.Count; n > 0; n--)
        {
            pending.Dequeue()();
        }
    }

    internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }

    internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }

    internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }

    internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }

    internal static void ConsumeSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }

    internal static void ConsumeFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}
