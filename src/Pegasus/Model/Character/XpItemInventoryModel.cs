/*
 * Inventory of xp item models that can supply an analytics view built around itself.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Extensions;

namespace Pegasus.Model.Character
{
    public class XpItemInventoryModel : InventoryModel<XpItemModel>, IAnalyzable
    {
        /// <inheritdoc />
        public IEmitsRecords GetAnalyticsView()
        {
            return new XpItemInventoryModelAnalytics(this);
        }
    }
}
