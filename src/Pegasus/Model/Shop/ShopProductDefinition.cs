using System;
using System.Collections.Generic;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// One product: when it is on sale (StartTime..EndTime, milliseconds; an EndTime of 0 means
    /// no end), how often it can be bought again (ReoccurenceTimeSeconds; 0 means no limit in
    /// time) and the purchase steps it runs through, one per purchase. Position and size place its
    /// tile on the page.
    /// </summary>
    [Serializable]
    public class ShopProductDefinition
    {
        public string ShopProductDefinitionId;
        public string PrefabId;
        public bool DirectBuy;
        public bool ShowTimer;
        public bool ShowSoldOutTimer;
        public long StartTime;
        public long EndTime;
        public int ReoccurenceTimeSeconds;
        public List<PurchaseStep> PurchaseSteps = new List<PurchaseStep>();
        public float PositionX;
        public float PositionY;
        public float SizeX;
        public float SizeY;
    }
}
