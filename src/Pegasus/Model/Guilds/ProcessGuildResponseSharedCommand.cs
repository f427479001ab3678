/*
 * Marks one guild response in an inbox as processed.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class ProcessGuildResponseSharedCommand : ISharedCommand
	{
		public Guid GuildId;

		public ProcessGuildResponseSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			if(!(context.SharedModel is InboxModel))
			{
				context.BrivatecContext.LoggingService.Error(()=>string.Format("ProcessGuildResponseSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId));
				return;
			}
			InboxModel inbox = (InboxModel) context.SharedModel;

			// Scans from the end of the list and flags only the last unprocessed response for this
			// guild; e.g. with unprocessed responses from the same guild at indices 1 and 4, only
			// index 4 changes. No match leaves the inbox unchanged.
			for (int i = inbox.GuildResponses.Count-1; i >= 0; i--)
			{
				if(!inbox.GuildResponses[i].Processed && inbox.GuildResponses[i].GuildId == GuildId)
				{
					inbox.GuildResponses[i].Processed = true;
					break;
				}
			}
		}
	}
}
