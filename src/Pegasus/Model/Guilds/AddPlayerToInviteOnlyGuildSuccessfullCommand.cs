/*
 * After an invite-only join succeeds, publishes RemoveGuildInvitationNotificationSharedCommand
 * with GuildId to the inbox whose id is read from the referenced player model's InboxId.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class AddPlayerToInviteOnlyGuildSuccessfullCommand : Brivatec.Sdk.TrustedCommand
  {
    public System.Guid GuildId;
    
    public Brivatec.Sdk.ModelRef<PlayerModel> Player;
    
    public AddPlayerToInviteOnlyGuildSuccessfullCommand()
    {
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      context.PublishCommand(this.Player.Ref.InboxId, new RemoveGuildInvitationNotificationSharedCommand
          {
              GuildId = this.GuildId
          });
    }

    public override Brivatec.Sdk.ModelRef[] GetModelRefs()
    {
      return new Brivatec.Sdk.ModelRef[] {
                this.Player};
    }
  }
}
