/*
 * Finishes a successful kick by writing two records to the target's inbox, the kick entry and a
 * timestamped notification, then posting a system message to the guild chat. It declares no model
 * refs and only publishes.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class KickSuccesfulCommand : TrustedCommand
	{
		public Guid TargetInboxId;
		public Guid TargetId;
		public Guid GuildId;
		public Guid ChatBrokerId;
		public bool Permanent;
		public KickSuccesfulCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.PublishCommand(TargetInboxId, new AddGuildKickSharedCommand{GuildId = GuildId, Permanent = Permanent});
			context.PublishCommand(TargetInboxId, new AddGuildKickNotificationSharedCommand{GuildId = GuildId, KickTime = context.Time, Permanent = Permanent});
			// SenderId is this context's PublicId, and Permanent picks the banned or the kicked
			// message type.
			context.PublishMessage(ChatBrokerId, new ChatSharedMessage
				{
					Time = context.Time,
					IsSystemMessage = true, 
					TargetId = TargetId,
					SenderId = context.PublicId, 
					SystemMessageType = Permanent? SystemMessageType.PlayerBannedFromTheGuild : SystemMessageType.PlayerKickedFromTheGuild
				});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[0];
		}
	}
}
