using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// A stack of one evolution material (EvolutionMaterialsList Id) at one rarity.
    /// </summary>
    public class EvolutionMaterialModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public string Id;
        public int Rarity;
        public int Amount;

        public IEmitsRecords GetAnalyticsView()
        {
            return new EvolutionMaterialModelAnalytics(this);
        }
    }
}
