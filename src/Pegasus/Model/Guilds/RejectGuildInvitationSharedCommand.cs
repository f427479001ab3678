/*
 * Runs on the guild model to remove the sender from PendingInvites and, in the execution where
 * PublicId equals the sender, post a PlayerRejectedInvite system message to guild chat.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RejectGuildInvitationSharedCommand : ISharedCommand
	{
		public long Time;

		public RejectGuildInvitationSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("RejectGuildInvitationSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}
			GuildModel guild = (GuildModel) context.SharedModel;
			guild.PendingInvites.Remove(context.SenderId);

			// The message uses the Time captured by RejectGuildInvitationCommand, not a time read
			// here.
			if(context.PublicId == context.SenderId)
			{
				context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage{ 
					Time = Time, 
					IsSystemMessage = true, 
					SenderId = context.SenderId,
					SystemMessageType = SystemMessageType.PlayerRejectedInvite
				});
			}
		}
	}
}
