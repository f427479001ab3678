/*
 * Inventory item for an xp item, where Id, also returned by GetId, is matched against the
 * XpItemsList content rows.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using UnityEngine;

namespace Pegasus.Model.Character
{
    public class XpItemModel : Brivatec.Sdk.Model, IInventoryItem, IAnalyzable
    {
        public string Id;

        public string GetId()
        {
            return Id;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new XpItemModelAnalytics(this);
        }
    }
}
