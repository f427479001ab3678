/*
 * Campaign mission start whose base Execute still runs the cost check and encounter setup. Enemy
 * creation is replaced: when the first remaining FTUE entry asks for synthetic difficulty, enemy
 * levels and rarities come from the case progression's synthetic getters. Otherwise they come from
 * the difficulty-based getters. The FTUE model is added to the declared references.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Utils;


namespace Pegasus.Model.Missions
{
  public class BeginFTUECampaignMissionCommand : BeginCampaignMissionCommand
  {
    /// <summary>
    /// FTUE model whose first remaining entry decides which enemy level and rarity source is used.
    /// </summary>
    public ModelRef<FTUEModel> FTUEModel;

    #region ModelCommand Methods
    public BeginFTUECampaignMissionCommand()
    {
    }

    public BeginFTUECampaignMissionCommand(PegasusModel pegasus, List<long> playerCharacterRefIds, CaseContainerModel campaignMissionModel, CharacterInventoryModel inventory, CashierModel cashier, String battleScene, FTUEModel ftueModel)
      : base(pegasus, playerCharacterRefIds, campaignMissionModel, inventory, cashier, battleScene)
    {
      FTUEModel = new ModelRef<FTUEModel>(ftueModel);
    }
    public override void CreateEnemies(Brivatec.Sdk.ModelCommandContext context,List<StoryBattles> mission, CaseProgressionModel caseProgressionModel, CombatModel.Encounter encounter)
    {
      for (int i = 0; i < mission.Count; i++)
      {

        CombatModel.EnemyWave wave = new CombatModel.EnemyWave();
        var enemyId = mission[i].GetEnemyId();
        int[] enemyLevel;
        int[] enemyRarity;
        // Only RemainingFTUEList[0] is consulted, once per wave. A null first entry falls back to
        // the normal difficulty-based values.
        if (FTUEModel.Ref.RemainingFTUEList[0] != null && FTUEModel.Ref.RemainingFTUEList[0].ShouldEnableSyntheticDifficulty)
        {
          enemyLevel = caseProgressionModel.GetSyntheticEnemyLevel(mission[i]);
          enemyRarity = caseProgressionModel.GetSyntheticEnemyRarity(mission[i]);
        }
        else
        {
          enemyLevel = caseProgressionModel.GetEnemyLevel(mission[i], caseProgressionModel.Difficulty);
          enemyRarity = caseProgressionModel.GetEnemyRarity(mission[i], caseProgressionModel.Difficulty);
        }

        // Ids, levels and rarities are read with the same index whichever source supplied the
        // levels and rarities, so those arrays need at least as many elements as there are ids.
        for (int j = 0; j < enemyId.Length; j++)
        {
          var enemy = context.ModelService.Create<CharacterModel>();
          var stats = context.ModelService.Create<CharacterStatsModel>();
          var progression = context.ModelService.Create<CharacterProgressionModel>();
          var arsenal = context.ModelService.Create<CharacterMemoryContainerModel>();

          enemy.Init(
          context,
          enemyId[j],
          enemyLevel[j],
          enemyRarity[j],
          progression,
          arsenal,
          stats
          );
          wave.EnemyCharacters.Add(enemy);
        }
        encounter.EnemyWaves.Add(wave);
      }
    }

    /// <summary>
    /// This override replaces the base list rather than extending it, so it repeats the base
    /// references and adds FTUEModel.
    /// </summary>
    public override Brivatec.Sdk.ModelRef[] GetModelRefs()
    {
      return new Brivatec.Sdk.ModelRef[]
      {
          Pegasus,
          CaseContainerModel,
          Inventory,
          Cashier,
          FTUEModel,
      };
    }
    #endregion
  }
}
