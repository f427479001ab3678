/*
 * Rejects a player's request to join a guild: the guild drops the pending request and announces
 * it, and the requester's inbox receives a negative guild response carrying the original request
 * and the current time.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RejectJoinRequestCommand : ModelCommand
	{
		public Guid PlayerId;
		public Guid GuildId;
		public Guid InboxId;
		public PendingGuildJoinRequest Request;

		public RejectJoinRequestCommand()
		{
		}

		public RejectJoinRequestCommand(Guid playerId, Guid guildId, Guid inboxId, PendingGuildJoinRequest request)
		{
			PlayerId = playerId;
			GuildId = guildId;
			InboxId = inboxId;
			Request = request;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(GuildId, new RejectJoinRequestSharedCommand { PlayerId = PlayerId, Time = context.Time});
			// The response is built with false as its second argument, the same form
			// RequestJoinFailedCommand sends when a guild is full.
			context.PublishCommand(InboxId, new AddGuildResponseSharedCommand(GuildId, false, context.Time, Request));
		}
	}
}
