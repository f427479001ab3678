/*
 * Subscribes the sending player to their guild's chat broker, creating the broker if the guild has
 * none yet.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
	public class SubscribeGuildChatSharedCommand : ISharedCommand
	{
		public const long RequestId = 1001;

		public long Time;

		public SubscribeGuildChatSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			// Acts only where sender and public id match, so other members receiving the command
			// do nothing.
			if (context.SenderId != context.PublicId)
				return;

			if (context.SharedModel as GuildModel == null)
			{
				context.BrivatecContext.LoggingService.Error(() => string.Format(
					"SubscribeGuildChatSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
					context.PublicId,
					context.SharedModelId,
					context.SenderId));

				return;
			}

			GuildModel guildModel = (GuildModel)context.SharedModel;

			// With no broker id stored, a new broker is created and subscribed under RequestId.
			// Otherwise the existing broker is joined.
			if (guildModel.ChatBrokerId == Guid.Empty)
				context.BrivatecContext.BrokerService.CreateAndSubscribe(RequestId);
			else
				context.BrivatecContext.BrokerService.Subscribe(guildModel.ChatBrokerId);
		}
	}
}
