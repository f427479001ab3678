/*
 * Validates a join request on the guild model and records it. The request is dropped if PublicId
 * is not a member or the guild is on the player's ban list; a full guild answers with
 * RequestJoinFailedCommand; otherwise the request is stored under the sender's id and a
 * PlayerRequestedToJoin message goes to guild chat.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RequestJoinGuildSharedCommand : ISharedCommand
	{
		public long Time;
		public PendingGuildJoinRequest Request;
		public Guid GuildId;
		public Guid InboxId;
		public int MaxMembers;
		public List<Guid> BannedFromGuilds;

		public RequestJoinGuildSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("RequestJoinGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			GuildModel guildModel = (GuildModel) context.SharedModel;
			if(guildModel == null || !guildModel.HasMember(context.PublicId))
			{
				return;
			}

			if(BannedFromGuilds != null && BannedFromGuilds.Contains(GuildId))
			{
				context.BrivatecContext.LoggingService.Error(()=>"Trying to join a guild the player is banned from");	
				return;
			}

			// Capacity is compared with the cap the requester read from config, e.g. 50 members
			// against MaxMembers 50 fails the request.
			if(guildModel.Members.Count >= MaxMembers)
			{
				context.SendTrustedCommand(new RequestJoinFailedCommand{GuildId = GuildId, InboxId = InboxId, Request = Request});
				return;
			}

			guildModel.AddJoinRequest(context.SenderId, Request);
			// Unlike the other guild announcements in these commands, this one is not limited to
			// the execution where PublicId equals the sender.
			context.PublishMessage(guildModel.ChatBrokerId, new ChatSharedMessage { 
				Time = Time, 
				IsSystemMessage = true, 
				SenderId = context.SenderId, 
				SystemMessageType = SystemMessageType.PlayerRequestedToJoin
			});
		}
	}
}
