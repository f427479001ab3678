/*
 * Forwards a player's request to watch an underfire mission to the shared model whose id is
 * ModelId. It carries the reference to the player's social missions model, and the shared side
 * hands that reference back when it accepts the watcher.
 */
using System;

using Brivatec.Sdk;


namespace Pegasus.Model.Missions
{
    public class StartWatchingUnderfireMissionCommand : ModelCommand
    {
        public ModelRef<SocialMissionsModel> SocialMissions;
        public Guid ModelId;

        public StartWatchingUnderfireMissionCommand()
        {
        }

        public StartWatchingUnderfireMissionCommand(SocialMissionsModel socialMissions, Guid modelId)
        {
            SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
            ModelId = modelId;
        }

        public override void Execute(ModelCommandContext context)
        {
            // Publishing changes no local state. The player's list is updated only by the trusted
            // success command that the shared command sends back.
            context.PublishCommand(ModelId, new StartWatchingUnderfireMissionSharedCommand() { SocialMissions = this.SocialMissions });
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { SocialMissions };
        }
    }
}
