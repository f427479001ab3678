/*
 * Forwards a chat broker id to the guild's shared model by publishing SetGuildChatSharedCommand to
 * it.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class SetGuildChatCommand : ModelCommand
	{
		public Guid GuildId;
		public Guid ChatBrokerId;
		public SetGuildChatCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(GuildId, new SetGuildChatSharedCommand{ChatBrokerId = ChatBrokerId});
		}
	}
}
