/*
 * Records on a player's inbox that a guild removed them, so the kick or ban can be shown later.
 * Run against an InboxModel, it appends to the ban notification list when Permanent is set and to
 * the kick notification list otherwise, each entry stamped with the guild id and KickTime.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class AddGuildKickNotificationSharedCommand : ISharedCommand
	{
		public Guid GuildId;
		public long KickTime;
		public bool Permanent;

		public AddGuildKickNotificationSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			// Any other shared model type is logged as an error and ignored, leaving the model
			// untouched.
			if(!(context.SharedModel is InboxModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("AddGuildKickNotificationSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}

			InboxModel inbox = (InboxModel) context.SharedModel;
			if(Permanent)
			{
				// The ban list is created on first use when it is null.
				if(inbox.GuildBanNotifications == null)
				{
					inbox.GuildBanNotifications = new List<InboxModel.BanNotification>();	
				}
				inbox.GuildBanNotifications.Add(new InboxModel.BanNotification { GuildId = GuildId, Time = KickTime });
			}
			else
			{
				inbox.GuildKickNotifications.Add(new InboxModel.KickNotification { GuildId = GuildId, Time = KickTime });
			}

		}
	}
}
