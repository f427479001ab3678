/*
 * Per-player inbox shared model holding guild responses, invitations keyed by guild id, kick and
 * ban notifications, and kick records. Only the player whose id equals OwnerId is authorized to
 * use it.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class InboxModel : SharedModel
    {
        public Guid OwnerId;
        public List<GuildResponse> GuildResponses = new List<GuildResponse>();
        public Dictionary<Guid, PendingGuildInvite> GuildInvitations = new Dictionary<Guid, PendingGuildInvite>();
        public List<KickNotification> GuildKickNotifications = new List<KickNotification>();
        public List<BanNotification> GuildBanNotifications = new List<BanNotification>();
        public List<GuildKick> GuildKicks = new List<GuildKick>();

        public InboxModel() {}
        
        public override bool Authorize(Guid playerId) {
            return playerId == OwnerId;
        }

        /// <summary>
        /// Answer to a join request: the original request, whether it was accepted, and a Processed
        /// flag.
        /// </summary>
        public class GuildResponse
        {
            public long Time;
            public Guid GuildId;
            public PendingGuildJoinRequest Request;
            public bool Accepted;
            public bool Processed;
        }

        public class KickNotification
        {
            public long Time;
            public Guid GuildId;
        }

        public class BanNotification
        {
            public long Time;
            public Guid GuildId;
        }

        public class GuildKick
        {
            public Guid GuildId;
            public bool Permanent;
        }

    }
}
