/*
 * Executes a kick or ban on the guild's shared model. Permanent selects the Ban action, otherwise
 * Kick, and IsActionAllowed checks the sender against the target using the supplied rank copies.
 * When allowed, the target is removed and KickSuccesfulCommand carries the guild, inbox and chat
 * ids on to notify the target and the guild chat; when refused, a warning is logged and nothing
 * changes.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class KickGuildMemberSharedCommand : ISharedCommand
	{
		public Guid TargetId;
		public Guid TargetInboxId;
		public List<GuildRanksCopy> GuildRanks;
		public bool Permanent;

		public KickGuildMemberSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("KickGuildMemberSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			GuildModel guild = (GuildModel) context.SharedModel;
			GuildRankAction action = Permanent ? GuildRankAction.Ban: GuildRankAction.Kick;
			if(guild.IsActionAllowed(context.SenderId, TargetId, action, GuildRanks))
			{
				guild.RemoveMember(TargetId);
				// The follow-up returns no model refs, so every id it needs, including the chat
				// broker, is passed in here.
				context.SendTrustedCommand(new KickSuccesfulCommand{ GuildId = context.SharedModelId, TargetInboxId = TargetInboxId, ChatBrokerId = guild.ChatBrokerId, Permanent = Permanent, TargetId = TargetId});
			}
			else
			{
				context.BrivatecContext.LoggingService.Warn(()=>string.Format("KickGuildMemberSharedCommand: Unallowed action GuildId:{0} UserId:{1} TargetId:{2} Action:{3} ", 
					context.PublicId, context.SenderId, TargetId, action.ToString()));
			}
		}
	}
}
