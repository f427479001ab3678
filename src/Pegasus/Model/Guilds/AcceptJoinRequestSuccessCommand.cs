/*
 * Reports an accepted join to the requester's inbox by publishing an AddGuildResponseSharedCommand
 * with GuildId, Accepted = true, the context time and the original Request.
 * AcceptJoinRequestSharedCommand sends it only after adding the player as a member.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class AcceptJoinRequestSuccessCommand : Brivatec.Sdk.TrustedCommand
  {
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public PendingGuildJoinRequest Request;
    
    public AcceptJoinRequestSuccessCommand()
    {
    }
    
    public AcceptJoinRequestSuccessCommand(System.Guid guildId, System.Guid inboxId, PendingGuildJoinRequest request)
    {
      this.GuildId = guildId;
      this.InboxId = inboxId;
      this.Request = request;
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      context.PublishCommand(this.InboxId, new AddGuildResponseSharedCommand
          {
              Response = new InboxModel.GuildResponse
              {
                  GuildId = this.GuildId, 
                  Accepted = true, 
                  Time = context.Time, 
                  Request = this.Request
              }
          });
    }
  }
}
