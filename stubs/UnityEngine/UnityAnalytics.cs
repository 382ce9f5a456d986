// Stand-in for the Unity Analytics plugin: UnityAnalytics records its calls.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        public static readonly List<object[]> Calls = new List<object[]>();

        /// <summary>
        /// Only records the call and sends nothing.
        /// </summary>
        public static void Transaction(string productId, decimal amount, string currency)
        {
            Calls.Add(new object[] { "Transaction", productId, amount, currency });
        }
    }
}
