using Brivatec.Sdk;

namespace Pegasus.Model
{
    /// <summary>
    /// The levels gained have been shown to the player (the levelup popup has closed): none is
    /// pending any more.
    /// </summary>
    public class ShowPendingLevelsCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;

        public ShowPendingLevelsCommand()
        {
        }

        public ShowPendingLevelsCommand(PlayerModel player)
        {
            Player = new ModelRef<PlayerModel>(player);
        }

        public override void Execute(ModelCommandContext context)
        {
            Player.Ref.PendingLevels = 0;
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { Player };
        }
    }
}
