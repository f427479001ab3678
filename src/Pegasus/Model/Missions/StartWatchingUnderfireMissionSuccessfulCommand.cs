/*
 * Runs on the player's side after the shared model has accepted a watcher. It adds the shared
 * model's id to the social missions list and skips ids already present, so repeated successes
 * leave a single entry.
 */
using System;

using Brivatec.Sdk;


namespace Pegasus.Model.Missions
{
    public class StartWatchingUnderfireMissionSuccessfulCommand : TrustedCommand
    {
        public ModelRef<SocialMissionsModel> SocialMissions;
        public Guid ModelId;

        public StartWatchingUnderfireMissionSuccessfulCommand()
        {
        }

        public override void Execute(ModelCommandContext context)
        {
            if (!SocialMissions.Ref.UnderfireMissions.Contains(ModelId))
            {
                SocialMissions.Ref.UnderfireMissions.Add(ModelId);
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { SocialMissions };
        }
    }
}
