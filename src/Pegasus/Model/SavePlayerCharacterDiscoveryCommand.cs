using Brivatec.Sdk;
using Pegasus.Model.Discovery;

namespace Pegasus.Model
{
    /// <summary>
    /// Stores the discovery record of one character the player owns.
    /// </summary>
    public class SavePlayerCharacterDiscoveryCommand : ModelCommand
    {
        public PlayerCharacterDiscovery Character;

        public SavePlayerCharacterDiscoveryCommand()
        {
        }

        public SavePlayerCharacterDiscoveryCommand(PlayerCharacterDiscovery character)
        {
            Character = character;
        }

        public override void Execute(ModelCommandContext context)
        {
            context.SaveDiscoverable(Character);
        }
    }
}
