/*
 * Forwards a successful cancel to the invited player's inbox by publishing a
 * CancelGuildInvitationNotificationSharedCommand that carries the guild id.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class CancelGuildInviteSuccessfulCommand : Brivatec.Sdk.TrustedCommand
  {
    public System.Guid GuildId;
    
    public System.Guid InboxId;
    
    public CancelGuildInviteSuccessfulCommand()
    {
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      context.PublishCommand(this.InboxId, new CancelGuildInvitationNotificationSharedCommand
          {
              GuildId = this.GuildId
          });
    }
  }
}
