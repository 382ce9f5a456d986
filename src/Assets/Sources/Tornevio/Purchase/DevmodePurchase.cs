/*
 * Implements IPurchaseApi without a store. The catalog mirrors PurchaseManager's in-game products,
 * platform codes equal in-game codes, and prices read 0.00. Purchases are reported to the manager
 * as errors until TestSetPurchaseOutcome(true) is called. Successful codes are remembered in
 * memory and replayed by RestoreTransactions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tornevio.Purchase.ApiLayer;
using PlatformProductEntry = Tornevio.Purchase.PurchaseManager.PlatformProductEntry;
using ProductEntry = Tornevio.Purchase.PurchaseManager.ProductEntry;

namespace Tornevio.Purchase.Edittime
{
    [PersistentSingleton]
    public sealed class DevmodePurchase : Singleton<DevmodePurchase>, IPurchaseApi
    {
        /// <summary>
        /// The PlatformCode is the in-game code, so lookups by either code find the same product.
        /// </summary>
        private class DevmodeProduct : Product
        {
            private ProductEntry m_entry;

            public DevmodeProduct(ProductEntry entry)
            {
                m_entry = entry;
                SetInGameCode(entry.InGameCode);
            }

            public override string PlatformCode { get { return InGameCode; } }
            public override string Description { get { return m_entry.Description; } }
            public override string FormattedPrice { get { return "0.00"; } }
        }

        private class DevmodeCatalog : ProductsCatalog
        {
            private Product[] m_products;

            public DevmodeCatalog(Product[] products)
            {
                m_products = products;
            }

            public override Product[] Products { get { return m_products; } }
        }

        private bool m_purchaseSucceeds = false;
        /// <summary>
        /// Each code is recorded at most once, in memory only, so the list does not outlive this
        /// instance.
        /// </summary>
        private List<string> m_purchased = new List<string>();

        // In the editor nothing is paid: only a test may make the next purchases succeed.
        public static void TestSetPurchaseOutcome(bool paid)
        {
            Instance.m_purchaseSucceeds = paid;
        }

        private static IPurchaseManagerApi Manager
        {
            get { return PurchaseManager.Instance; }
        }

        private static List<ProductEntry> InGameProducts
        {
            // A null product list is treated as empty, so the supported-products list and the
            // catalog come back empty.
            get { return PurchaseManager.Instance.InGameProducts ?? new List<ProductEntry>(); }
        }

        public List<PlatformProductEntry> GetSupportedProducts()
        {
            return InGameProducts.ConvertAll(e => new PlatformProductEntry { InGameCode = e.InGameCode, PlatformCode = e.InGameCode });
        }

        /// <summary>
        /// The callback runs synchronously before this method returns, so there is no coroutine to
        /// wait for. A null callback does nothing.
        /// </summary>
        public Coroutine GetCatalog(Action<ProductsCatalog> callback)
        {
            if (callback != null)
            {
                callback(new DevmodeCatalog(InGameProducts.ConvertAll(e => (Product)new DevmodeProduct(e)).ToArray()));
            }
            return null;
        }

        public bool PurchaseSupported
        {
            get { return true; }
        }

        public void PurchaseProduct(string productCode)
        {
            if (!m_purchaseSucceeds)
            {
                Debug.Log(Logs.Fmt("Devmode purchase ({0}) cancelled: nothing is paid in the editor", productCode));
                Manager.ProcessError(productCode);
                return;
            }

            // The code is recorded only inside the callback given to ProcessPurchase, and
            // duplicates are skipped.
            Manager.ProcessPurchase(productCode, () =>
            {
                if (!m_purchased.Contains(productCode))
                {
                    m_purchased.Add(productCode);
                }
            });
        }

        public void RestoreTransactions()
        {
            // Both manager calls receive the same snapshot of codes: existing purchases are forced
            // first, then the restore is reported finished.
            var restored = m_purchased.ToArray();
            Manager.ForceExistingPurchases(restored);
            Manager.ProcessFinishRestoreTransactions(restored);
        }

        public bool CanRestoreTansactions
        {
            get { return true; }
        }
    }
}
