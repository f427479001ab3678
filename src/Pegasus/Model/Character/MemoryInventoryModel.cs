using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// The memories the player owns that are not fitted to a character.
    /// </summary>
    public class MemoryInventoryModel : InventoryModel<MemoryModel>, IAnalyzable
    {
        /// <inheritdoc />
        public IEmitsRecords GetAnalyticsView()
        {
            return new MemoryInventoryModelAnalytics(this);
        }
    }
}
