/*
 * Empties the kick notification list of the inbox this shared command runs on, and only logs an
 * error when the shared model is not an InboxModel.
 */
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class ClearKickNotificationsSharedCommand : ISharedCommand
    {
        public ClearKickNotificationsSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is InboxModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("ClearKickNotificationsSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            InboxModel inbox = (InboxModel)context.SharedModel;
            // Relies on GuildKickNotifications being non-null, as its field initializer makes it.
            inbox.GuildKickNotifications.Clear();
        }
    }
}
