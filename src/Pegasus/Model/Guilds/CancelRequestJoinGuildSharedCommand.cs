/*
 * Runs on the guild shared model to withdraw the sender's pending join request, then posts a
 * RequestToJoinCanceled system message to the guild's chat broker.
 */
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class CancelRequestJoinGuildSharedCommand : ISharedCommand
    {
        public long Time;
        public ModelRef<PlayerModel> Player;

        public CancelRequestJoinGuildSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is GuildModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("CancelRequestJoinGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            GuildModel guild = (GuildModel)context.SharedModel;
            // A sender who is already a member gets neither removal nor message. For non-members
            // the message is sent even when no request was stored, because RemoveJoinRequest's
            // result is not checked.
            if(guild == null || guild.HasMember(context.SenderId)) {
                return;
            }

            guild.RemoveJoinRequest(context.SenderId);

            context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage {
                Time = Time,
                IsSystemMessage = true,
                SenderId = context.SenderId,
                SystemMessageType = SystemMessageType.RequestToJoinCanceled
            });
        }
    }
}
