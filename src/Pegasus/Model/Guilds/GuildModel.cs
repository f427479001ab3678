/*
 * Holds a guild's shared state: members mapped to ranks, profile and badge fields, join settings,
 * donations, and pending join requests and invites keyed by player id. Shared commands ask it
 * about membership and permissions; IsActionAllowed and IsEditActionAllowed look up the actor's
 * rank in a GuildRanksCopy list built by GetGuildRanksCopy from content. Membership changes go
 * through AddMember and RemoveMember, which hands leadership on when a leader leaves.
 * CreateDiscovery flattens the guild into a discovery record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class PendingGuildJoinRequest
    {
        public Guid RequestId;
        public long Time;
    }

    /// <summary>
    /// Stored in a guild's PendingInvites keyed by the invited player, and in an inbox's
    /// GuildInvitations keyed by guild id.
    /// </summary>
    public class PendingGuildInvite
    {
        public Guid InviteId;
        public Guid InvitorId;
        public long Time;
    }

    /// <summary>
    /// Plain copy of one rank's permission row. Id is compared with a GuildRank's ToString name, so
    /// only rows named after enum members can match.
    /// </summary>
    public class GuildRanksCopy 
    {
        public string Id { get; set; }
        public bool Promote { get; set; }
        public bool Demote { get; set; }
        public bool Kick { get; set; }
        public bool Ban { get; set; }
        public bool EditGuild { get; set; }
        public bool ToggleOpen { get; set; }
        public bool Accept { get; set; }
        public bool SendInvitationClosed { get; set; }
        public bool SendInvitationOpen { get; set; }
    }

    public class GuildModel : SharedModel
    {
        public Dictionary<Guid, GuildRank> Members = new Dictionary<Guid, GuildRank>();

        public string Name;
        public string Description;
        public int IdNumber;
        public int Level;

        public Dictionary<Guid, int> Donations = new Dictionary<Guid, int>();
        public int DonationAmount;
        public Guid ChatBrokerId = Guid.Empty;

        public int BadgeIconId;
        public int BadgeColorId;
        public int BadgeStyleId;

        //Creation Restrictions
        public GuildPurpose Purpose;
        public GuildJoinType JoinType;
        public int LevelRequirement;

        //Pending request to join
        public Dictionary<Guid, PendingGuildJoinRequest> PendingRequests = new Dictionary<Guid, PendingGuildJoinRequest>();

        //Pending invites
        public Dictionary<Guid, PendingGuildInvite> PendingInvites = new Dictionary<Guid, PendingGuildInvite>();

        public GuildModel() {}

        /// <summary>
        /// Members always pass, and while JoinType is Open every player does.
        /// </summary>
        public override bool Authorize(Guid playerId) {
            return HasMember(playerId) || JoinType == GuildJoinType.Open;
        }

        /// <summary>
        /// Leaders pass every action. Others need a row for their rank with the action's flag set.
        /// For Promote, Demote, Kick and Ban, the actor's rank value must also be strictly above
        /// the target's, so equal ranks cannot act on each other. Accept and both invite kinds
        /// ignore the target. A non-member actor has rank None, and actions not listed here return
        /// false.
        /// </summary>
        public bool IsActionAllowed(Guid actor, Guid target, GuildRankAction action, List<GuildRanksCopy> guildRanks) {
            if(IsLeader(actor)) {
                return true;
            }

            // SingleOrDefault gives null when no row matches and throws if two rows share an Id.
            GuildRanksCopy record = guildRanks.SingleOrDefault(a => a.Id == GetRank(actor).ToString());

            if(record == null) {
                return false;
            }

            switch(action) {
                case GuildRankAction.Promote:
                    if(record.Promote) {
                        return GetRank(actor) > GetRank(target);
                    }
                    break;

                case GuildRankAction.Demote:
                    if(record.Demote) {
                        return GetRank(actor) > GetRank(target);
                    }
                    break;

                case GuildRankAction.Kick:
                    if(record.Kick) {
                        return GetRank(actor) > GetRank(target);
                    }
                    break;

                case GuildRankAction.Ban:
                    if(record.Ban) {
                        return GetRank(actor) > GetRank(target);
                    }
                    break;

                case GuildRankAction.Accept:
                    if(record.Accept) {
                        return true;
                    }
                    break;

                case GuildRankAction.InviteClosed:
                    if(record.SendInvitationClosed) {
                        return true;
                    }
                    break;

                case GuildRankAction.InviteOpen:
                    if(record.SendInvitationOpen) {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Checks guild-wide actions that have no target. It returns the EditGuild or ToggleOpen
        /// flag of the actor's row, and false for any other action or when no row matches. Leaders
        /// get no bypass.
        /// </summary>
        public bool IsEditActionAllowed(Guid actor, GuildRankAction action, List<GuildRanksCopy> guildRanks) {
            GuildRanksCopy record = guildRanks.SingleOrDefault(a => a.Id == GetRank(actor).ToString());
            if(record == null) {
                return false;
            }

            switch(action) {
                case GuildRankAction.EditGuild:
                    return record.EditGuild;
                case GuildRankAction.ToggleOpen:
                    return record.ToggleOpen;
            }
            return false;
        }

        /// <summary>
        /// Non-members get GuildRank.None, so permission checks can treat outsiders as a rank.
        /// </summary>
        public GuildRank GetRank(Guid id) {
            if(Members.ContainsKey(id)) {
                return Members[id];
            } else {
                return GuildRank.None;
            }
        }

        /// <summary>
        /// Unknown ids are ignored, never added.
        /// </summary>
        public void SetRank(Guid id, GuildRank rank) {
            if(Members.ContainsKey(id)) {
                Members[id] = rank;
            }
        }

        /// <summary>
        /// SearchSimplifiedName lowercases Name and keeps only letters and digits; for example
        /// "Night Owls-7!" becomes "nightowls7".
        /// </summary>
        public Pegasus.Model.Discovery.GuildDiscovery CreateDiscovery(Guid id) {
            return new Pegasus.Model.Discovery.GuildDiscovery {
                GuildId = id,
                Name = Name,
                SearchSimplifiedName = new string(Name.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray()),
                IdNumber = IdNumber,
                Description = Description,
                MemberCount = Members.Count,
                MemberRanks = Members,

                BadgeIconId = BadgeIconId,
                BadgeColorId = BadgeColorId,
                BadgeStyleId = BadgeStyleId,

                LevelRequirement = LevelRequirement,
                Purpose = Purpose,
                JoinType = JoinType,
                Level = Level,
                DonationAmount = DonationAmount
            };
        }

        /// <summary>
        /// An existing member keeps its current rank; SetRank is what changes it.
        /// </summary>
        public void AddMember(Guid id, GuildRank rank) {
            if(!Members.Keys.Contains(id)) {
                Members.Add(id, rank);
            }
        }

        /// <summary>
        /// Removing a non-member does nothing. If the removed player was Leader and others remain,
        /// the remaining member with the highest rank value becomes Leader.
        /// </summary>
        public void RemoveMember(Guid id) {
            if(!HasMember(id)) {
                return;
            }

            bool isLeader = IsLeader(id);
            Members.Remove(id);

            if(isLeader && Members.Count > 0) {
                int maxRank = 0;
                Guid idOfMaxRank = Guid.Empty;

                foreach(Guid player in Members.Keys) {
                    GuildRank r = Members[player];
                    // The comparison is strict and starts from 0, so only ranks with a value above
                    // 0 can win, and on a tie the member enumerated first is kept.
                    if((int)r > maxRank) {
                        maxRank =(int)r;
                        idOfMaxRank = player;
                    }
                }
                Members[idOfMaxRank] = GuildRank.Leader;
            }
        }

        public bool HasMember(Guid id) {
            return Members.Keys.Contains(id);
        }

        public bool IsLeader(Guid id) {
            if(!Members.Keys.Contains(id)) {
                return false;
            }
            return Members[id] == GuildRank.Leader;
        }

        /// <summary>
        /// The first request per player is kept, and later ones from that player are dropped.
        /// </summary>
        public void AddJoinRequest(Guid playerId, PendingGuildJoinRequest request) {
            if(PendingRequests == null) {
                PendingRequests = new Dictionary<Guid, PendingGuildJoinRequest>();
            }
            if(!PendingRequests.ContainsKey(playerId)) {
                PendingRequests.Add(playerId, request);
            }
        }

        /// <summary>
        /// Returns true only if a pending request for the player was actually removed.
        /// </summary>
        public bool RemoveJoinRequest(Guid playerId) {
            if(PendingRequests == null) {
                return false;
            }

            var result = PendingRequests.Remove(playerId);
            return result;
        }

        /// <summary>
        /// Copies each content row's flags into a new GuildRanksCopy, keeping the order of the
        /// rows.
        /// </summary>
        public static List<GuildRanksCopy> GetGuildRanksCopy(List<GuildRanks> ranks) {
            List<GuildRanksCopy> result = new List<GuildRanksCopy>();

            for(int i = 0; i < ranks.Count; i++) {
                GuildRanks rank = ranks[i];
                GuildRanksCopy ranksCopy = new GuildRanksCopy {
                    Id = rank.Id,
                    Promote = rank.Promote,
                    Demote = rank.Demote,
                    Kick = rank.Kick,
                    Ban = rank.Ban,
                    EditGuild = rank.EditGuild,
                    ToggleOpen = rank.ToggleOpen,
                    Accept = rank.Accept,
                    SendInvitationClosed = rank.SendInvitationClosed,
                    SendInvitationOpen = rank.SendInvitationOpen
                };
                result.Add(ranksCopy);
            }
            return result;
        }
    }

}
