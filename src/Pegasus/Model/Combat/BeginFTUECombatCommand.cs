/*
 * Sets up and starts a scripted first-time-user battle with the same steps as the solo clue
 * mission setup, but without a cost check, power ratings or a loaned character. The constructor
 * copies the battle definitions for the given ftue id into FTUEBattle, so the enemy list is fixed
 * when the command is built. BeforeExecuteCombatCommand creates the CombatModel if it is missing,
 * packs the chosen player characters into an Encounter along with one enemy wave for each
 * FTUEBattles entry, and links the combat and the Pegasus battle fields to the FTUE model.
 * ExecuteCombatCommand starts that encounter and AfterExecuteCombatCommand clears it.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.FirstTimeUserExperience;

namespace Pegasus.Model.Combat
{
	public class BeginFTUECombatCommand : CombatCommand
	{
		public List<long> PlayerCharacterRefIds;
		public ModelRef<CharacterInventoryModel> Inventory;
		public ModelRef<FTUEBattlesModel> FTUEBattlesModelDynamic;
		/// <summary>
		/// Filled once in the constructor and later assigned to the combat model, so the combat and
		/// this command refer to the same list.
		/// </summary>
		public List<FTUEBattles> FTUEBattle;
		public ModelRef<CashierModel> Cashier;
		public string BattleScene;

		private CombatModel.Encounter _encounter;

		public BeginFTUECombatCommand() : base()
		{
		}

		public BeginFTUECombatCommand(PegasusModel pegasus,
			List<long> playerCharacterRefIds, string ftueId,
			CharacterInventoryModel inventory,
			FTUEBattlesModel ftueBattlesModelDynamic,
			CashierModel cashier, string battleScene)
			: base(pegasus)
		{
			this.PlayerCharacterRefIds = playerCharacterRefIds;
			this.Inventory = new ModelRef<CharacterInventoryModel>(inventory);
			this.FTUEBattlesModelDynamic = new ModelRef<FTUEBattlesModel>(ftueBattlesModelDynamic);
			// Reads through the ref created on the line above, so FTUEBattlesModelDynamic must be
			// assigned first.
			this.FTUEBattle = new List<FTUEBattles>(FTUEBattlesModelDynamic.Ref.GetFTUEBattleDetailsForId(ftueId));
			this.Cashier = new ModelRef<CashierModel>(cashier);

			this.BattleScene = battleScene;
		}

		protected override void BeforeExecuteCombatCommand(ModelCommandContext context)
		{

			//create combat if doesn't exist
			if (this.Pegasus.Ref.Combat == null)
			{
				Pegasus.Ref.Combat = context.ModelService.Create<CombatModel>();
			}

			CharactersList charactersReader = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");

			//pack the battle ready state into encounter
			this._encounter = new CombatModel.Encounter();
			// Seeded from the command time, as in the solo mission setup.
			this._encounter.RandomSeed = context.Time;

			//process players first
			for (int counter = 0; counter < PlayerCharacterRefIds.Count; counter++)
			{
				CharacterModel playerModel = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[counter]);

				this._encounter.PlayerCharacters.Add(playerModel);
			}

			// Only stats are refreshed here; no power rating is summed for the players or the
			// enemies.
			for (int counter = 0; counter < this._encounter.PlayerCharacters.Count; counter++)
			{
				this._encounter.PlayerCharacters[counter].UpdateStats(context.ContentManager);
			}

			// Each FTUEBattles entry becomes one enemy wave, in list order.
			for (int counter = 0; counter < FTUEBattle.Count; counter++)
			{
				CombatModel.EnemyWave enemyWave = new CombatModel.EnemyWave();

				//iterate over all characters in wave
				for (int nextEnemyCounter = 0; nextEnemyCounter < FTUEBattle[counter].GetEnemyID().Length; nextEnemyCounter++)
				{
					Characters characters = null;                    
					//iterate over master list, finding the character with required ID
                    string charID = FTUEBattle[counter].GetEnemyID()[nextEnemyCounter];
                    // Linear search for the first CharactersList row whose Id equals this enemy
                    // id.
                    for (int listCounter = 0; listCounter < charactersReader.Count; listCounter++)
					{
                        if (charactersReader[listCounter].Id == charID)
						{
							characters = charactersReader[listCounter];
							break;
						}
					}

					CharacterModel characterModel = context.ModelService.Create<CharacterModel>();
					CharacterStatsModel characterStatsModel = context.ModelService.Create<CharacterStatsModel>();
					CharacterProgressionModel characterProgressionModel =
						context.ModelService.Create<CharacterProgressionModel>();
					CharacterMemoryContainerModel characterMemoryContainerModel =
						context.ModelService.Create<CharacterMemoryContainerModel>();

					// GetEnemyID, GetEnemyLevel and GetEnemyRarity are read as parallel arrays, so
					// index 1 takes the second id with the second level and the second rarity.
					characterModel.Init(context,
						characters.Id, 
						FTUEBattle[counter].GetEnemyLevel()[nextEnemyCounter], 
						FTUEBattle[counter].GetEnemyRarity()[nextEnemyCounter], 
						characterProgressionModel,
						characterMemoryContainerModel,
						characterStatsModel);
					characterModel.UpdateStats(context.ContentManager);
					
					enemyWave.EnemyCharacters.Add(characterModel);
				}

				_encounter.EnemyWaves.Add(enemyWave);
			}

			CombatModel combat = this.Pegasus.Ref.Combat;
			combat.FTUEBattlesModel = new ModelRef<FTUEBattlesModel>(this.FTUEBattlesModelDynamic.Ref);
			combat.FTUEBattle = this.FTUEBattle;
			this.Pegasus.Ref.CurrentBattleType = PegasusModel.CombatMissionType.FTUEBattle;
			// Records the ref id of the FTUE battles model as a whole, not of a single battle
			// entry.
			this.Pegasus.Ref.CurrentBattleRefId = this.FTUEBattlesModelDynamic.RefId;
			this.Pegasus.Ref.CurrentBattleScene = this.BattleScene;
		}

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			// Runs the base class's before step, then starts the encounter built in
			// BeforeExecuteCombatCommand.
			base.BeforeExecuteCombatCommand(context);
			this.Pegasus.Ref.Combat.StartEncounter(this._encounter, context);
		}

		protected override void AfterExecuteCombatCommand(ModelCommandContext context)
		{
			base.AfterExecuteCombatCommand(context);
			// Drops the encounter after the base after step, so each run has to build a new one.
			this._encounter = null;
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] {Pegasus, Inventory, FTUEBattlesModelDynamic, Cashier};
		}
	}
}
