/*
 * Adds the sender as Member to a guild that is open and has room. Two rejection cases send
 * GuildFullCommand back: a full guild and a JoinType other than Open. A successful join sends no
 * follow-up command.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Add player to an open guild.
  /// </summary>
  public class AddPlayerToOpenGuildSharedCommand : Brivatec.Sdk.ISharedCommand
  {
    public System.Guid GuildId;
    
    public int MaxMembers;
    
    public Brivatec.Sdk.ModelRef<PlayerModel> Player;
    
    public AddPlayerToOpenGuildSharedCommand()
    {
    }
    
    public void Execute(Brivatec.Sdk.SharedCommandContext context)
    {
      if (!(context.SharedModel is GuildModel))
      {
        context.BrivatecContext.LoggingService.Error(delegate {
                return string.Format("AddPlayerToOpenGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId);
            });
        return;
      }
      
      Pegasus.Model.Guilds.GuildModel model = ((GuildModel)(context.SharedModel));
      // Existing members skip the cap. With 30 members and MaxMembers 30, a newcomer is rejected
      // but a current member continues.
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
      
      // A guild that is not Open answers with the same GuildFullCommand used for a full guild.
      if ((model.JoinType != Pegasus.Model.Guilds.GuildJoinType.Open))
      {
        context.SendTrustedCommand(new Pegasus.Model.Guilds.GuildFullCommand
            {
                GuildId = this.GuildId, 
                Player = this.Player
            });
        return;
      }

      model.AddMember(context.SenderId, Pegasus.Model.Guilds.GuildRank.Member);
    }
  }
}
