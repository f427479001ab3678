/*
 * Second leg of a guild invite. After the guild stores an invite, it sends InviteSuccesfulCommand
 * as a trusted command, which declares no model refs and only publishes
 * AddGuildInviteSharedCommand to the invited player's inbox. That shared command records at most
 * one PendingGuildInvite per guild in the inbox.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;
using System.Collections.Generic;

namespace Pegasus.Model.Guilds
{

    public class InviteSuccesfulCommand : TrustedCommand
    {
        public Guid TargetInboxId;

        public Guid GuildId;
        public Guid InviteId;
        public long InviteTime;

        public InviteSuccesfulCommand() {}

        public override void Execute(ModelCommandContext context) {
            // SenderId comes from context.PublicId and becomes the InvitorId stored in the inbox.
            context.PublishCommand(TargetInboxId, new AddGuildInviteSharedCommand {
                GuildId = GuildId,
                SenderId = context.PublicId,
                InviteTime = InviteTime,
                InviteId = InviteId
            });
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { };
        }
    }

    public class AddGuildInviteSharedCommand : ISharedCommand
    {
        public Guid GuildId;
        public Guid SenderId;
        public Guid InviteId;
        public long InviteTime;

        public AddGuildInviteSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is InboxModel )) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("AddGuildInviteSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }
            InboxModel inbox = (InboxModel)context.SharedModel;

            // A null map is replaced by an empty one before the duplicate check and the add.
            if(inbox.GuildInvitations == null) {
                inbox.GuildInvitations = new Dictionary<Guid, PendingGuildInvite>();
            }

            // Only the first pending invite from a guild is kept; a repeat invite, even with a new
            // InviteId, leaves the earlier one in place.
            if(inbox.GuildInvitations.ContainsKey(GuildId)) {
                return;
            }

            inbox.GuildInvitations.Add(GuildId, new PendingGuildInvite {
                InviteId = InviteId,
                InvitorId = SenderId,
                Time = InviteTime
            });

        }

    }

}
