/*
 * Removes one guild's pending invitation from the inbox this shared command runs on, keyed by
 * GuildId, and only logs an error when the target model is not an InboxModel.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class CancelGuildInvitationNotificationSharedCommand : ISharedCommand
    {
        public Guid GuildId;

        public CancelGuildInvitationNotificationSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is InboxModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("CancelGuildInvitationNotificationSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            InboxModel inbox = (InboxModel)context.SharedModel;
            // A null map is replaced by an empty one so Remove cannot throw; removing a guild id
            // that is absent changes nothing.
            if(inbox.GuildInvitations == null) {
                inbox.GuildInvitations = new System.Collections.Generic.Dictionary<Guid,PendingGuildInvite>();
            }
            inbox.GuildInvitations.Remove(GuildId);
        }

    }
}
