/*
 * Starts cancelling a guild invitation. Execute copies the rank table from content. It publishes a
 * CancelGuildInvitationCommandSharedCommand with the target, the target inbox and the context
 * time.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  public class CancelGuildInvitationCommand : Brivatec.Sdk.ModelCommand
  {
    public Brivatec.Sdk.ModelRef<PlayerModel> Player;
    
    public System.Guid TargetId;
    
    public System.Guid InboxId;
    
    public CancelGuildInvitationCommand()
    {
    }
    
    public CancelGuildInvitationCommand(System.Guid targetId, System.Guid inboxId, PlayerModel player)
    {
      this.Player = new Brivatec.Sdk.ModelRef<PlayerModel>(player);
      this.TargetId = targetId;
      this.InboxId = inboxId;
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      System.Collections.Generic.List<GuildRanksCopy> ranks = GuildModel.GetGuildRanksCopy(context.ContentManager.GetContent<Pegasus.Model.GuildRanksList>("BinaryGed/GuildRanksList"));
      // The destination guild is read from the referenced player's GuildId rather than passed in.
      context.PublishCommand(this.Player.Ref.GuildId, new Pegasus.Model.Guilds.CancelGuildInvitationCommandSharedCommand
          {
              TargetId = this.TargetId, 
              GuildRanks = ranks, 
              InboxId = this.InboxId,
              Time = context.Time
          });
    }

    public override Brivatec.Sdk.ModelRef[] GetModelRefs()
    {
      return new Brivatec.Sdk.ModelRef[] {
                this.Player};
    }
  }
}
