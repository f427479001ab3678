/*
 * Starts a timed mission without any battle. After the feature-unlock check, Execute looks up the
 * mission progress by ref id and refuses one that has already started. It then validates each
 * chosen character, reserves it, adds it to the participants and adds its bonus-weighted power
 * rating to a running total. The total becomes TeamPower, and the start time and started flag are
 * set last.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Utils;

namespace Pegasus.Model.Missions
{
    public class BeginTimedMissionCommand : Brivatec.Sdk.ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public long SelectedMissionRefId;
        public List<long> PlayerCharacterRefIds;
        public ModelRef<TimedMissionModel> TimedMissionModel;
        public ModelRef<CharacterInventoryModel> Inventory;
        public ModelRef<CashierModel> Cashier;

        #region ModelCommand Methods

        public BeginTimedMissionCommand()
        {
        }

        public BeginTimedMissionCommand(PlayerModel player, long selectedMissionRefId, List<long> playerCharacterRefIds, TimedMissionModel timedMissionModel, CharacterInventoryModel inventory, CashierModel cashier)
        {
            Player = new ModelRef<PlayerModel>(player);
            SelectedMissionRefId = selectedMissionRefId;
            PlayerCharacterRefIds = playerCharacterRefIds;
            TimedMissionModel = new ModelRef<TimedMissionModel>(timedMissionModel);
            Inventory = new ModelRef<CharacterInventoryModel>(inventory);
            Cashier = new ModelRef<CashierModel>(cashier);
        }

        public override void Execute(Brivatec.Sdk.ModelCommandContext context)
        {
            // A feature level of 0 skips the unlock check; otherwise the player's level must have
            // unlocked TimedMissions.
            if (PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.TimedMissions) != 0
                && !PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.TimedMissions, Player.Ref.Level))
            {
                throw new Exception($"Feature {LevelupFeature.TimedMissions} not unlocked");
            }

            TimedMissionProgress mission = TimedMissionModel.Ref.GetMissionProgressByRefId(SelectedMissionRefId);
            // The error lists each current mission's ref id followed by a comma, e.g. "Available
            // ids:4,7,".
            if (mission == null)
            {
                string ids = "Available ids:";
                for (int i = 0; i < TimedMissionModel.Ref.CurrentMissions.Count; ++i)
                {
                    ids += TimedMissionModel.Ref.CurrentMissions[i].RefId + ",";
                }
                throw new Exception($"No mission found with refid={SelectedMissionRefId} from {ids}");
            }

            if (mission.IsStarted)
            {
                throw new Exception($"Mission already started");
            }

            // Calculate power
            FixedPoint power = (FixedPoint)0L;

            // Each character is checked, reserved and added to Participants before the next one is
            // looked up.
            for (int i = 0; i < PlayerCharacterRefIds.Count; i++)
            {
                CharacterModel character = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
                if (character.IsReserved)
                {
                    throw new Exception($"Character is already reserved");
                }

                // Rarity must lie between RarityMin and RarityMax inclusive; with min 2 and max 4,
                // rarities 2, 3 and 4 pass.
                if (character.Progression.Rarity < mission.MissionData.RarityMin)
                {
                    throw new Exception($"Character rarity too low for the mission");
                }

                if (character.Progression.Rarity > mission.MissionData.RarityMax)
                {
                    throw new Exception($"Character rarity too high for the mission");
                }

                mission.Participants.Add(PlayerCharacterRefIds[i]);

                character.IsReserved = true;
                // Stats are refreshed before the bonus checks and the power rating read them.
                character.UpdateStats(context.ContentManager);

                // The bonus is a percentage that starts at 100, and each matching condition adds
                // its amount. The power rating is then scaled by bonus * 0.01. For example, rating
                // 500 with one match worth 20 adds 500 * 120 * 0.01 = 600.
                FixedPoint bonus = (FixedPoint)100L;
                if (character.StatsModel.Stats.CharacterClass.FinalValue == mission.MissionData.BonusAlignmentId)
                {
                    bonus += mission.MissionData.AlignmentBonusAmount;
                }
                if (character.StatsModel.Stats.CharacterType.FinalValue == mission.MissionData.BonusClassId)
                {
                    bonus += mission.MissionData.ClassBonusAmount;
                }
                if (HasStatBonus(mission.MissionData.BonusStatId, mission.MissionData.BonusStatRequiredAmount, character))
                {
                    bonus += mission.MissionData.StatBonusAmount;
                }
                if (character.Id == mission.MissionData.CharacterBonus)
                {
                    bonus += mission.MissionData.AlignmentBonusAmount;
                }

                power += ((FixedPoint)character.GetPowerRating(context.ContentManager) * bonus * (FixedPoint)0.01f);
            }

            // These are reached only if every character passed the checks above.
            mission.TeamPower = power;
            mission.StartTime = context.Time;

            mission.IsStarted = true;
        }

        /// <summary>
        /// Reads the stat by casting statId to StatName. A missing stat or a value below amount
        /// gives no bonus; a value exactly equal to amount counts.
        /// </summary>
        bool HasStatBonus(int statId, int amount, CharacterModel character)
        {
           StatValue value = character.StatsModel.Stats[(StatName)statId];
           if (value != null && value.FinalValue >= amount)
           {
               return true;
           }

            return false; 
        }

        public override Brivatec.Sdk.ModelRef[] GetModelRefs()
        {
            return new Brivatec.Sdk.ModelRef[]
            {
                Player,
                TimedMissionModel,
                Inventory,
                Cashier,
            };
        }

        #endregion

    }
}
