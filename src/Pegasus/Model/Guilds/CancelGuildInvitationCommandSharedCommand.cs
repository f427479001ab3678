/*
 * Cancels a pending invite inside a guild shared model. IsActionAllowed checks the sender against
 * the invite action that matches the guild's join type. If allowed, the target's PendingInvites
 * entry is removed, CancelGuildInviteSuccessfulCommand notifies the inbox, and a system chat
 * message may be posted. A refusal is only logged as a warning.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  public class CancelGuildInvitationCommandSharedCommand : Brivatec.Sdk.ISharedCommand
  {
    /// <summary>
    /// Set from the context time by CancelGuildInvitationCommand and used as the chat message time.
    /// </summary>
    public long Time;
    public System.Guid TargetId;
    
    public System.Guid InboxId;
    
    public System.Collections.Generic.List<GuildRanksCopy> GuildRanks;
    
    public CancelGuildInvitationCommandSharedCommand()
    {
    }
    
    public void Execute(Brivatec.Sdk.SharedCommandContext context)
    {
      if (!(context.SharedModel is GuildModel))
      {
        context.BrivatecContext.LoggingService.Error(delegate {
                return string.Format("CancelGuildInvitationCommandSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId);
            });
        return;
      }
      
      Pegasus.Model.Guilds.GuildModel model = ((GuildModel)(context.SharedModel));
      
      // Open guilds check InviteOpen, and every other join type checks InviteClosed.
      GuildRankAction guildAction = (model.JoinType == GuildJoinType.Open) ? GuildRankAction.InviteOpen : GuildRankAction.InviteClosed;
      if (model.IsActionAllowed(context.SenderId, this.TargetId, guildAction, this.GuildRanks))
      {
        // Removing a target with no pending invite changes nothing, but the success command below
        // is still sent.
        model.PendingInvites.Remove(this.TargetId);
        context.SendTrustedCommand(new CancelGuildInviteSuccessfulCommand
            {
                GuildId = context.SharedModelId,
                InboxId = this.InboxId
            });
        // The JoinInvitationCanceled system message goes to the guild's chat broker only when
        // SenderId equals PublicId.
        if ((context.SenderId == context.PublicId))
        {
            context.PublishMessage(model.ChatBrokerId, new ChatSharedMessage
            {
                Time = this.Time,
                IsSystemMessage = true,
                SenderId = context.SenderId,
                TargetId = this.TargetId,
                SystemMessageType = SystemMessageType.JoinInvitationCanceled
            });
        }
      }
      else
      {
        context.BrivatecContext.LoggingService.Warn(delegate {
                return string.Format("CancelGuildInvitationCommandSharedCommand: Unallowed action GuildId:{0} UserId:{1} TargetId:{2} Action:{3} ", new object[] {
                            context.PublicId,
                            context.SenderId,
                            this.TargetId,
                            guildAction.ToString()});
            });
      }
    }
  }
}
