/*
 * Command that enforces the battle speed feature gate, then has combat advance after autoplay
 * using the cashier.
 */
using Pegasus.Utils;

namespace Pegasus.Model.Combat {
  public class StartAutoplayCommand : CombatCommand{
    public StartAutoplayCommand() {
    }

    public StartAutoplayCommand(PegasusModel pegasus) 
      : base(pegasus){
      
    }

    protected override void ExecuteCombatCommand(Brivatec.Sdk.ModelCommandContext context) {
      // A required level of 0 means the feature has no gate; otherwise the player's current level
      // must have unlocked it, or the command throws.
      if (PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.BattleSpeed) != 0 
        && !PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.BattleSpeed, Pegasus.Ref.Player.Level)) {
        throw new System.Exception("Feature " + LevelupFeature.BattleSpeed + " not unlocked");
      }
      Pegasus.Ref.Combat.AdvanceAfterAutoplay(context, Pegasus.Ref.Cashier);
    }
  }
}
