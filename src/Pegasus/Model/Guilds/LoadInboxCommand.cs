/*
 * Makes the player's inbox available: a player with an empty inbox id gets a new InboxModel owned
 * by the context's PublicId, otherwise the existing inbox is loaded by id.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class LoadInboxCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;

		public LoadInboxCommand()
		{
		}

		public LoadInboxCommand(PlayerModel player)
		{
			Player = new ModelRef<PlayerModel>(player);
		}

		public override void Execute(ModelCommandContext context)
		{
			if(Player.Ref.InboxId == Guid.Empty)
			{
				context.CreateSharedModel(new InboxModel { OwnerId = context.PublicId });
			}
			else
			{
				context.LoadSharedModel(Player.Ref.InboxId);
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
