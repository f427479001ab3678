/*
 * Represents one placed evidence item: its map location id and the reward entry id pulled for it,
 * exposed through an analytics view.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model
{
    public class EvidenceItemModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public string MapLocationId;
        public long RewardEntryId;

        public IEmitsRecords GetAnalyticsView()
        {
            return new EvidenceItemModelAnalytics(this);
        }
    }
}
