/*
 * Starts a combat encounter for the current mission of the current case. Execute checks that the
 * cashier can cover the cost, makes sure a combat model exists and collects the chosen player
 * characters from the inventory. It then has CreateEnemies build one enemy wave per battle entry,
 * links the current case to the combat model and starts the encounter. CreateEnemies is virtual so
 * a subclass can pick enemy levels and rarities another way. The parameterless constructor leaves
 * every field unset.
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
  public class BeginCampaignMissionCommand : Brivatec.Sdk.ModelCommand
  {
    public ModelRef<PegasusModel> Pegasus;
    /// <summary>
    /// Inventory ids of the player characters, added to the encounter in this order.
    /// </summary>
    public List<long> PlayerCharacterRefIds;
    public ModelRef<CaseContainerModel> CaseContainerModel;
    public ModelRef<CharacterInventoryModel> Inventory;
    public ModelRef<CashierModel> Cashier;
    public String BattleScene;

    #region ModelCommand Methods

    public BeginCampaignMissionCommand()
    {
    }

    public BeginCampaignMissionCommand(PegasusModel pegasus, List<long> playerCharacterRefIds, CaseContainerModel campaignMissionModel, CharacterInventoryModel inventory, CashierModel cashier, String battleScene)
    {
      Pegasus = new ModelRef<PegasusModel>(pegasus);
      PlayerCharacterRefIds = playerCharacterRefIds;
      CaseContainerModel = new ModelRef<CaseContainerModel>(campaignMissionModel);
      Inventory = new ModelRef<CharacterInventoryModel>(inventory);
      Cashier = new ModelRef<CashierModel>(cashier);
      BattleScene = battleScene;
    }

    public override void Execute(Brivatec.Sdk.ModelCommandContext context)
    {
      CaseProgressionModel caseProgressionModel = CaseContainerModel.Ref.GetCurrentCase(context.ContentManager);
      var campaignMission = caseProgressionModel.GetCurrentMission(context.ContentManager);

      // Check cost
      bool costDeducted = Cashier.Ref.CanAfford(campaignMission[0].CostType, caseProgressionModel.GetCost(campaignMission[0],caseProgressionModel.Difficulty), context.Time);
      // The cost type and amount come only from the first battle entry, with the amount adjusted
      // for the case's difficulty. An empty mission list fails on that index. A false result
      // throws before any model is created or changed.
      if (!costDeducted)
      {
        throw new System.Exception("Can't afford to start the mission");
      }

      // The combat model is created only when absent; otherwise the existing one is reused for
      // this encounter.
      if (Pegasus.Ref.Combat == null)
      {
        Pegasus.Ref.Combat = context.ModelService.Create<CombatModel>();
      }

      CombatModel.Encounter encounter = new CombatModel.Encounter();
      // The encounter's random seed is the command time, so it follows context.Time.
      encounter.RandomSeed = context.Time;

      for (int i = 0; i < PlayerCharacterRefIds.Count; i++)
      {
        CharacterModel character = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
        encounter.PlayerCharacters.Add(character);
      }

      CreateEnemies(context,campaignMission,caseProgressionModel,encounter);

      var combatModel = Pegasus.Ref.Combat;
      // GetCurrentCase is called again here, and the combat model gets a reference to the case
      // before StartEncounter runs.
      combatModel.CaseProgression = new ModelRef<CaseProgressionModel>(CaseContainerModel.Ref.GetCurrentCase(context.ContentManager));
      combatModel.StartEncounter(encounter, context);

      // Battle type and scene are recorded only once the encounter has been started.
      Pegasus.Ref.CurrentBattleType = PegasusModel.CombatMissionType.CaseFileMission;
      Pegasus.Ref.CurrentBattleScene = BattleScene;
    }
    /// <summary>
    /// Builds one EnemyWave per StoryBattles entry, in list order. Enemy ids, levels and rarities
    /// are parallel arrays read with the same index j, so levels and rarities need at least as many
    /// elements as ids. For example, three ids read levels[0] to levels[2]. Each enemy gets its own
    /// newly created stats, progression and arsenal models before Init.
    /// </summary>
    public virtual void CreateEnemies(Brivatec.Sdk.ModelCommandContext context, List<StoryBattles> mission, CaseProgressionModel caseProgressionModel, CombatModel.Encounter encounter)
    {
      for (int i = 0; i < mission.Count; i++)
      {
        CombatModel.EnemyWave wave = new CombatModel.EnemyWave();
        var enemyId = mission[i].GetEnemyId();
        int[] enemyLevel = caseProgressionModel.GetEnemyLevel(mission[i], caseProgressionModel.Difficulty);
        int[] enemyRarity = caseProgressionModel.GetEnemyRarity(mission[i], caseProgressionModel.Difficulty);

        for (int j = 0; j < enemyId.Length; j++)
        {
          CharacterModel enemy = context.ModelService.Create<CharacterModel>();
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
    /// Only model references are listed; PlayerCharacterRefIds and BattleScene are plain values.
    /// </summary>
    public override Brivatec.Sdk.ModelRef[] GetModelRefs()
    {
      return new Brivatec.Sdk.ModelRef[]
      {
          Pegasus,
          CaseContainerModel,
          Inventory,
          Cashier,
      };
    }

    #endregion

  }
}
