/*
 * Applies a promotion or demotion on the guild's shared model after IsActionAllowed approves the
 * sender acting on the target with the supplied rank copies. Demotion lowers the target's rank
 * value by one; promotion raises it by one up to CoLeader, and a Leader promoting a CoLeader swaps
 * the two. Each change is announced in guild chat only from the execution where PublicId equals
 * the sender, and refused actions are logged as warnings.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class SetGuildRankSharedCommand : ISharedCommand
	{
		public long Time;
		public Guid TargetId;
		public bool IsPromotion;
		public List<GuildRanksCopy> GuildRanks;

		public SetGuildRankSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("SetGuildRankSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			GuildModel guild = (GuildModel) context.SharedModel;
			GuildRankAction action = IsPromotion ? GuildRankAction.Promote: GuildRankAction.Demote;
			// The target's rank is read before the permission check and kept as an int for the
			// arithmetic below.
			int targetRank = (int) guild.GetRank(TargetId);

			if(guild.IsActionAllowed(context.SenderId, TargetId, action, GuildRanks))
			{
				if(action == GuildRankAction.Demote)
				{
					// Rank values of 1 or lower are not demoted; e.g. a target at value 3 becomes
					// 2, while one at 1 stays unchanged with no message.
					if(targetRank > 1)
					{
						// The new rank's name is placed in the chat message's ItemIds.
						GuildRank demotion =(GuildRank) targetRank - 1;
						guild.SetRank(TargetId, demotion);

						if(context.PublicId == context.SenderId)
						{
							context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage
								{
									Time = Time,
									IsSystemMessage = true, 
									SenderId = context.SenderId, 
									TargetId = TargetId,
									ItemIds = new List<string>{ demotion.ToString()},
									SystemMessageType = SystemMessageType.PlayerDemoted
								});
						}
					}
				}
				else if(action == GuildRankAction.Promote)
				{
					// Leadership handover: the CoLeader target becomes Leader and the sending
					// Leader drops to CoLeader.
					if(guild.GetRank(context.SenderId) == GuildRank.Leader && targetRank == (int)GuildRank.CoLeader)
					{
						guild.SetRank(TargetId, GuildRank.Leader);
						guild.SetRank(context.SenderId, GuildRank.CoLeader);
						if(context.PublicId == context.SenderId)
						{
							context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage
								{
									Time = Time,
									IsSystemMessage = true, 
									SenderId = context.SenderId, 
									TargetId = TargetId,
									SystemMessageType = SystemMessageType.NewLeader
								});
						}
					}
					else if(targetRank < (int) GuildRank.CoLeader)
					{
						// Only targets below CoLeader reach here, so a value one below CoLeader
						// rises to CoLeader. A target already at CoLeader or above, outside the
						// handover case, is left unchanged without a message.
						GuildRank promotion =(GuildRank) targetRank + 1;
						guild.SetRank(TargetId, promotion);

						if(context.PublicId == context.SenderId)
						{
							context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage
								{
									Time = Time,
									IsSystemMessage = true, 
									SenderId = context.SenderId, 
									TargetId = TargetId,
									ItemIds = new List<string>{ promotion.ToString()},
									SystemMessageType = SystemMessageType.PlayerPromoted
								});
						}
					}
				}

			}
			else
			{
				context.BrivatecContext.LoggingService.Warn(()=>string.Format("SetGuildRankSharedCommand: Unallowed action GuildId:{0} UserId:{1} TargetId:{2} Action:{3} ", 
					context.PublicId, context.SenderId, TargetId, action.ToString()));
			}
		}
	}
}
