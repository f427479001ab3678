/*
 * Defines the discoverable record registered as "PlayerDataInfo", a flat summary of one player. It
 * holds linked ids (guild, inbox, statistics), name and level, the leader character, last location
 * and online times, cell membership, a block of integer counters and several free-form strings.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;

namespace Pegasus.Model.Discovery
{
    [DiscoverableAttribute ("PlayerDataInfo")]
    public class PlayerDataInfoDiscovery : IDiscoverable
    {
        public Guid PlayerId;
        public Guid GuildId;
        public Guid InboxId;
        public string PlayerName;
        public int PlayerLevel;
        /// <summary>
        /// Holds character ids as plain strings. The list has no initializer, so it is null until
        /// something assigns it.
        /// </summary>
        public List<string> PlayerCharacters;
        public string LeaderCharacterId;
        public int LeaderCharacterLevel;
        public int LeaderCharacterRarity;
        public string LastLocationId;
        public long LastLocationEnterTime;
        public long LastOnlineTime;
        public Guid PlayerStatisticsId;
        public string BucketId;
        public int GuildDonations;

        public string Cell;
        public string CellAbbrev;
        public int CellID;
        public int CellMembership;

        public int VIPLevel;
        public string PlayerTitle;
        public string Morality;
        public string CellTitle;

        /// <summary>
        /// The int counters from here through CellsJoined are stored as given; this type applies no
        /// bounds or validation.
        /// </summary>
        public int SCaseFiles;
        public int SSuspectRetirements;
        public int SEnemiesKilled;
        public int SFightsWon;
        public int SMemoriesCollect;
        public int SSMemoriesCol;
        public int STotalXP;
        public int SCharFound;
        public int STotalCharLevel;
        public int SPromotions;
        public int SInvestMo;
        public int SHiddenEnc;
        public int SEvidenceFound;
        public int SSpecialEvid;
        public int STimeSpentGa;
        public int STimeSpentBat;
        public int CellsJoined;

        public string Physical;
        public string Mental;
        /// <summary>
        /// InceptDate is kept as a string, not a date type, so any parsing of it happens outside
        /// this class.
        /// </summary>
        public string InceptDate;

        public string ModelNo;
    }
}
