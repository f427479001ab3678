/*
 * Joins the sender to a guild that holds a pending invite for them. A full guild, unless the
 * sender is already a member, sends GuildFullCommand back, and so does a missing invite. Otherwise
 * the invite entry is removed, the sender becomes a Member, and
 * AddPlayerToInviteOnlyGuildSuccessfullCommand follows.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Add player to the guild after he clicked "Accept" on invite.
  /// </summary>
  public class AddPlayerToInviteOnlyGuildSharedCommand : Brivatec.Sdk.ISharedCommand
  {
    public System.Guid GuildId;
    
    public int MaxMembers;
    
    public long InviteExpirationTime;
    
    public long CurrentTime;
    
    public Brivatec.Sdk.ModelRef<PlayerModel> Player;
    
    public AddPlayerToInviteOnlyGuildSharedCommand()
    {
    }
    
    public void Execute(Brivatec.Sdk.SharedCommandContext context)
    {
      if (!(context.SharedModel is GuildModel))
      {
        context.BrivatecContext.LoggingService.Error(delegate {
                return string.Format("AddPlayerToInviteOnlyGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId);
            });
        return;
      }
      
      Pegasus.Model.Guilds.GuildModel model = ((GuildModel)(context.SharedModel));
      // An existing member passes this check even when Members.Count has reached MaxMembers.
      if (((model.Members.Count >= this.MaxMembers) 
                  && (model.HasMember(context.SenderId) != true)))
      {
        context.SendTrustedCommand(new Pegasus.Model.Guilds.GuildFullCommand
            {
                GuildId = this.GuildId, 
                Player = this.Player
            });
        return;
      }
      
      // A sender without a PendingInvites entry gets the same GuildFullCommand as for a full
      // guild.
      if (!model.PendingInvites.ContainsKey(context.SenderId))
      {
        context.SendTrustedCommand(new Pegasus.Model.Guilds.GuildFullCommand
            {
                GuildId = this.GuildId, 
                Player = this.Player
            });
        return;
      }
      
      // The invite is removed and the member is added under context.SenderId, not the Player
      // reference carried in the command.
      model.PendingInvites.Remove(context.SenderId);
      model.AddMember(context.SenderId, Pegasus.Model.Guilds.GuildRank.Member);
      
      context.SendTrustedCommand(new Pegasus.Model.Guilds.AddPlayerToInviteOnlyGuildSuccessfullCommand
          {
              GuildId = this.GuildId, 
              Player = this.Player
          });
    }
  }
}
