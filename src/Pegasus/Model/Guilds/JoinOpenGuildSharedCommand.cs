/*
 * Runs on a guild's shared model to add the sending player as a Member of an open guild. It
 * rejects players whose BannedFromGuilds list contains this guild and answers with
 * GuildFullCommand when capacity is reached. Otherwise it adds the member, clears any pending
 * invite and confirms through JoinOpenGuildSuccessfulCommand plus a join announcement in guild
 * chat.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class JoinOpenGuildSharedCommand : ISharedCommand
	{
		public long Time;
		public Guid GuildId;
		public int MaxMembers;
		public ModelRef<PlayerModel> Player;
		public List<Guid> BannedFromGuilds;

		public JoinOpenGuildSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("JoinOpenGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			if(BannedFromGuilds != null && BannedFromGuilds.Contains(GuildId))
			{
				context.BrivatecContext.LoggingService.Error(()=>"Trying to join a guild the player is banned from");	
				return;
			}

			GuildModel guild = (GuildModel) context.SharedModel;

			// A player already in the guild passes even when it is full, e.g. 30 members with
			// MaxMembers 30 still proceeds for an existing member.
			if(guild.Members.Count >= MaxMembers && !guild.HasMember(context.SenderId))
			{
				context.SendTrustedCommand(new GuildFullCommand(){ GuildId = GuildId, Player = Player });	
				return;
			}
			guild.AddMember(context.SenderId, GuildRank.Member);
			guild.PendingInvites.Remove(context.SenderId); // in Case user was invited when theyre an openguild
			// Success is judged by membership after AddMember, so the confirmation goes out only
			// if the sender is a member now.
			if(guild.HasMember(context.SenderId))
			{
				context.SendTrustedCommand(new JoinOpenGuildSuccessfulCommand{GuildId = context.SharedModelId, Player = Player });
				// The join is announced only in the execution where PublicId equals the sender.
				if(context.SenderId == context.PublicId)
					context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage
						{
							Time = Time,
							IsSystemMessage = true, 
							SenderId = context.SenderId, 
							SystemMessageType = SystemMessageType.PlayerJoinedGuild
						});
			}
		}
	}
}
