/*
 * Rejects a guild invitation in two parts: the guild drops the pending invite and announces it,
 * and the player's inbox removes the invitation notification for that guild.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RejectGuildInvitationCommand : ModelCommand
	{
		public Guid GuildId;
		public Guid InboxId;

		public RejectGuildInvitationCommand()
		{
		}

		public RejectGuildInvitationCommand(Guid guildId, Guid inboxId)
		{
			GuildId = guildId;
			InboxId = inboxId;
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(GuildId, new RejectGuildInvitationSharedCommand{ Time = context.Time });
			context.PublishCommand(InboxId, new RemoveGuildInvitationNotificationSharedCommand{ GuildId = GuildId});
		}
	}
}
