/*
 * Removes the sending player from the guild's shared model and then sends
 * LeaveGuildSuccessfulCommand whatever RemoveMember did.
 */
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class LeaveGuildSharedCommand : ISharedCommand
	{
		public long Time;
		public ModelRef<PlayerModel> Player;

		public LeaveGuildSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is GuildModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("LeaveGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			GuildModel guild = (GuildModel) context.SharedModel;
			guild.RemoveMember(context.SenderId);

			// Only the execution whose PublicId matches the sender announces the departure and
			// drops its subscription to the guild chat broker.
			if(context.PublicId == context.SenderId)
			{
				context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage{Time = Time, IsSystemMessage = true, SenderId = context.SenderId, SystemMessageType = SystemMessageType.PlayerLeftTheGuild});
				context.BrivatecContext.BrokerService.Unsubscribe(guild.ChatBrokerId);
			}

			// Sent after removal so the player model clears its GuildId and unloads this guild.
			context.SendTrustedCommand(new LeaveGuildSuccessfulCommand{GuildId = context.SharedModelId, Player = Player});

		}
	}
}
