namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  using Brivatec.Collections;
  
  public class CancelGuildInviteSuccessfulCommand : Brivatec.Sdk.TrustedCommand
  {
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public CancelGuildInviteSuccessfulCommand()
    {
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      context.PublishCommand(this.InboxId, new Model.Guilds.CancelGuildInvitationNotificationSharedCommand
          {
              GuildId = this.GuildId
          });
    }
  }
}
