/*
 * Lets a player call for support on an Underfire mission. The model command only publishes a
 * shared command to the shared model with the given id. That shared command sets SupportCalled
 * when the sender is the mission owner and leaves the model unchanged for any other sender.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
    public class CallForHelpUnderfireMissionCommand : Brivatec.Sdk.ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public Guid ModelId;

        #region ModelCommand Methods

        public CallForHelpUnderfireMissionCommand()
        {
        }

        public CallForHelpUnderfireMissionCommand(PlayerModel player, Guid modelId)
        {
            Player = new ModelRef<PlayerModel>(player);
            ModelId = modelId;
        }

        public override void Execute(Brivatec.Sdk.ModelCommandContext context)
        {
            // The shared command carries no data; the sender and target model come from the shared
            // command context.
            context.PublishCommand(ModelId, new CallForHelpWatchingUnderfireMissionSharedCommand());
        }

        public override Brivatec.Sdk.ModelRef[] GetModelRefs()
        {
            return new Brivatec.Sdk.ModelRef[]
            {
                Player
            };
        }

        #endregion
    }

    public class CallForHelpWatchingUnderfireMissionSharedCommand : Brivatec.Sdk.ISharedCommand
    {
        public CallForHelpWatchingUnderfireMissionSharedCommand()
        {
        }

        public void Execute(Brivatec.Sdk.SharedCommandContext context)
        {
            // The cast needs the target shared model to be an UnderfireMissionSharedModel; any
            // other type throws InvalidCastException.
            UnderfireMissionSharedModel missionSharedModel = (UnderfireMissionSharedModel)context.SharedModel;
            
            // only want the owner to to make the call
            if (missionSharedModel.OwnerId != context.SenderId)
            {
                return;
            }

            missionSharedModel.SupportCalled = true;
        }
    }
}
