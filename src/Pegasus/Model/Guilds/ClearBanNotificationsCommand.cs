/*
 * Asks the player's inbox, found through Player.Ref.InboxId, to empty its guild ban notifications;
 * the player is the only declared model ref, which is what lets Player.Ref be read.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
    public class ClearBanNotificationsCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;

        public ClearBanNotificationsCommand() {}

        public ClearBanNotificationsCommand(PlayerModel player) {
            Player = new ModelRef<PlayerModel>(player);
        }

        public override void Execute(ModelCommandContext context) {
            context.PublishCommand(Player.Ref.InboxId, new ClearBanNotificationsSharedCommand());
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
