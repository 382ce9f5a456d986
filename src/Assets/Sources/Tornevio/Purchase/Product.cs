/*
 * Abstract product and catalog types: subclasses supply the platform code, description, formatted
 * price and the product array, while the in-game code can only be set from subclasses through
 * SetInGameCode.
 */
using System;

namespace Tornevio.Purchase
{
    [Serializable]
    public abstract class Product
    {
        public string InGameCode { get; private set; }

        protected void SetInGameCode(string code)
        {
            InGameCode = code;
        }

        public abstract string PlatformCode { get; }
        public abstract string Description { get; }
        public abstract string FormattedPrice { get; }
    }

    [Serializable]
    public abstract class ProductsCatalog
    {
        public abstract Product[] Products { get; }

        /// <summary>
        /// Throws when no product has the code, whereas the in-game lookup below returns null; if
        /// codes repeat, the first match wins.
        /// </summary>
        public Product GetProductByPlatformCode(string platformCode)
        {
            var product = Array.Find(Products, p => p.PlatformCode == platformCode);
            if (product == null)
            {
                throw new ArgumentException(Logs.Fmt("Product ({0}) isn't in the catalog", platformCode));
            }
            return product;
        }

        public Product FindProductByInGameCode(string inGameCode)
        {
            return Array.Find(Products, p => p.InGameCode == inGameCode);
        }
    }
}
