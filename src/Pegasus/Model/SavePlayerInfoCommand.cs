using Brivatec.Sdk;
using Pegasus.Model.Discovery;

namespace Pegasus.Model
{
    /// <summary>
    /// Stores the player's own discovery profile (name, level, leader...) under the player's id,
    /// so other players can find it.
    /// </summary>
    public class SavePlayerInfoCommand : ModelCommand
    {
        public PlayerDataInfoDiscovery Info;

        public SavePlayerInfoCommand()
        {
        }

        public SavePlayerInfoCommand(PlayerDataInfoDiscovery info)
        {
            Info = info;
        }

        public override void Execute(ModelCommandContext context)
        {
            context.SaveDiscoverable(Info);
        }
    }
}
