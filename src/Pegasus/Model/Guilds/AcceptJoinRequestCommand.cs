/*
 * Starts accepting a pending join request. Execute reads the member cap and the guild rank table
 * from content. It then publishes them, with the player, guild, inbox and request, as an
 * AcceptJoinRequestSharedCommand to the guild's shared model, where the checks and the membership
 * change happen.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  public class AcceptJoinRequestCommand : Brivatec.Sdk.ModelCommand
  {
    public System.Guid PlayerId;
    
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public PendingGuildJoinRequest Request;
    
    public AcceptJoinRequestCommand()
    {
    }
    
    public AcceptJoinRequestCommand(System.Guid playerId, System.Guid guildId, System.Guid inboxId, PendingGuildJoinRequest request)
    {
      this.PlayerId = playerId;
      this.GuildId = guildId;
      this.InboxId = inboxId;
      this.Request = request;
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      Pegasus.Model.ConfigList config = context.ContentManager.GetContent<Pegasus.Model.ConfigList>("BinaryGed/ConfigList");
      // The cap comes only from the first ConfigList entry.
      int guildMax = config[0].GuildMemberCap;
      // The rank copy travels with the shared command, which passes it to IsActionAllowed for the
      // Accept permission check.
      System.Collections.Generic.List<GuildRanksCopy> ranks = GuildModel.GetGuildRanksCopy(context.ContentManager.GetContent<Pegasus.Model.GuildRanksList>("BinaryGed/GuildRanksList"));
      context.PublishCommand(this.GuildId, new AcceptJoinRequestSharedCommand
          {
              PlayerId = this.PlayerId, 
              GuildId = this.GuildId, 
              InboxId = this.InboxId, 
              Request = this.Request, 
              MaxMembers = guildMax, 
              GuildRanks = ranks
          });
    }
  }
}
