/*
 * Cancels an Underfire mission in two steps. The model command publishes a shared command to the
 * shared model with the given id, carrying the inventory and social mission references. If
 * cancelling is allowed, the shared command sends a trusted
 * CancelUnderfireMissionSuccessfulCommand with the owner's characters. Cancelling needs at most
 * one participant, a mission not yet started, and a sender who is the owner and is listed among
 * the participants. If any condition fails, the shared command returns with no effect.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;

namespace Pegasus.Model.Missions
{
    public class CancelUnderfireMissionCommand : Brivatec.Sdk.ModelCommand
    {
        public Guid ModelId;
        public ModelRef<CharacterInventoryModel> Inventory;
        public ModelRef<SocialMissionsModel> SocialMissions;

        #region ModelCommand Methods

        public CancelUnderfireMissionCommand()
        {
        }

        public CancelUnderfireMissionCommand(CharacterInventoryModel inventory, SocialMissionsModel socialMissions, Guid modelId)
        {
            ModelId = modelId;
            Inventory = new ModelRef<CharacterInventoryModel>(inventory);
            SocialMissions = new ModelRef<SocialMissionsModel>(socialMissions);
        }

        public override void Execute(Brivatec.Sdk.ModelCommandContext context)
        {
            // The references are copied into the shared command so they can be forwarded with the
            // trusted command.
            context.PublishCommand(ModelId, new CancelUnderfireMissionSharedCommand()
            {
                Inventory = Inventory,
                SocialMissions = SocialMissions,
            });
        }

        public override Brivatec.Sdk.ModelRef[] GetModelRefs()
        {
            return new Brivatec.Sdk.ModelRef[]
            {
                Inventory,
                SocialMissions
            };
        }

        #endregion
    }

    public class CancelUnderfireMissionSharedCommand : Brivatec.Sdk.ISharedCommand
    {
        public List<long> PlayerCharacterRefIds;
        public ModelRef<CharacterInventoryModel> Inventory;
        public ModelRef<SocialMissionsModel> SocialMissions;

        public CancelUnderfireMissionSharedCommand()
        {
        }

        public void Execute(Brivatec.Sdk.SharedCommandContext context)
        {
            // The cast needs the shared model to be an UnderfireMissionSharedModel.
            UnderfireMissionSharedModel missionSharedModel = (UnderfireMissionSharedModel)context.SharedModel;

            // only allow Cancel if there is only one participant
            if (missionSharedModel.Participants.Count > 1)
            {
                return;
            }

            if (missionSharedModel.IsStarted)
            {
                return;
            }

            if (context.SenderId != missionSharedModel.OwnerId)
            {
                return;
            }

            // After the count check, this can only find the single participant; an owner not
            // listed as a participant stops here.
            int playerIndex = missionSharedModel.Participants.FindIndex(item => item.PlayerId == context.SenderId);
            if (playerIndex < 0)
            {
                return;
            }

            // The character ids come from the shared model's record of the owner, and ModelId is
            // the shared model's own id from the context.
            context.SendTrustedCommand(new CancelUnderfireMissionSuccessfulCommand()
            {
                Inventory = Inventory,
                PlayerCharacterRefIds = missionSharedModel.Participants[playerIndex].Characters,
                SocialMissions = SocialMissions,
                ModelId = context.SharedModelId
            });
        }
    }
}
