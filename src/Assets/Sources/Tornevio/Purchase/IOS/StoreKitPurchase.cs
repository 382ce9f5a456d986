/*
 * Stub for the App Store purchase API. Every IPurchaseApi member throws NotSupportedException, and
 * the message includes the current Application.platform. The remaining fields and nested types
 * hold inspector settings and data shapes that none of the shown members read.
 */
using Tornevio.Purchase;
using Tornevio.Purchase.ApiLayer;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.Cloud.Analytics;

using PlatformProductEntry = Tornevio.Purchase.PurchaseManager.PlatformProductEntry;

[SingletonResourcePrefab("StoreKit Purchase")]
[PersistentSingleton]
public sealed class StoreKitPurchase : Singleton<StoreKitPurchase>, Tornevio.Purchase.ApiLayer.IPurchaseApi
{
  private static readonly string ServerPSK = "SERVER_PSK_PLACEHOLDER";
  private static readonly string IV = "IV_PLACEHOLDER";

  [Serializable]
  private class ValidationResponse
  {
    public int r = 0;
    public int s = 0;
    public string d = string.Empty;
    public string t = string.Empty;
    public string p = string.Empty;
  }

  private enum ValidationResultType
  {
    Pass,
    Fail,
    Error,
  }

  /// <summary>
  /// Inspector settings for transaction validation; none of the shown members read them.
  /// </summary>
  public bool UseTransactionValidation = false;
  public string TransactionValidationScript = "http://iap.example/apps/services/iap/verifyReceipt.php";
  public string ValidationFailTitle = "Fail";
  public string ValidationFailMessage = "Transaction isn't validated";

  /// <summary>
  /// Serialized product list; GetSupportedProducts here throws instead of returning it.
  /// </summary>
  public List<PlatformProductEntry> PlatformProducts = null;

  #region Tornevio.Purchase.ApiLayer.IPurchaseApi implementation
  /// <summary>
  /// Throws whenever it is called, like each member below, so callers must select another
  /// IPurchaseApi on this platform.
  /// </summary>
  public List<PlatformProductEntry> GetSupportedProducts()
  {
    throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
  }

  public Coroutine GetCatalog(Action<ProductsCatalog> callback)
  {
    throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
  }

  public bool PurchaseSupported
  {
    get 
    {
      throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
    }
  }

  public void PurchaseProduct(string productCode)
  {
    throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
  }

  public void RestoreTransactions()
  {
    throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
  }

  public bool CanRestoreTansactions
  {
    get 
    {
      throw new NotSupportedException(Logs.Fmt("Unsupported platform ({0}), require ios !", Application.platform));
    }
  }

  #endregion
}
