/*
 * Withdraws a player's join request to a guild. The request is dropped from the player's own
 * GuildJoinRequests, and only when the player withdrew it themselves is a
 * CancelRequestJoinGuildSharedCommand published to the guild's shared model, stamped with the
 * command time.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class CancelRequestJoinGuildCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public Guid GuildId;
        public bool PlayerCancelled;

        public CancelRequestJoinGuildCommand() {}

        public CancelRequestJoinGuildCommand(PlayerModel player, Guid guildId, bool playerCancelled) {
            Player = new ModelRef<PlayerModel>(player);
            GuildId = guildId;
            PlayerCancelled = playerCancelled;
        }

        public override void Execute(ModelCommandContext context) {
            if(Player.Ref.GuildJoinRequests != null) {
                Player.Ref.GuildJoinRequests.Remove(GuildId);
            }

            // When PlayerCancelled is false, only the player's local record is cleared and the
            // guild is not told.
            if(PlayerCancelled) {
                context.PublishCommand(GuildId, new CancelRequestJoinGuildSharedCommand {
                    Player = Player,
                    Time = context.Time
                });          
            }
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
