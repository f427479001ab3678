/*
 * Records permanent guild kicks as bans on the player, then publishes a shared command to the
 * player's inbox model carrying the same kick list.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class ConsumeGuildKicksCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public List<InboxModel.GuildKick> KickedFromGuilds;

        public ConsumeGuildKicksCommand() {}

        public ConsumeGuildKicksCommand(PlayerModel player, List<InboxModel.GuildKick> kickedFromGuilds) {
            Player = new ModelRef<PlayerModel>(player);
            KickedFromGuilds = kickedFromGuilds;
        }

        public override void Execute(ModelCommandContext context) {
            foreach(InboxModel.GuildKick kick in KickedFromGuilds) {
                // Non-permanent kicks add no ban but are still passed on to the inbox below.
                if(kick.Permanent) {
                    Player.Ref.BannedFromGuilds.Add(kick.GuildId);
                }
            }
            context.PublishCommand(Player.Ref.InboxId, new ConsumeGuildKicksSharedCommand(KickedFromGuilds));
        }

        /// <summary>
        /// Declares Player as the one model this command touches.
        /// </summary>
        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
