/*
 * Asks the player's inbox, found through Player.Ref.InboxId, to empty its guild kick
 * notifications; the player is the only declared model ref, which is what lets Player.Ref be read.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
    public class ClearKickNotificationsCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;

        public ClearKickNotificationsCommand() {}

        public ClearKickNotificationsCommand(PlayerModel player) {
            Player = new ModelRef<PlayerModel>(player);
        }

        public override void Execute(ModelCommandContext context) {
            context.PublishCommand(Player.Ref.InboxId, new ClearKickNotificationsSharedCommand());
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
