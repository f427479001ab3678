/*
 * System message kinds numbered from None at 0 to NewLeader at 15. PlayerGotCharacter at 13 is the
 * only one not about guild membership or rank.
 */
using Pegasus.Model.Guilds;

namespace Pegasus.Model
{
    public enum SystemMessageType
    {
        None = 0,
        PlayerJoinedGuild = 1,
        JoinInvitationCanceled = 2,
        RequestToJoinCanceled = 3,
        GuildInfoWasEdited = 4,
        PlayerInvitedToGuild = 5,
        PlayerKickedFromTheGuild = 6,
        PlayerBannedFromTheGuild = 7,
        PlayerLeftTheGuild = 8,
        PlayerPromoted = 9,
        PlayerDemoted = 10,
        PlayerRejectedInvite = 11,
        RequestRejected = 12,
        PlayerGotCharacter = 13,
        PlayerRequestedToJoin = 14,
        NewLeader = 15,
    }
}
