/*
 * Publishes a subscribe request, stamped with the current context time, to the guild's shared
 * model identified by GuildId.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
	public class SubscribeGuildChatCommand : ModelCommand
	{
		public Guid GuildId;

		public SubscribeGuildChatCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(GuildId, new SubscribeGuildChatSharedCommand
			{
				Time = context.Time,
			});
		}
	}
}
