/*
 * Trusted reply from RequestJoinGuildSharedCommand when the guild is full; it publishes a negative
 * guild response to the requester's inbox with the original request and the current time.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RequestJoinFailedCommand : TrustedCommand
	{
		public Guid GuildId;
		public Guid InboxId;
		public PendingGuildJoinRequest Request;

		public RequestJoinFailedCommand()
		{
		}

		public RequestJoinFailedCommand(Guid guildId, Guid inboxId, PendingGuildJoinRequest request)
		{
			GuildId = guildId;
			InboxId = inboxId;
			Request = request;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(InboxId, new AddGuildResponseSharedCommand(GuildId, false, context.Time, Request));
		}
	}
}
