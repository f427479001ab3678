/*
 * Declares the discoverable record registered as "Leaderboard", which holds a leaderboard's name
 * and Guid.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;

namespace Pegasus.Model.Discovery
{
    [DiscoverableAttribute ("Leaderboard")]
    public class LeaderboardDiscovery : IDiscoverable
    {
        public string LeaderboardName;
        public Guid LeaderboardId;
    }
}
