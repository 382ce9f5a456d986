/*
 * Contract for a store platform layer: its supported product entries, a catalog handed to a
 * callback with a Coroutine returned, purchases, and restoring earlier transactions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlatformProductEntry = Tornevio.Purchase.PurchaseManager.PlatformProductEntry;

namespace Tornevio.Purchase.ApiLayer
{
    public interface IPurchaseApi
    {
        List<PlatformProductEntry> GetSupportedProducts();
        Coroutine GetCatalog(Action<ProductsCatalog> callback);
        bool PurchaseSupported { get; }
        void PurchaseProduct(string productCode);
        void RestoreTransactions();
        bool CanRestoreTansactions { get; }
    }
}
