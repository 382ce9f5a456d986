/*
 * Routes in-app purchases between game code, the platform purchase API chosen at startup and
 * handler objects that grant products. Game code calls PurchaseProduct or RestoreTransactions with
 * in-game codes, which are mapped to platform codes through the API's supported product list. The
 * platform later calls back through IPurchaseManagerApi with platform codes, and these are mapped
 * back. A completed purchase goes to the handler whose processed product list contains the in-game
 * code, and handlers are found by reflection over all exported types. PurchaseWasStarted and
 * PurchaseWasFinished events bracket each flow, and an empty product code marks a restore.
 */
using Tornevio.Purchase.ApiLayer;
using Tornevio.Purchase.Edittime;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

namespace Tornevio.Purchase
{
    [SingletonResourcePrefab("Purchase Manager")]
    [PersistentSingleton]
    public sealed class PurchaseManager : Singleton<PurchaseManager>, IPurchaseManagerApi
	{
        #region Purchase platforms api
        /// <summary>
        /// Built lazily by GetPurchaseHandlers on first use and kept for the manager's lifetime;
        /// null until then.
        /// </summary>
        private List<IPurchaseHandler> m_purchaseHandlers;

        [Serializable]
        public class ProductEntry
        {
            public string InGameCode;
            public string Description;
        }

        [Serializable]
        public class PlatformProductEntry
        {
            public string InGameCode;
            public string PlatformCode;
        }

		public List<ProductEntry> InGameProducts;

        /// <summary>
        /// Set once in OnAwake from GetApiInstance. It stays null on platforms without an API, and
        /// then both bool properties report false and the public methods throw
        /// InvalidOperationException.
        /// </summary>
        private IPurchaseApi m_api;
        #endregion

        #region purchase manager api
        public bool PurchaseSupported
		{
			get { return m_api == null ? false : m_api.PurchaseSupported; }
		}

		public Coroutine GetCatalog(Action<ProductsCatalog> callback)
		{
			if (m_api == null)
			{
				throw new InvalidOperationException("Purchase API isn't initialized.");
			}
			return m_api.GetCatalog(callback);
		}

		public void PurchaseProduct(string productCode)
		{
			if (m_api == null)
			{
				throw new InvalidOperationException("Purchase API isn't initialized.");
			}
			// Only products in the API's supported list can be bought; the lookup is by in-game
			// code, and the matching platform code is what the API receives.
			var product = m_api.GetSupportedProducts().Find((entry) => { return entry.InGameCode == productCode; });
			if (product == null)
			{
				throw new Exception(Logs.Fmt("Product '{0}' isn't supported by current purchase platform [{1}]",productCode,m_api.GetType()));
			}

			//Start purchasing.
            try
            {
                // A failing event listener is logged and swallowed, so it cannot stop the purchase
                // itself from starting.
                GEvents.ActionEvent<PurchaseWasStarted>.Call(new PurchaseWasStarted(productCode));
            }
            catch (Exception e)
            {
                Debug.LogWarning("There is an error while handle [PurchaseWasStarted] event");
                Debug.LogException(e);
            }

			m_api.PurchaseProduct(product.PlatformCode);
		}

		public bool CanRestoreTransactions
		{
			get { return m_api == null ? false : m_api.CanRestoreTansactions; }
		}

		public void RestoreTransactions(Action<string[]> productsCallback = null)
		{
			if (m_api == null)
			{
				throw new InvalidOperationException("Purchase API isn't initialized.");
			}

			// Only one restore callback is held, so a second call before the platform reports
			// completion replaces the first; ProcessFinishRestoreTransactions clears it when
			// invoking it.
			m_restoredProductsCallback = productsCallback;

            // An empty product code marks this started event as a restore rather than a single
            // purchase.
            GEvents.ActionEvent<PurchaseWasStarted>.Call(new PurchaseWasStarted(string.Empty));

			m_api.RestoreTransactions();
		}
		#endregion

		#region IPurchaseManagerApi

		/// <summary>
		/// Called by the platform layer when a purchase completes. Each branch below ends with
		/// finalizeTransaction being invoked, so the platform transaction is closed even for
		/// unknown products, missing handlers or handlers that throw.
		/// </summary>
		void IPurchaseManagerApi.ProcessPurchase(string platformCode, Action finalizeTransaction)
		{
			IPurchaseHandler handler = null;

			var platformProduct = m_api.GetSupportedProducts().Find((entry) => { return entry.PlatformCode == platformCode; });
			var productCode = platformProduct == null ? string.Empty : platformProduct.InGameCode;
			if (string.IsNullOrEmpty(productCode))
			{
                Debug.Log(Logs.Fmt("Unknown platform product's ({0}) code  - can't find in-game product code.", platformCode));
				if (finalizeTransaction != null)
				{
					finalizeTransaction();
				}
				return;
			}

			// When several handlers claim the same product, the first one found keeps the job and
			// each later one is only logged as an error.
			foreach (IPurchaseHandler newHanlder in GetPurchaseHandlers())
			{
				if (CanProcess(newHanlder, productCode))
				{
					if (handler != null)
					{
						Debug.LogError(Logs.Fmt("There is multiple purchase handlers. product ({0}), handler 1 ({1}), handler 2 ({2}).", platformCode, handler.GetType(), newHanlder.GetType()));
					}
					else
					{
						handler = newHanlder;
					}
				}
			}

			if (handler != null)
			{
				bool transactionIsFinished = false;
				// Wraps finalizeTransaction so the manager can tell whether the handler finished
				// the transaction before ProcessPurchase returned.
				Action completed = () => {
					transactionIsFinished = true;
					if (finalizeTransaction != null)
					{
						finalizeTransaction();
					}
				};
				try
				{
					handler.ProcessPurchase(productCode, ProcessPurchaseMode.Generic, completed);
                    // Raised only after the handler returns without throwing; if it throws, the
                    // exception is logged and no finished event is sent from here.
                    GEvents.ActionEvent<PurchaseWasFinished>.Call(new PurchaseWasFinished(true, productCode));
				}
				catch (Exception e)
				{
					Debug.LogWarning(Logs.Fmt("There is error while ProcessPurchase ( {0} ).", productCode));
					Debug.LogException(e);
				}

				// When the handler did not call completed synchronously, its transaction is closed
				// here instead, with a warning.
				if (!transactionIsFinished)
				{
					completed();
					Debug.LogWarning(Logs.Fmt("Product's ({0}) isn't finalized by handler [{1}]!",productCode,handler.GetType()));
				}
			}
			else
			{
				Debug.LogWarning(Logs.Fmt("There is no purchase handler of product ({0})/({1}). Transaction was automatically finished.",productCode,platformCode));
				if (finalizeTransaction != null)
				{
					finalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Replays purchases the platform already knows about, in Forced mode. Each platform code
		/// is mapped to its in-game code, and only the first handler that can process it is run.
		/// Failures are logged per product, so the loop continues with the rest.
		/// </summary>
		void IPurchaseManagerApi.ForceExistingPurchases(string[] productPlatformCodes)
		{
			foreach(var platformCode in productPlatformCodes)
			{
				var product = m_api.GetSupportedProducts().Find((p) => p.PlatformCode == platformCode);
				if (product == null)
				{
					Debug.LogWarning(Logs.Fmt("Product with platform code: {0} isn't exists", platformCode));
				}
				else
				{
					foreach (IPurchaseHandler newHanlder in GetPurchaseHandlers())
					{
						if (CanProcess(newHanlder, product.InGameCode))
						{
							try
							{
								newHanlder.ProcessPurchase(product.InGameCode, ProcessPurchaseMode.Forced,
									() =>
									{
										Debug.Log(Logs.Fmt("Forced purchase succesfully finalized: {0}", product.PlatformCode));
									});
							}
							catch (Exception e)
							{
								Debug.LogWarning(Logs.Fmt("There is an error while process purchase handler: {0}",product.InGameCode));
								Debug.LogException(e);
							}
							break;
						}
					}
				}
			}
		}

        /// <summary>
        /// Reports a failed purchase. An unknown platform code still raises the event, with an
        /// empty product code.
        /// </summary>
        void IPurchaseManagerApi.ProcessError(string platformCode)
        {
            var platformProduct = m_api.GetSupportedProducts().Find((entry) => { return entry.PlatformCode == platformCode; });
            var inGameCode = platformProduct == null ? String.Empty : platformProduct.InGameCode;

            Debug.LogWarning(Logs.Fmt("Purchase {0}/{1} finished with error.", inGameCode, platformCode));

            GEvents.ActionEvent<PurchaseWasFinished>.Call(new PurchaseWasFinished(false, inGameCode));
        }

        /// <summary>
        /// Platform codes without a supported product are dropped. For example, platform codes
        /// ["p1","p2"] where only p1 maps to in-game "gold" give the callback ["gold"]. The
        /// finished event is raised after the callback with an empty product, matching the
        /// restore's started event.
        /// </summary>
        void IPurchaseManagerApi.ProcessFinishRestoreTransactions(string[] products)
		{
			var inGameCodes = new List<string>();
			foreach(var product in products)
			{
				var p = m_api.GetSupportedProducts().Find((entry) => { return entry.PlatformCode == product; });
				if (p != null)
				{
					inGameCodes.Add(p.InGameCode);
				}
			}

			Debug.Log(Logs.Fmt("Restored products: [{0}] / [{1}]", string.Join(";",products), string.Join(";", inGameCodes.ToArray()) ));

			if (m_restoredProductsCallback != null)
			{
				// The field is cleared before the call, so the callback runs once per restore even
				// if it throws or starts another restore.
				var restoreCallback = m_restoredProductsCallback;
				m_restoredProductsCallback = null;
				try
				{
					restoreCallback(inGameCodes.ToArray());
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
            GEvents.ActionEvent<PurchaseWasFinished>.Call(new PurchaseWasFinished(true, string.Empty));
		}

		#endregion

		#region service
		/// <summary>
		/// Scans every type exported by the available assemblies and creates one instance of each
		/// type that implements IPurchaseHandler, using its parameterless constructor. The list
		/// follows assembly and type order, and that order decides which handler wins in
		/// ProcessPurchase.
		/// </summary>
		private List<IPurchaseHandler> GetPurchaseHandlers()
		{
			if (m_purchaseHandlers == null)
			{
				m_purchaseHandlers = new List<IPurchaseHandler>();

				var assemblies = ReflectionHelper.GetAvailableAssemblies();

				foreach (Assembly assembly in assemblies)
				{
					foreach (Type type in assembly.GetExportedTypes())
					{
						if (Array.Exists(type.GetInterfaces(), (interfaceType) => { return interfaceType == typeof(IPurchaseHandler); }))
						{
							object instance = Activator.CreateInstance(type);
							m_purchaseHandlers.Add(instance as IPurchaseHandler);
						}
					}
				}
			}
			return m_purchaseHandlers;
		}

		/// <summary>
		/// Returns true as soon as one entry equals productCode. The assignment inside the
		/// condition keeps the result of the last comparison, so an empty list gives false.
		/// </summary>
		private static bool CanProcess(IPurchaseHandler handler, string productCode)
		{
			bool result = false;
			IEnumerable<string> handlerProcessedProducts = handler.GetProcessedProducts();
			foreach (string handlerProcessedProd in handlerProcessedProducts)
			{
				if (result = (productCode == handlerProcessedProd))
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// The editor uses the development implementation. On devices, only Android and iPhone
		/// players get an API, and any other platform yields null with a warning.
		/// </summary>
		private static IPurchaseApi GetApiInstance()
		{
			IPurchaseApi result = null;
			if (Application.isEditor)
			{
				result = DevmodePurchase.Instance;
			}
			else
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						result = AndroidIABPurchase.Instance;
						break;
					case RuntimePlatform.IPhonePlayer:
						result = StoreKitPurchase.Instance;
						break;
				}
			}

			if (result == null)
			{
				Debug.LogWarning(Logs.Fmt("Can't obtain purchase api for current platform: [{0}]",Application.platform));
			}

			return result;
		}

        /// <summary>
        /// The API is chosen after the base singleton setup; until OnAwake runs, m_api is null.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            m_api = GetApiInstance();
        }
		#endregion

		private Action<string[]> m_restoredProductsCallback;
	}

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Default)]
    public class PurchaseWasStarted : GEvents.ActionEvent<PurchaseWasStarted>
    {
        public PurchaseWasStarted(string product)
        {
            Product = product;
        }
        
        /// <summary>
        /// Holds the in-game code, or an empty string when the event starts a restore.
        /// </summary>
        public string Product { 
            get; 
            private set;
        }
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Default)]
    public class PurchaseWasFinished : GEvents.ActionEvent<PurchaseWasFinished>
    {
        /// <summary>
        /// Success is false only when raised from ProcessError; Product is empty for restores and
        /// for errors on unknown platform codes.
        /// </summary>
        public PurchaseWasFinished(bool success, string product)
        {
            Success = success;
            Product = product;
        }

        public bool Success
        {
            get;
            private set;
        }

        public string Product
        {
            get;
            private set;
        }
    }
}
