/*
 * Starts a voluntary leave by publishing LeaveGuildSharedCommand, stamped with the context time,
 * to the player's current guild; the player's GuildId is cleared later by
 * LeaveGuildSuccessfulCommand.
 */
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class LeaveGuildCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;

		public LeaveGuildCommand()
		{
		}

		public LeaveGuildCommand(PlayerModel player)
		{
			Player = new ModelRef<PlayerModel>(player);
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(Player.Ref.GuildId, new LeaveGuildSharedCommand{ Player = Player, Time = context.Time});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
