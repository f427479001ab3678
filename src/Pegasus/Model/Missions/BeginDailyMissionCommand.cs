/*
 * Starts a daily dungeon battle. Execute checks that the daily dungeon feature is unlocked for the
 * player's level, finds the chosen mission and checks its cost with the cashier. It then builds an
 * encounter from the chosen player characters and the mission's enemy waves and starts it on the
 * Pegasus combat model, creating that model if needed. The combat model is told which daily
 * dungeon and mission it runs, and the Pegasus model records the battle type, mission ref id and
 * scene. Every failed check throws before any model is created or changed.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Utils;

namespace Pegasus.Model.Missions
{
    public class BeginDailyMissionCommand : Brivatec.Sdk.ModelCommand
    {
        public ModelRef<PegasusModel> Pegasus;
        public List<long> PlayerCharacterRefIds;
        public ModelRef<DailyDungeonModel> DailyDungeonModel;
        public long DailyDungeonMissionRefId;
        public ModelRef<CharacterInventoryModel> Inventory;
        public ModelRef<CashierModel> Cashier;
        public String BattleScene;

        #region ModelCommand Methods

        public BeginDailyMissionCommand()
        {
        }

        public BeginDailyMissionCommand(PegasusModel pegasus, List<long> playerCharacterRefIds, DailyDungeonModel dailyDungeonModel, long dailyDungeonMissionRefId, CharacterInventoryModel inventory, CashierModel cashier, String battleScene)
        {
            Pegasus = new ModelRef<PegasusModel>(pegasus);
            PlayerCharacterRefIds = playerCharacterRefIds;
            DailyDungeonModel = new ModelRef<DailyDungeonModel>(dailyDungeonModel);
            DailyDungeonMissionRefId = dailyDungeonMissionRefId;
            Inventory = new ModelRef<CharacterInventoryModel>(inventory);
            Cashier = new ModelRef<CashierModel>(cashier);
            BattleScene = battleScene;
        }

        public override void Execute(Brivatec.Sdk.ModelCommandContext context)
        {
            // A feature level of 0 means no unlock is needed and the check is skipped. Otherwise
            // HasUnlockedFeature decides from the player's current level.
            if (PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.DailyDungeon1) != 0
                && !PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.DailyDungeon1, Pegasus.Ref.Player.Level))
            {
                throw new Exception($"Feature {LevelupFeature.DailyDungeon1} not unlocked");
            }

            // When no mission comes back for the ref id, the command aborts.
            DailyDungeonMission mission = DailyDungeonModel.Ref.GetMissionByRefId(DailyDungeonMissionRefId);
            if (mission == null)
            {
                throw new Exception($"Mission not found");
            }

            // Check cost
            bool costDeducted = Cashier.Ref.CanAfford(mission.Data.CostType, mission.Data.Cost, context.Time);
            // Here the cost comes straight from the mission data, with no difficulty adjustment.
            if (!costDeducted)
            {
                throw new Exception($"Can't afford to start the mission");
            }

            if (Pegasus.Ref.Combat == null)
            {
                Pegasus.Ref.Combat = context.ModelService.Create<CombatModel>();
            }

            CombatModel.Encounter encounter = new CombatModel.Encounter();
            // Seeding with the command time ties the encounter's randomness to context.Time.
            encounter.RandomSeed = context.Time;

            for (int i = 0; i < PlayerCharacterRefIds.Count; i++)
            {
                CharacterModel character = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
                encounter.PlayerCharacters.Add(character);
            }

            // Each mission wave becomes one EnemyWave. Enemy, Level and Rarity are parallel arrays
            // read with the same index, so Level and Rarity must be at least as long as Enemy;
            // with two enemies, Level[0] and Level[1] are used.
            for (int i = 0; i < mission.Waves.Count; i++)
            {
                CombatModel.EnemyWave wave = new CombatModel.EnemyWave();
                String[] enemyIds = mission.Waves[i].Enemy;
                int[] enemyLevels = mission.Waves[i].Level;
                int[] rarityLevels = mission.Waves[i].Rarity;

                for (int j = 0; j < enemyIds.Length; j++)
                {
                    CharacterModel enemy = context.ModelService.Create<CharacterModel>();

                    var stats = context.ModelService.Create<CharacterStatsModel>();
                    var progression = context.ModelService.Create<CharacterProgressionModel>();
                    var arsenal = context.ModelService.Create<CharacterMemoryContainerModel>();

                    enemy.Init(
                    context,
                    enemyIds[j],
                    enemyLevels[j],
                    rarityLevels[j],
                    progression,
                    arsenal,
                    stats);
                    wave.EnemyCharacters.Add(enemy);
                }
                encounter.EnemyWaves.Add(wave);
            }

            var combatModel = Pegasus.Ref.Combat;

            // A fresh ModelRef to the same daily dungeon model is stored, and SetContext hands it
            // the current command context before the encounter starts.
            combatModel.DailyDungeonModel = new ModelRef<DailyDungeonModel>(this.DailyDungeonModel.Ref);
            combatModel.DailyDungeonModel.Ref.SetContext(context);
            // The mission ref id is kept on the combat model and also as CurrentBattleRefId below.
            combatModel.MissionRefId = DailyDungeonMissionRefId;

            combatModel.StartEncounter(encounter, context);

            Pegasus.Ref.CurrentBattleType = PegasusModel.CombatMissionType.DailyDungeon;
            Pegasus.Ref.CurrentBattleRefId = DailyDungeonMissionRefId;
            Pegasus.Ref.CurrentBattleScene = BattleScene;
        }

        /// <summary>
        /// Only model references are listed; the mission ref id, character ids and scene are plain
        /// values.
        /// </summary>
        public override Brivatec.Sdk.ModelRef[] GetModelRefs()
        {
            return new Brivatec.Sdk.ModelRef[]
            {
                Pegasus,
                DailyDungeonModel,
                Inventory,
                Cashier,
            };
        }

        #endregion

    }
}
