using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
    /// <summary>
    /// Sets the player's name and marks it as chosen, so the enter-name popup is not shown again.
    /// </summary>
    public class SetNameCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public string Name;

        public SetNameCommand()
        {
        }

        public SetNameCommand(PlayerModel player, string name)
        {
            Player = new ModelRef<PlayerModel>(player);
            Name = name;
        }

        public override void Execute(ModelCommandContext context)
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new Exception("Player name is empty");
            }

            Player.Ref.Name = Name;
            Player.Ref.IsNameSetted = true;
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Player};
        }
    }
}
