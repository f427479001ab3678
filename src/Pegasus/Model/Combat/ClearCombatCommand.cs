using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
    /// <summary>
    /// Clears combat model of a PegasusModel (useful when the battle is finished).
    /// </summary>
    public class ClearCombatCommand : ModelCommand
    {
        public ModelRef<PegasusModel> Pegasus;
        
        public ClearCombatCommand()
        {
        }
        
        public ClearCombatCommand(PegasusModel pegasus)
        {
            this.Pegasus = new ModelRef<PegasusModel>(pegasus);
        }

        public override void Execute(ModelCommandContext context)
        {
            // Only the combat reference is dropped. CurrentBattleType, CurrentBattleRefId and
            // CurrentBattleScene keep their last values.
            this.Pegasus.Ref.Combat = null;
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {this.Pegasus};
        }
    }
}
