/*
 * Writes an inbox id onto the referenced player model. The parameterless constructor leaves Player
 * null, so Player must be set before Execute runs.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
	public class SetInboxCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid InboxId;

		public SetInboxCommand()
		{
		}

		public SetInboxCommand(PlayerModel player, Guid inboxId)
		{
			Player = new ModelRef<PlayerModel>(player);
			InboxId = inboxId;
		}

		public override void Execute(ModelCommandContext context)
		{
			Player.Ref.InboxId = InboxId;
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[1] { Player };
		}
	}
}
