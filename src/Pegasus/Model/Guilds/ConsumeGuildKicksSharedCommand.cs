using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    /// <summary>
    /// Runs on an inbox and empties GuildKicks. ConsumeGuildKicksCommand records permanent kicks as
    /// bans before sending this.
    /// </summary>
    public class ConsumeGuildKicksSharedCommand : ISharedCommand
    {
        public ConsumeGuildKicksSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is InboxModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("ConsumeGuildKicksSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            InboxModel inbox = (InboxModel)context.SharedModel;
            inbox.GuildKicks.Clear();
        }
    }
}
