/*
 * Declares the discoverable record registered as "PlayerStatistics", which holds a single kill
 * count.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;

namespace Pegasus.Model.Discovery
{
    [DiscoverableAttribute ("PlayerStatistics")]
    public class PlayerStatisticsDiscovery : IDiscoverable
    {
        public int Kills;
    }
}
