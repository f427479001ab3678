using System;
using System.Collections.Generic;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// The price of one purchase of a product and the gacha boxes it pulls. A CurrencyType of Iap
    /// is a real-money price, charged by the app store rather than the cashier.
    /// </summary>
    [Serializable]
    public class PurchaseStep
    {
        public int Cost;
        public CurrencyType CurrencyType;
        public List<PurchaseBox> Boxes = new List<PurchaseBox>();
    }
}
