/*
 * Trusted reply sent by JoinOpenGuildSharedCommand when the guild is at capacity; it names the
 * guild and player, and its Execute changes no state.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class GuildFullCommand : TrustedCommand
	{
		public Guid GuildId;
		public ModelRef<PlayerModel> Player;

		public GuildFullCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
