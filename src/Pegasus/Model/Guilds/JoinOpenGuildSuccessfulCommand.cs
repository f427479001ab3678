/*
 * Applies a confirmed open-guild join to the player's own model: sets GuildId to the joined guild
 * and clears all pending join requests.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class JoinOpenGuildSuccessfulCommand : TrustedCommand
	{
		public Guid GuildId;
		public ModelRef<PlayerModel> Player;

		public JoinOpenGuildSuccessfulCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			Player.Ref.GuildId = GuildId;
			Player.Ref.GuildJoinRequests.Clear();
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
