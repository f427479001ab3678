/*
 * Reports a rejected join to the requester's inbox. Execute publishes an
 * AddGuildResponseSharedCommand to the InboxId model with GuildId, Accepted = false, the context
 * time and the original Request. AcceptJoinRequestSharedCommand sends it when the guild has
 * already reached its member cap.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class AcceptJoinFailedCommand : Brivatec.Sdk.TrustedCommand
  {
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public PendingGuildJoinRequest Request;
    
    public AcceptJoinFailedCommand()
    {
    }
    
    public AcceptJoinFailedCommand(System.Guid guildId, System.Guid inboxId, PendingGuildJoinRequest request)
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
                  Accepted = false, 
                  Time = context.Time, 
                  Request = this.Request
              }
          });
    }
  }
}
