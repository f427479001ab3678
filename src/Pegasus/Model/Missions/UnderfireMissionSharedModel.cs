/*
 * Shared state of one underfire mission that several players see: owner, participants, watchers,
 * optional support missions and timing. Support missions shorten the run, because each participant
 * with a support mission set subtracts that mission's time reduction from Duration.
 * GetCurrentDuration computes this, and both TimeRemaining and CreateDiscovery use it.
 * CreateDiscovery copies the current counts and limits into a discovery record so the mission can
 * be listed to other players.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Discovery;

namespace Pegasus.Model.Missions
{
    public class UnderfireMissionSharedModel : SharedModel
    {
        /// <summary>
        /// Written into every discovery record this model creates.
        /// </summary>
        public const string BUCKET_ID = "String_Ged_Bucket";

        public Guid ModelId { get; set; }
        public Guid OwnerId { get; set; }

        public bool IsStarted { get; set; }
        public bool IsCompleted { get; set; }

        public List<Participant> Participants { get; set; }
        public List<WatchingPlayer> Watchers { get; set; }
        public List<SupportMission> SupportMissions { get; set; }

        public int MaxParticipants { get; set; }

        public long StartTime { get; set; }
        public long Duration { get; set; }

        public int RarityMin { get; set; }

        public int PositionX { get; set; }
        public int PositionY { get; set; }

        public int ViewSlotsForGuildMembers { get; set; }
        /// <summary>
        /// Cap on watchers, enforced by the start-watching shared command and reported as
        /// WatchersMax.
        /// </summary>
        public int ViewSlotsForOthers { get; set; }

        public bool SupportCalled { get; set; }

        public long TimeReductionPerSupporter;

        public int AlignmentId { get; set; }

        public RandomModel Random;

        public RewardEntry Rewards { get; set; }

        public class Participant
        {
            public Guid PlayerId;
            public string PlayerName;
            public List<long> Characters;
            public List<string> CharacterIds;
            public List<int> CharacterLevels;
            public List<int> CharacterRaritys;
            /// <summary>
            /// A 1-based index into SupportMissions. 0 or less means no support mission.
            /// </summary>
            public int SupportMission;
            public bool RewardsCollected;
        }

        public class WatchingPlayer
        {
            public Guid PlayerId;
            public int PositionX;
            public int PositionY;
            public bool PositionSetted;
        }

        public class SupportMission
        {
            public string MissionId;
            public int Slots;

            // Requirements
            public int TeamSize;
            public int AlignmentRequirement;
            public int MinimumRarityRequirement;
            public string RequiredCharacterId;

            // Rewards
            public long TimeReductionPerParticipant;
            public RewardEntry Rewards;
        }

        /// <summary>
        /// The only constructor takes just the seed. Participants, Watchers and SupportMissions are
        /// not created here and must be set before CreateDiscovery, GetCurrentDuration,
        /// TimeRemaining or IsJoined iterate them.
        /// </summary>
        public UnderfireMissionSharedModel(int randomSeed)
        {
            Random = new RandomModel(randomSeed);
        }

        public UnderfireMissionDiscovery CreateDiscovery(Guid id)
        {
            var discovery = new UnderfireMissionDiscovery();
            discovery.ModelId = id;
            discovery.CreatorPlayerId = OwnerId;
            discovery.Participants = Participants.Count;
            discovery.ParticipantsMax = MaxParticipants;
            discovery.StartTime = StartTime;
            // Reports the duration already shortened by support missions, not the base Duration.
            discovery.Duration = GetCurrentDuration();
            discovery.Watchers = Watchers.Count;
            // Reports only the slots for others. ViewSlotsForGuildMembers is not included.
            discovery.WatchersMax = ViewSlotsForOthers;
            discovery.SupportCalled = SupportCalled;
            discovery.BucketId = BUCKET_ID;

            return discovery;
        }

        public long GetCurrentDuration()
        {
            // For example, a Duration of 3,600,000 with two participants on a support mission that
            // reduces 600,000 each gives 2,400,000.
            long duration = 0;
            foreach (var participant in Participants)
            {
                if(participant.SupportMission > 0)
                {
                    // The index shifts by one because 0 marks no support mission.
                    duration += SupportMissions[participant.SupportMission - 1].TimeReductionPerParticipant;
                }
            }
            return Duration - duration;
        }

        public long TimeRemaining(long now)
        {
            // Clamped at 0 once the shortened end time has passed.
            return Math.Max(StartTime + GetCurrentDuration() - now, 0);
        }

        /// <summary>
        /// Linear scan of the participants, matching the given id against PlayerId.
        /// </summary>
        internal bool IsJoined(Guid publicId)
        {
            foreach (var p in Participants)
            {
                if (p.PlayerId == publicId) return true;
            }
            return false;
        }
    }
}
