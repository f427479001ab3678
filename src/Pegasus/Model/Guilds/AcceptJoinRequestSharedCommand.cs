/*
 * Accepts a player's join request inside a guild shared model. After the type check, the
 * publishing guild must contain context.PublicId as a member. A full guild drops the request and
 * sends AcceptJoinFailedCommand, and the sender's rank must then allow Accept. The player is added
 * as Member only when RemoveJoinRequest succeeds, after which AcceptJoinRequestSuccessCommand
 * reports the acceptance to the inbox.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Accepts a join request from a player
  /// </summary>
  public class AcceptJoinRequestSharedCommand : Brivatec.Sdk.ISharedCommand
  {
    public System.Guid PlayerId;
    
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public int MaxMembers;
    
    public Pegasus.Model.Guilds.PendingGuildJoinRequest Request;
    
    public System.Collections.Generic.List<GuildRanksCopy> GuildRanks;
    
    public AcceptJoinRequestSharedCommand()
    {
    }
    
    public void Execute(Brivatec.Sdk.SharedCommandContext context)
    {
      if (!(context.SharedModel is GuildModel))
      {
        context.BrivatecContext.LoggingService.Error(delegate {
                return string.Format("AcceptJoinRequestSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId);
            });
        return;
      }
      
      Pegasus.Model.Guilds.GuildModel model = ((GuildModel)(context.SharedModel));
      if ((model == null))
      {
        return;
      }
      
      // Ends without logging or response when context.PublicId is not a member of this guild.
      if (!model.HasMember(context.PublicId))
      {
        return;
      }
      
      // The cap is tested before the permission check. For example, with MaxMembers 50 and 50
      // members, the request is removed and a failure response goes out even if the sender lacks
      // Accept rights.
      if ((model.Members.Count >= this.MaxMembers))
      {
        model.RemoveJoinRequest(this.PlayerId);
        context.SendTrustedCommand(new Pegasus.Model.Guilds.AcceptJoinFailedCommand
            {
                GuildId = this.GuildId, 
                InboxId = this.InboxId, 
                Request = this.Request
            });
        return;
      }
      
      if (!model.IsActionAllowed(context.SenderId, this.PlayerId, Pegasus.Model.Guilds.GuildRankAction.Accept, this.GuildRanks))
      {
        context.BrivatecContext.LoggingService.Warn(delegate {
                return string.Format("AcceptJoinRequestSharedCommand: Unallowed action GuildId:{0} UserId:{1} TargetId:{2} Action:{3} ", new object[] {
                            context.PublicId,
                            context.SenderId,
                            this.PlayerId,
                            Pegasus.Model.Guilds.GuildRankAction.Accept.ToString()});
            });
        return;
      }
      
      // If RemoveJoinRequest returns false, no member is added and no response is sent.
      if (model.RemoveJoinRequest(this.PlayerId))
      {
        model.AddMember(this.PlayerId, Pegasus.Model.Guilds.GuildRank.Member);
      }
      else
      {
        return;
      }
      
      context.SendTrustedCommand(new Pegasus.Model.Guilds.AcceptJoinRequestSuccessCommand
          {
              GuildId = this.GuildId, 
              InboxId = this.InboxId, 
              Request = this.Request
          });
    }
  }
}
