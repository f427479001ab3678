/*
 * Defines the discoverable record registered under the name "Guild". It is a flat set of public
 * fields describing one guild: identity, badge, join rules, member ranks and overall and weekly
 * stats.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Discovery
{
    [DiscoverableAttribute ("Guild")]
    public class GuildDiscovery : IDiscoverable
    {
        public string Name;
        public string SearchSimplifiedName;
        public string Description;
        public int IdNumber;
        public int Level;
        public int DonationAmount;

        public int BadgeIconId;
        public int BadgeColorId;
        public int BadgeStyleId;

        public GuildPurpose Purpose;
        public GuildJoinType JoinType;
        public int LevelRequirement;
        public int MemberCount;
        /// <summary>
        /// Maps a member Guid to that member's GuildRank. The field has no initializer, so it is
        /// null until something assigns it.
        /// </summary>
        public Dictionary<Guid, GuildRank> MemberRanks;
        public Guid GuildId;

        public int StatsWon;
        public int StatsLost;
        public int StatsWeeklyBattles;
        public int StatsWeeklyFunding;
        public int StatsWeeklyChallenge;
        public int StatsPreviousChallenge;
    }
}
