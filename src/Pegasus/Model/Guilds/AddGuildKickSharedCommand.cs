/*
 * Appends a GuildKick entry holding the guild id and its permanence to the target player's inbox
 * model; KickSuccesfulCommand publishes this together with the kick notification.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class AddGuildKickSharedCommand : ISharedCommand
	{
		public Guid GuildId;
		public bool Permanent;

		public AddGuildKickSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is InboxModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("AddGuildKickSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			InboxModel inbox = (InboxModel) context.SharedModel;

			// GuildKicks can be null at this point, so the list is created before the first Add.
			if(inbox.GuildKicks == null)
			{
				inbox.GuildKicks = new List<InboxModel.GuildKick>();
			}
			inbox.GuildKicks.Add(new InboxModel.GuildKick {GuildId = GuildId, Permanent = Permanent});
		}
	}
}
