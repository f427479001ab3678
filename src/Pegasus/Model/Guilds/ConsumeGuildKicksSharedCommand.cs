/*
 * Runs against the shared inbox model and drops from its guild-kick list every entry that matches
 * a sent kick by guild id and permanence.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class ConsumeGuildKicksSharedCommand : ISharedCommand
    {
        public List<InboxModel.GuildKick> KickedFromGuilds;

        public ConsumeGuildKicksSharedCommand() {}

        public ConsumeGuildKicksSharedCommand(List<InboxModel.GuildKick> kickedFromGuilds) {
            KickedFromGuilds = kickedFromGuilds;
        }

        public void Execute(SharedCommandContext context) {
            // A shared model of another type is logged with the public, shared-model and sender
            // ids and left unchanged.
            if(!(context.SharedModel is InboxModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("ConsumeGuildKicksSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            // Duplicate sent entries match the same kicks, and an empty sent list removes nothing.
            InboxModel inbox = (InboxModel)context.SharedModel;
            // Only the kicks whose bans the sender recorded are removed; others stay to be consumed.
            inbox.GuildKicks.RemoveAll(kick => KickedFromGuilds.Exists(k => k.GuildId == kick.GuildId && k.Permanent == kick.Permanent));
        }
    }
}
