/*
 * Contracts for game handlers, which name the in-game products they process and take each purchase
 * with a mode and a finalize callback, and for a manager API keyed by platform codes.
 */
using System;
using System.Collections.Generic;

namespace Tornevio.Purchase
{
    public enum ProcessPurchaseMode
    {
        Generic,
        Forced,
        /// <summary>
        /// An alias that equals Generic, so the two cannot be told apart at run time.
        /// </summary>
        Purchasing = Generic,
    }

    public interface IPurchaseHandler
    {
        IEnumerable<string> GetProcessedProducts();
        void ProcessPurchase(string inGameProduct, ProcessPurchaseMode mode, Action finalizeTransaction);
    }

    public interface IPurchaseManagerApi
    {
        void ProcessPurchase(string platformCode, Action finalizeTransaction);
        void ForceExistingPurchases(string[] productPlatformCodes);
        void ProcessError(string platformCode);
        void ProcessFinishRestoreTransactions(string[] products);
    }
}
