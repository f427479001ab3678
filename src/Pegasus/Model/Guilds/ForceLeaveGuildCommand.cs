/*
 * Clears the player's guild membership on their own model and, when a guild id was given, unloads
 * that guild's shared model; with Guid.Empty nothing is unloaded.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class ForceLeaveGuildCommand : ModelCommand
	{
		public Guid GuildId;
		public ModelRef<PlayerModel> Player;

		public ForceLeaveGuildCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			Player.Ref.GuildId = Guid.Empty;
			if(GuildId != Guid.Empty)
			{
				context.UnloadSharedModel(GuildId);
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
