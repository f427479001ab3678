/*
 * Sets up and starts a solo clue mission battle. BeforeExecuteCombatCommand checks that the
 * mission cost is affordable and creates a CombatModel on the Pegasus model if there is none. It
 * then packs an Encounter: the chosen player characters from inventory, an optional loaned
 * character built from its id, level and rarity, and one enemy wave for each group of mission
 * opponents, each enemy newly created and initialized. It also links the combat to the mission and
 * records the battle type, ref id and scene on the Pegasus model. ExecuteCombatCommand starts the
 * encounter built there, and AfterExecuteCombatCommand clears it.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.Missions;

namespace Pegasus.Model.Combat
{
	public class BeginCombatCommand : CombatCommand
	{
		public List<long> PlayerCharacterRefIds;
		public ModelRef<CharacterInventoryModel> Inventory;
		public ModelRef<SoloClueModel> SoloClueModelDynamic;
		public ModelRef<SoloClueMission> SoloClueMissionDynamic;
		public ModelRef<CashierModel> Cashier;
		public string BattleScene;
		/// <summary>
		/// When null, no loaned character joins the encounter; LoanedCharacterLevel and
		/// LoanedCharacterRarity are read only when it is set.
		/// </summary>
		public string LoanedCharacterId;
		public int LoanedCharacterLevel;
		public int LoanedCharacterRarity;

		/// <summary>
		/// Set by BeforeExecuteCombatCommand, used by ExecuteCombatCommand and set back to null by
		/// AfterExecuteCombatCommand, so it carries state only between those steps.
		/// </summary>
		private CombatModel.Encounter _encounter;

		public BeginCombatCommand() : base()
		{
		}

		public BeginCombatCommand(PegasusModel pegasus,
			List<long> playerCharacterRefIds,
			SoloClueMission soloClueMission,
			CharacterInventoryModel inventory,
			SoloClueModel soloClueModelDynamic,
			CashierModel cashier, string battleScene, string loadnedCharacterId, int loanedCharacterLevel, int loanedCharacterRarity)
			: base(pegasus)
		{
			this.PlayerCharacterRefIds = playerCharacterRefIds;
			this.Inventory = new ModelRef<CharacterInventoryModel>(inventory);
			this.SoloClueModelDynamic = new ModelRef<SoloClueModel>(soloClueModelDynamic);
			this.SoloClueMissionDynamic = new ModelRef<SoloClueMission>(soloClueMission);
			this.Cashier = new ModelRef<CashierModel>(cashier);

			this.BattleScene = battleScene;

			LoanedCharacterId = loadnedCharacterId;
			LoanedCharacterLevel = loanedCharacterLevel;
			LoanedCharacterRarity = loanedCharacterRarity;
		}

		protected override void BeforeExecuteCombatCommand(ModelCommandContext context)
		{
			//check if can pay
			if (!Cashier.Ref.CanAfford(SoloClueMissionDynamic.Ref.CostType,
				SoloClueMissionDynamic.Ref.Cost,
				context.Time))
			{
				// Thrown before any model is created, so an unaffordable mission leaves the
				// Pegasus model unchanged.
				throw new Exception("Can't afford to start the mission");
			}

			//create combat if doesn't exist
			if (this.Pegasus.Ref.Combat == null)
			{
				Pegasus.Ref.Combat = context.ModelService.Create<CombatModel>();
			}

			CharactersList charactersReader = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");

			//pack the battle ready state into encounter
			this._encounter = new CombatModel.Encounter();
			// The encounter's random seed is the command time, so two commands run at the same
			// time get the same seed.
			this._encounter.RandomSeed = context.Time;

			//process players first
			for (int counter = 0; counter < PlayerCharacterRefIds.Count; counter++)
			{
				CharacterModel playerModel = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[counter]);

				this._encounter.PlayerCharacters.Add(playerModel);
			}

			// Sums the ratings of the chosen characters after UpdateStats refreshes their stats;
			// the loaned character is added later and is not counted here.
			FixedPoint playerPowerRating = 0;
			for (int counter = 0; counter < this._encounter.PlayerCharacters.Count; counter++)
			{
				this._encounter.PlayerCharacters[counter].UpdateStats(context.ContentManager);
				playerPowerRating += this._encounter.PlayerCharacters[counter].GetPowerRating(context.ContentManager);
			}
			
			//process loaned character
			if (LoanedCharacterId != null)
			{
				CharacterModel loanedCharacter = context.ModelService.Create<CharacterModel>();
				CharacterStatsModel stats = context.ModelService.Create<CharacterStatsModel>();
				CharacterProgressionModel progression = context.ModelService.Create<CharacterProgressionModel>();
				CharacterMemoryContainerModel memoryContainer = context.ModelService.Create<CharacterMemoryContainerModel>();
				
				loanedCharacter.Init(context, LoanedCharacterId, LoanedCharacterLevel, LoanedCharacterRarity, progression, memoryContainer, stats);
				loanedCharacter.UpdateStats(context.ContentManager);
			
				this._encounter.PlayerCharacters.Add(loanedCharacter);
			}
			
			//process enemies now
			FixedPoint enemyPowerRating = 0;
			
			//get total enemy count
			int totalCharacterCount = 0;
			// Opponents is indexed by the integers 0 up to its key count, one wave for each key;
			// waves of 3 and 2 enemies give totalCharacterCount 5.
			for (int counter = 0; counter < SoloClueMissionDynamic.Ref.Opponents.Keys.Count; counter++)
			{
				totalCharacterCount += SoloClueMissionDynamic.Ref.Opponents[counter].Count;
			}

			for (int counter = 0; counter < SoloClueMissionDynamic.Ref.Opponents.Keys.Count; counter++)
			{
				CombatModel.EnemyWave enemyWave = new CombatModel.EnemyWave();

				//iterate over all characters in wave
				for (int nextEnemyCounter = 0; nextEnemyCounter < SoloClueMissionDynamic.Ref.Opponents[counter].Count; nextEnemyCounter++)
				{
					// Filled by a linear search for the first CharactersList row whose Id equals
					// this opponent's id.
					Characters characters = null;
					//iterate over master list, finding the character with required ID
					for (int listCounter = 0; listCounter < charactersReader.Count; listCounter++)
					{
						if (charactersReader[listCounter].Id == SoloClueMissionDynamic.Ref.Opponents[counter][nextEnemyCounter])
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
					
					// Level and rarity come from lists that run parallel to Opponents, at the same
					// wave and position as the opponent id.
					int level = SoloClueMissionDynamic.Ref.OpponentLevels[counter][nextEnemyCounter];
					int rarity = SoloClueMissionDynamic.Ref.OpponentRarities[counter][nextEnemyCounter];

					characterModel.Init(context,
						characters.Id, 
						level,
						rarity,
						characterProgressionModel,
						characterMemoryContainerModel,
						characterStatsModel);
					characterModel.UpdateStats(context.ContentManager);

					enemyPowerRating += characterModel.GetPowerRating(context.ContentManager);

					enemyWave.EnemyCharacters.Add(characterModel);
				}

				_encounter.EnemyWaves.Add(enemyWave);
			}

			CombatModel combat = this.Pegasus.Ref.Combat;
			// New refs point the combat at the same clue model and mission that this command
			// holds.
			combat.SoloClueModel = new ModelRef<SoloClueModel>(this.SoloClueModelDynamic.Ref);
			combat.SoloClueMission = new ModelRef<SoloClueMission>(this.SoloClueMissionDynamic.Ref);
			this.Pegasus.Ref.CurrentBattleType = PegasusModel.CombatMissionType.SoloClueMission;
			this.Pegasus.Ref.CurrentBattleRefId = this.SoloClueMissionDynamic.RefId;
			this.Pegasus.Ref.CurrentBattleScene = this.BattleScene;
		}

		protected override void ExecuteCombatCommand(ModelCommandContext context)
		{
			// Runs the base class's before step, then starts the encounter that this class's
			// BeforeExecuteCombatCommand built.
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
			return new ModelRef[] {Pegasus, Inventory, SoloClueModelDynamic, SoloClueMissionDynamic, Cashier};
		}
	}
}
