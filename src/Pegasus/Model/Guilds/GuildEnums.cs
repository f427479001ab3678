/*
 * Guild rank, join policy, purpose and rank-gated actions, with implicit values counting up from
 * 0.
 */
namespace Pegasus.Model.Guilds
{
    /// <summary>
    /// Declared from None at 0 to Leader at 5, so numeric comparison follows the declared rank
    /// order.
    /// </summary>
    public enum GuildRank
    {
        None,
        Member,
        Officer,
        Elder,
        CoLeader,
        Leader
    }

    public enum GuildJoinType
    {
        None,
        Open,
        RequestOnly,
        InviteOnly
    }

    public enum GuildPurpose
    {
        None,
        Casual,
        Competitive,
        HardCore
    }

    public enum GuildRankAction
    {
        Promote,
        Demote,
        Kick,
        Ban,
        EditGuild,
        ToggleOpen,
        Accept,
        InviteClosed,
        InviteOpen,
        SetLocation
    }
}
