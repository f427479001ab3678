/*
 * Runs on the guild shared model to record an invite and notify the invited player. The sender
 * must pass IsActionAllowed for InviteOpen or InviteClosed, chosen by the guild's JoinType, and
 * the target id must not be empty. A first invite for a target is stored in PendingInvites, then
 * an InviteSuccesfulCommand carrying this guild's id is sent as a trusted command so the invite
 * reaches the target's inbox. A repeat invite for the same target does nothing.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;
using System.Collections.Generic;

namespace Pegasus.Model.Guilds
{
    public class InviteToGuildSharedCommand : ISharedCommand
    {
        public Guid TargetId;
        public Guid TargetInboxId;
        public Guid InviteId;
        public long InviteTime;

        public List<GuildRanksCopy> GuildRanks;

        public InviteToGuildSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is GuildModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("InviteToGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            GuildModel guild = (GuildModel)context.SharedModel;

            // For example, an Open guild checks the rank's SendInvitationOpen flag, and any other
            // join type checks SendInvitationClosed.
            GuildRankAction guildAction = guild.JoinType == GuildJoinType.Open ? GuildRankAction.InviteOpen : GuildRankAction.InviteClosed;

            if(guild.IsActionAllowed(context.SenderId, TargetId, guildAction, GuildRanks) && TargetId != Guid.Empty) {
                if(!guild.PendingInvites.ContainsKey(TargetId)) {
                    guild.PendingInvites.Add(TargetId, new PendingGuildInvite {
                            InvitorId = context.SenderId,
                            InviteId = InviteId,
                            Time = InviteTime
                        });

                    context.SendTrustedCommand(new InviteSuccesfulCommand {
                        GuildId = context.SharedModelId,
                        TargetInboxId = TargetInboxId,
                        InviteTime = InviteTime,
                        InviteId = InviteId
                    });

                    // The PlayerInvitedToGuild chat message is posted only when the sender id
                    // equals the context's public id.
                    if(context.SenderId == context.PublicId) {
                        context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage {
                            Time = InviteTime,
                            IsSystemMessage = true,
                            SenderId = context.SenderId,
                            TargetId = TargetId,
                            SystemMessageType = SystemMessageType.PlayerInvitedToGuild
                        });
                    }
                }
            } else {
                // Denied invites are only logged as warnings; nothing is stored or sent.
                context.BrivatecContext.LoggingService.Warn(() =>
                    string.Format("InviteToGuildSharedCommand: Unallowed action GuildId:{0} UserId:{1} TargetId:{2} Action:{3} ",
                        context.PublicId, context.SenderId, TargetId, guildAction.ToString())
                );
            }
        }

    }
}
