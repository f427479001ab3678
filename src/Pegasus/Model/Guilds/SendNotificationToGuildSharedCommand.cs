/*
 * Relays a typed system notification from a guild member to the guild chat, passing the target id,
 * item ids and message type through unchanged.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class SendNotificationToGuildSharedCommand : ISharedCommand
	{
		public long Time;
		public Guid TargetId;
		public List<string> ItemIds;
		public SystemMessageType MessageType;

		public SendNotificationToGuildSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("SendNotificationToGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}
			GuildModel guild = (GuildModel) context.SharedModel;
			// Senders who are not members are ignored without a log entry.
			if(!guild.HasMember(context.SenderId))
			{
				return;
			}

			// Published only from the execution where PublicId equals the sender.
			if(context.SenderId == context.PublicId)
			{
				context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage
					{
						Time = Time,
						IsSystemMessage = true, 
						SenderId = context.SenderId, 
						TargetId = TargetId,
						ItemIds = ItemIds,
						SystemMessageType = MessageType
					});
			}
		}
	}
}
