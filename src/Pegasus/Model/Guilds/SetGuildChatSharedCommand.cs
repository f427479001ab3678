/*
 * Stores a chat broker id on a guild's shared model. A shared model of any other type is logged as
 * an error and left alone.
 */
using Brivatec.Sdk;
using System;

namespace Pegasus.Model.Guilds
{
	public class SetGuildChatSharedCommand : ISharedCommand
	{
		public Guid ChatBrokerId;

		public SetGuildChatSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if (context.SharedModel as GuildModel == null)
			{
				context.BrivatecContext.LoggingService.Error(() => string.Format("SetGuildChatSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			GuildModel guildModel = (GuildModel)context.SharedModel;

			// Only the first non-empty id is kept. Later commands leave an id that is already set
			// unchanged.
			if (guildModel.ChatBrokerId == Guid.Empty)
				guildModel.ChatBrokerId = ChatBrokerId;
		}
	}
}
