/*
 * Connects the game's purchase layer to the Google in-app billing plugin by turning plugin events
 * into catalog and purchase results. OnAwake attaches handlers to every GoogleIABManager event and
 * then calls GoogleIAB.init. The billing-supported and billing-not-supported handlers set
 * m_isInitialized, which the request routines wait on. Inventory handlers replace m_catalog,
 * either with real SKUs or with an empty fake catalog, and clear m_catalogIsRequested; GetCatalog
 * waits for m_catalog to become non-null. Purchases go through a routine that records
 * m_lastPurchasedProduct, and the purchase success and failure handlers report the outcome to
 * PurchaseManager through IPurchaseManagerApi.
 */
using System.Security.Cryptography;

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tornevio;
using Tornevio.Purchase.ApiLayer;
using Tornevio.Purchase;
using PlatformProductEntry = Tornevio.Purchase.PurchaseManager.PlatformProductEntry;

[SingletonResourcePrefab("Android Purchase")]
[PersistentSingleton]
public sealed class AndroidIABPurchase : Singleton<AndroidIABPurchase>, Tornevio.Purchase.ApiLayer.IPurchaseApi
{
  /// <summary>
  /// Wraps one GoogleSkuInfo from the inventory query; the platform code, description and already
  /// formatted price string are all read straight from the SKU.
  /// </summary>
  [Serializable]
  public class IABProduct : Tornevio.Purchase.Product
  {
    public IABProduct( GoogleSkuInfo sku)
    {
      this.Sku = sku;
    }

    public GoogleSkuInfo Sku { get; private set; }

    public override string PlatformCode
    {
      get { return Sku.productId; }
    }

    public override string Description
    {
      get { return Sku.description; }
    }

    public override string FormattedPrice
    {
      get { return Sku.price; }
    }

    /// <summary>
    /// Lets the inventory handler copy the in-game code from the matching PlatformProducts entry
    /// onto a loaded product.
    /// </summary>
    public void SetInGameCode( string code)
    {
      base.SetInGameCode(code);
    }

  }

  [Serializable]
  public class IABCatalog : Tornevio.Purchase.ProductsCatalog
  {
    public IABProduct[]   LoadedProducts;

    /// <summary>
    /// isFake is true only for empty placeholder catalogs, built when the inventory query fails or
    /// billing is unsupported; GetCatalog treats a fake catalog as not cached.
    /// </summary>
    public IABCatalog(bool isFake)
    {
      this.IsFake = isFake;
    }

    public bool IsFake { get; private set; }

    public override Tornevio.Purchase.Product[] Products
    {
      get { return LoadedProducts; }
    }
  }

  /// <summary>
  /// Pairs of PlatformCode and InGameCode, assigned outside this class; their platform codes are
  /// the ids sent to queryInventory. It must be non-null before any inventory query or result,
  /// because Map and Find are called on it.
  /// </summary>
  public List<PlatformProductEntry> PlatformProducts = null;

#region Tornevio.Purchase.ApiLayer.IPurchaseApi implementation
  List<PlatformProductEntry> IPurchaseApi.GetSupportedProducts()
  {
    return PlatformProducts;
  }


  bool m_isInitialized = false;
  bool m_billingIsSupported = false;
  bool m_catalogIsRequested = false;

  IABCatalog m_catalog = null;



  /// <summary>
  /// Returns null, and calls back at once, only when a real catalog is cached. Otherwise it returns
  /// a coroutine that waits until an inventory handler stores a new catalog and then passes that
  /// catalog to the callback.
  /// </summary>
  Coroutine IPurchaseApi.GetCatalog(Action<ProductsCatalog> callback)
  {
    Coroutine routine = null;

    if ((m_catalog != null) && (!m_catalog.IsFake))
    {
      if (callback != null)
        callback(m_catalog);
    }
    else
    {
      // Dropping a fake catalog here makes the wait below resolve only on a new result, never on
      // the old empty placeholder.
      m_catalog = null;

      Debug.Log("Wait for products catalog");
      routine = this.WaitPredicate(
        () =>
        {
          return m_catalog != null;
        },
        () =>
        {
          if (callback != null)
            callback(m_catalog);
        }
      );

      // Starts at most one query at a time. The callback is handed on so that, when billing is
      // unsupported, the routine can answer directly with an empty fake catalog.
      if( !m_catalogIsRequested)
        this.StartCoroutine(RequestProductData_Routine(callback));
    }

    return routine;
  }

  bool IPurchaseApi.PurchaseSupported
  {
    get { return true; }
  }

  void IPurchaseApi.PurchaseProduct(string productCode)
  {
    this.StartCoroutine(PurchaseProduct_Routine(productCode));
  }

  /// <summary>
  /// Restore does nothing on this platform, and CanRestoreTansactions below reports false to match.
  /// </summary>
  void IPurchaseApi.RestoreTransactions()
  {
  }

  bool IPurchaseApi.CanRestoreTansactions
  {
    get
    {
      return false;
    }
  }

#endregion

#region custom code
  /// <summary>
  /// Code of the purchase in progress. It is set just before purchaseProduct, passed to
  /// ProcessError on failure and cleared on either outcome.
  /// </summary>
  string m_lastPurchasedProduct = string.Empty;

  /// <summary>
  /// Sends purchase analytics using the price of the matching catalog product. For example, with
  /// priceAmountMicros 1990000, price is 1990000 / 10000 = 199 (hundredths of a unit) and
  /// priceWhole is 1990000 / 1000000 = 1, because integer division drops the fraction. Exceptions
  /// are caught by the caller in the purchase-success handler.
  /// </summary>
  private void PurchaseStat(GooglePurchase purchase)
  {
    Debug.Log(Logs.Fmt("iab: product ({0}) succesfully purchased", purchase.productId));

    Singleton<StatManager>.Instance.SimpleEvent("ProductWasPurchased", "product", purchase.productId);

    var product = (IABProduct) m_catalog.GetProductByPlatformCode(purchase.productId);
    if (purchase.signature == null)
    {
      Debug.LogWarning("Purchase signature == null ");
    }

    int price = (int)(product.Sku.priceAmountMicros / (long)10000);
    long priceWhole = product.Sku.priceAmountMicros / (long)1000000;
    GA.API.Business.NewEvent("Purchased", product.Sku.priceCurrencyCode, price);
    UnityEngine.Cloud.Analytics.UnityAnalytics.Transaction(purchase.productId,priceWhole,product.Sku.priceCurrencyCode);
  }

  /// <summary>
  /// Passed to GoogleIAB.init as the last step of OnAwake.
  /// </summary>
  [SerializeField]
  public string AppPublicKey = "apppublickkey";

  /// <summary>
  /// Every handler is attached before GoogleIAB.init is called at the end, so events raised after
  /// init find their handlers.
  /// </summary>
  protected override void OnAwake()
  {
    var managerApi = Singleton<PurchaseManager>.Instance as IPurchaseManagerApi;

    // Once billing is confirmed, the inventory is requested right away with no callback, so the
    // catalog is ready before any caller asks for it.
    GoogleIABManager.billingSupportedEvent += ()=>
    {
      m_isInitialized = true;
      m_billingIsSupported = true;

      Debug.LogWarning("IAB ready: billing supported, request products.");
      ((IPurchaseApi)this).GetCatalog(null);
    };

    GoogleIABManager.billingNotSupportedEvent += ( string message)=>
    {
      // Initialization is still marked done, so waiting routines stop waiting and take their
      // billing-unsupported branch.
      m_isInitialized = true;
      m_billingIsSupported = false;

      Debug.LogWarning(Logs.Fmt("Billing isn't supported: {0}, billing service was unbined.", message));

      GoogleIAB.unbindService();
      ((IPurchaseApi)this).GetCatalog(null);
    };

    GoogleIABManager.queryInventoryFailedEvent += (message) =>
    {
      Debug.LogWarning(Logs.Fmt("Fail to obtain purchase inventory: {0}", message));
      Debug.LogWarning("Create fake products catalog");
      // Clearing the flag together with storing a fake catalog means the next GetCatalog call
      // discards the placeholder and queries again.
      m_catalogIsRequested = false;
      m_catalog = new IABCatalog(true);
      m_catalog.LoadedProducts = new IABProduct[] {};
    };

    // Builds the real catalog. Products with no PlatformProducts entry keep their default in-game
    // code. The ids of products the store reports as already owned are forwarded through
    // ForceExistingPurchases.
    GoogleIABManager.queryInventorySucceededEvent += ( purchases, skus) =>
    {
      m_catalogIsRequested = false;
    
      m_catalog = new IABCatalog(false);
      m_catalog.LoadedProducts =
        FUtils.Map<GoogleSkuInfo, IABProduct>(skus, sku => new IABProduct(sku)).ToArray();

      foreach (var product in m_catalog.LoadedProducts)
      {
        var platformEntry = PlatformProducts.Find(entry => entry.PlatformCode == product.PlatformCode);
        if (platformEntry != null)
        {
          product.SetInGameCode(platformEntry.InGameCode);
        }
      }

      var loadedProductsStrings
        = m_catalog
              .LoadedProducts
                .Select(b => Logs.Fmt("{0}:{1} ({2} {3})", b.PlatformCode, b.InGameCode, b.Sku.price, b.Sku.priceCurrencyCode))
          .ToArray();

      Debug.Log(Logs.Fmt("Loaded Catalog: [{0}]", string.Join(";", loadedProductsStrings)));

      var storeProductstStrings = purchases.Select(p => p.productId).ToArray();
      Debug.Log(Logs.Fmt("Existing Purchases: [{0}]", string.Join(";", storeProductstStrings)));

      var existingProductCodes = purchases.Select(p => p.productId).ToArray();
      managerApi.ForceExistingPurchases(existingProductCodes);
    };

    GoogleIABManager.purchaseFailedEvent += (message) =>
    {
      Debug.LogWarning(Logs.Fmt("Fail to purchase product: {0}", message));
      managerApi.ProcessError(m_lastPurchasedProduct);
      m_lastPurchasedProduct = string.Empty;

      // A message containing this code triggers a fresh inventory query. If the purchase went
      // through, the success handler's ForceExistingPurchases then picks it up.
      if (message.IndexOf("-1002") >= 0)
      {
        Debug.Log("There is [-1002] error - attempt to request existing products, becuase purchase can be succesfull.");
        GoogleIAB.queryInventory(FUtils.Map(PlatformProducts, (product) => product.PlatformCode).ToArray());
      }
    };

    GoogleIABManager.purchaseSucceededEvent += (purchase) =>
    {
      m_lastPurchasedProduct = string.Empty;
      // Analytics run in the completion callback given to ProcessPurchase, and any exception there
      // is logged so it cannot escape the callback.
      managerApi.ProcessPurchase(
        purchase.productId, () =>
        {
          try
          {
            PurchaseStat(purchase);
          }
          catch (Exception e)
          {
            Debug.LogWarning(Logs.Fmt("There is an exception. While attempt to send purchase stat: {0}", e.Message));
            Debug.LogException(e);
          }

          Debug.Log(Logs.Fmt("IAB Purchase ({0}) is finished", purchase.productId));
        });
    };

    // The consume handlers only log; nothing else reacts to a consume result.
    GoogleIABManager.consumePurchaseSucceededEvent += (purchase) =>
    {
      Debug.Log(Logs.Fmt("Product ({0}) succesfully consumed . If this is a game unlock product - restart an application.", purchase.productId));
    };

    GoogleIABManager.consumePurchaseFailedEvent += (message) =>
    {
      Debug.LogWarning(Logs.Fmt("Fail to consume: {0}", message));
    };

    GoogleIAB.init(this.AppPublicKey);
  }

  void OnDestroy()
  {
    GoogleIAB.unbindService();
  }

  /// <summary>
  /// The flag is set before querying so that repeated calls do not issue duplicate queries; the
  /// inventory handlers clear it.
  /// </summary>
  void RequestProductData()
  {
    if (!m_catalogIsRequested)
    {
      m_catalogIsRequested = true;
      var ids = FUtils.Map(PlatformProducts, (product) => product.PlatformCode).ToArray();
      GoogleIAB.queryInventory(ids);
    }
  }

  /// <summary>
  /// Steps in order: leave if a query is already running, wait for initialization, answer with an
  /// empty fake catalog if billing is unsupported, and only then query.
  /// </summary>
  IEnumerator RequestProductData_Routine(Action<ProductsCatalog> callback)
  {
    if (m_catalogIsRequested)
      yield break;

    if (!m_isInitialized)
      yield return this.WaitPredicate(()=>m_isInitialized, null);

    if (!m_billingIsSupported)
    {
      if (callback != null)
        callback( new IABCatalog(true){ LoadedProducts = new IABProduct[]{} });
      yield break;
    }

    RequestProductData();
  }

  /// <summary>
  /// Returns without purchasing, and without reporting anything to the manager, while a catalog
  /// request is in flight or when billing is unsupported.
  /// </summary>
  IEnumerator PurchaseProduct_Routine( string productCode)
  {
    if (m_catalogIsRequested)
      yield break;

    if (!m_isInitialized)
      yield return this.WaitPredicate(() => m_isInitialized, null);

    if (!m_billingIsSupported)
      yield break;

    m_lastPurchasedProduct = productCode;
    GoogleIAB.purchaseProduct( productCode);
  }

  /// <summary>
  /// Asks GameInfo for the unlock product and consumes it by platform code only if one was
  /// returned.
  /// </summary>
  static IEnumerator ConsumeUnlock_Routine()
  {
    Product gameUnlock = null;
    yield return Singleton<GameInfo>.Instance.GetUnlockProductDescription((result) => gameUnlock = result);
    if (gameUnlock != null)
    {
      Debug.Log(Logs.Fmt("Attempt to consume game unlock product: {0}", gameUnlock.PlatformCode));
      GoogleIAB.consumeProduct(gameUnlock.PlatformCode);
    }
  }

  /// <summary>
  /// The command is static, so the routine runs on the CoroutineHost singleton instead of on this
  /// instance.
  /// </summary>
  [CUDLR.Command("purchase.consume-unlock", "Consume Unlock Product")]
  public static void CommandConsume()
  {
    Singleton<CoroutineHost>.Instance.StartCoroutine(ConsumeUnlock_Routine());
  }

#endregion
}
