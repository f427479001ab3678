/*
 * Removes a player's pending join request from the guild model and, in the execution where
 * PublicId equals the sender, announces the rejection in guild chat with the requester as target.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RejectJoinRequestSharedCommand : ISharedCommand
	{
		public long Time;
		public Guid PlayerId;

		public RejectJoinRequestSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("RejectJoinRequestSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}
			GuildModel guildModel = (GuildModel) context.SharedModel;
			// Execution stops unless the context's PublicId is a guild member, and the request
			// then stays in place.
			if(guildModel == null || !guildModel.HasMember(context.PublicId))
			{
				return;
			}

			guildModel.RemoveJoinRequest(PlayerId);

			if(context.SenderId == context.PublicId)
			{
				context.PublishMessage(guildModel.ChatBrokerId, new ChatSharedMessage{ 
					Time = Time, 
					IsSystemMessage = true, 
					SenderId = context.SenderId, 
					TargetId = PlayerId,
					SystemMessageType = SystemMessageType.RequestRejected
				});
			}
		}
	}
}
