/*
 * Requests that a player join an open guild. Execute reads the member cap from the first
 * ConfigList entry and publishes an AddPlayerToOpenGuildSharedCommand with the guild id, player
 * reference and cap to the guild's shared model.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class AddPlayerToOpenGuildCommand : Brivatec.Sdk.ModelCommand
  {
    public Brivatec.Sdk.ModelRef<PlayerModel> Player;
    
    public System.Guid GuildId;
    
    public AddPlayerToOpenGuildCommand()
    {
    }
    
    public AddPlayerToOpenGuildCommand(PlayerModel player, System.Guid guildId)
    {
      this.Player = new Brivatec.Sdk.ModelRef<PlayerModel>(player);
      this.GuildId = guildId;
    }
    
    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      Pegasus.Model.ConfigList config = context.ContentManager.GetContent<Pegasus.Model.ConfigList>("BinaryGed/ConfigList");
      int guildMax = config[0].GuildMemberCap;
      context.PublishCommand(this.GuildId, new Pegasus.Model.Guilds.AddPlayerToOpenGuildSharedCommand
          {
              GuildId = this.GuildId, 
              Player = this.Player, 
              MaxMembers = guildMax
          });
    }

    /// <summary>
    /// Player is the only model reference this command exposes.
    /// </summary>
    public override Brivatec.Sdk.ModelRef[] GetModelRefs()
    {
      return new Brivatec.Sdk.ModelRef[] {
                this.Player};
    }
  }
}
