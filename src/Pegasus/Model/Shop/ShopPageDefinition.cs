using System;
using System.Collections.Generic;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// One page of the shop; PrefabId names the page prefab and OrderNumber its place in the tabs.
    /// </summary>
    [Serializable]
    public class ShopPageDefinition
    {
        public string ShopPageDefinitionId;
        public string PrefabId;
        public int OrderNumber;
        public List<ShopProductDefinition> ShopProducts = new List<ShopProductDefinition>();
    }
}
