/*
 * Player-side start of a guild invite. It loads and copies the rank permission table from content,
 * then publishes InviteToGuildSharedCommand to the player's own guild with the target's id and
 * inbox id, the invite id, and the command time as invite time.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;
using System.Collections.Generic;

namespace Pegasus.Model.Guilds
{

    public class InviteToGuildCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;

        public Guid TargetId;
        public Guid TargetInboxId;
        public Guid InviteId;

        public InviteToGuildCommand() {}

        public InviteToGuildCommand(Guid targetId, Guid targetInboxId, PlayerModel player, Guid inviteId) {
            Player = new ModelRef<PlayerModel>(player);
            TargetId = targetId;
            TargetInboxId = targetInboxId;
            InviteId = inviteId;
        }

        public override void Execute(ModelCommandContext context) {
            // The guild checks the sender's right to invite against this copied table.
            List<GuildRanksCopy> ranks = GuildModel.GetGuildRanksCopy(context.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList"));

            context.PublishCommand(Player.Ref.GuildId, new InviteToGuildSharedCommand {
                TargetId = TargetId,
                TargetInboxId = TargetInboxId,

                GuildRanks = ranks,
                InviteId = InviteId,
                InviteTime = context.Time
            });
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
