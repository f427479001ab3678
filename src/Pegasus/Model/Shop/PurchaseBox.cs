using System;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// One gacha box a purchase step pulls, and how many times.
    /// </summary>
    [Serializable]
    public class PurchaseBox
    {
        public string GachaBoxId;
        public int AmountOfPulls;
    }
}
