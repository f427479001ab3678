/*
 * Runs against the shared underfire mission model. It adds the sender as a watcher when the sender
 * is not already watching and a slot for others is free. It then sends a trusted success command
 * carrying the shared model id, so the sender's own mission list can record it.
 */
using Brivatec.Sdk;


namespace Pegasus.Model.Missions
{
    public class StartWatchingUnderfireMissionSharedCommand : ISharedCommand
    {
        public ModelRef<SocialMissionsModel> SocialMissions;

        public StartWatchingUnderfireMissionSharedCommand()
        {
        }

        public void Execute(SharedCommandContext context)
        {
            var shared = (UnderfireMissionSharedModel) context.SharedModel;
            // A sender who is already watching is ignored, so a repeated request adds no duplicate
            // watcher and sends no second success.
            if(shared.Watchers.FindIndex(item => item.PlayerId == context.SenderId) < 0)
            {
                // When the slots are full the request is dropped without any reply. A
                // ViewSlotsForOthers of 0 admits nobody.
                if(shared.Watchers.Count < shared.ViewSlotsForOthers)
                {
                    var watcher = new UnderfireMissionSharedModel.WatchingPlayer();
                    watcher.PlayerId = context.SenderId;

                    shared.Watchers.Add(watcher);

                    context.SendTrustedCommand(new StartWatchingUnderfireMissionSuccessfulCommand() { SocialMissions = this.SocialMissions, ModelId = context.SharedModelId } );
                }
            }
        }
    }
}
