/*
 * Forwards a request to the given inbox to mark the response from one guild as processed; the work
 * happens in ProcessGuildResponseSharedCommand on the inbox model.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class ProcessGuildResponseCommand : ModelCommand
	{
		public Guid GuildId;
		public Guid InboxId;

		public ProcessGuildResponseCommand()
		{
		}

		public ProcessGuildResponseCommand(Guid guildId, Guid inboxId)
		{
			GuildId = guildId;
			InboxId = inboxId;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(InboxId, new ProcessGuildResponseSharedCommand { GuildId = GuildId });
		}
	}
}
