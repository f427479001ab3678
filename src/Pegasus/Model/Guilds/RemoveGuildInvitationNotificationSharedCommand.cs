/*
 * Deletes the invitation entry for one guild from an inbox's GuildInvitations.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RemoveGuildInvitationNotificationSharedCommand : ISharedCommand
	{
		public Guid GuildId;

		public RemoveGuildInvitationNotificationSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is InboxModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("RemoveGuildInvitationNotificationSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			InboxModel inbox = (InboxModel) context.SharedModel;
			// When GuildInvitations is null there is nothing to remove, so the command returns
			// without creating the collection.
			if(inbox.GuildInvitations == null)
			{
				return;
			}

			inbox.GuildInvitations.Remove(GuildId);
		}
	}
}
