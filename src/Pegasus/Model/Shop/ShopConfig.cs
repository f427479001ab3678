using System;
using System.Collections.Generic;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// The shop's content (content type "ShopConfig"): its pages and the products on them.
    /// </summary>
    [Serializable]
    public class ShopConfig
    {
        public List<ShopPageDefinition> ShopPages = new List<ShopPageDefinition>();

        /// <summary>
        /// Searches every page; null when no page lists the product.
        /// </summary>
        public ShopProductDefinition GetProductById(string productId)
        {
            for (int i = 0; i < ShopPages.Count; i++)
            {
                ShopProductDefinition product = ShopPages[i].ShopProducts.Find(p => p.ShopProductDefinitionId == productId);
                if (product != null)
                {
                    return product;
                }
            }

            return null;
        }
    }
}
