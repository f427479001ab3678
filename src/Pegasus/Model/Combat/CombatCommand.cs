/*
 * Base type for combat commands: Execute runs an optional before hook, the subclass's combat logic
 * and then an optional after hook, always in that order. The command reports its Pegasus model
 * reference through GetModelRefs.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Combat
{
    public abstract class CombatCommand : ModelCommand
    {
        public ModelRef<PegasusModel> Pegasus;
        
        protected abstract void ExecuteCombatCommand(ModelCommandContext context);

        protected CombatCommand()
        {
        }

        protected CombatCommand(PegasusModel pegasus)
        {
            Pegasus = new ModelRef<PegasusModel>(pegasus);
        }

        protected virtual void BeforeExecuteCombatCommand(ModelCommandContext context)
        {
        }

        protected virtual void AfterExecuteCombatCommand(ModelCommandContext context)
        {
        }

        public override void Execute(ModelCommandContext context)
        {
            BeforeExecuteCombatCommand(context);
            ExecuteCombatCommand(context);
            AfterExecuteCombatCommand(context);
        }

        public override ModelRef[] GetModelRefs()
        {
            // Only Pegasus is reported, so a subclass holding further references reports them only
            // by overriding this.
            return new ModelRef[]{Pegasus};
        }
    }
}
