using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// The player's purchase state for each shop product; RefreshShopCommand keeps the items in
    /// step with ShopConfig.
    /// </summary>
    public class ShopModel : Brivatec.Sdk.Model
    {
        public List<ShopItemModel> Items = new List<ShopItemModel>();

        /// <summary>
        /// Null when the product has no item yet.
        /// </summary>
        public ShopItemModel GetItemById(string productId)
        {
            return Items.Find(item => item.Id == productId);
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            return Items.ToArray();
        }
    }
}
