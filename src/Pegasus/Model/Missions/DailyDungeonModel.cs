/*
 * Keeps a player's daily dungeons for the current weekday and settles their combat rewards.
 * CheckTodaysDungeons is the entry point. It rebuilds the per-weekday evolution material strings
 * and works out the weekday from the config's day-start offset. On a new weekday it rebuilds the
 * whole mission list; if only the unlocked difficulty changed, it adds the newly unlocked
 * dungeons. Each mission gets waves whose enemies are chosen from non-clone characters by class
 * and rarity. CompleteCombat pulls the reward with a weighted rarity override, keeps it for
 * GetRewardEntry and marks the mission complete. Init must run first, because it creates Random
 * and Missions.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Utils;

namespace Pegasus.Model.Missions
{
	public class DailyDungeonModel : Brivatec.Sdk.Model, IAnalyzable
	{
		/// <summary>
		/// Seeded from the time in Init and shared by enemy selection and rarity rolls, so the
		/// order of calls changes the results.
		/// </summary>
		public RandomModel Random;
		public int CurrentDay;
		public List<DailyDungeonMission> Missions;
		/// <summary>
		/// The highest difficulty used when missions were last built or extended; comparing it with
		/// the current value detects a newly unlocked difficulty.
		/// </summary>
		public int LastDifficulty;
		protected ModelCommandContext _context;

		public string[] DailyEvolutionMaterials;

		/// <summary>
		/// Holds the reward of the most recent victory in CompleteCombat; it stays null until the
		/// first one.
		/// </summary>
		private RewardEntry _reward;

		public DailyDungeonModel()
		{
		}

		public void SetContext(ModelCommandContext context)
		{
			_context = context;
		}

		public void Init(ModelCommandContext context, CashierModel cashier)
		{
			Random = new RandomModel((int)context.Time);
			Missions = new List<DailyDungeonMission>();
			CurrentDay = -1;//start it off as an invalid day, so the dungeons are created when the player uses them.
		}

		/// <summary>
		/// This method sets up the evolution materials that can be dropped by each dungeon.
		/// </summary>
		/// <param name="context"></param>
		private void GetDailyEvolutionAlignments(ModelCommandContext context)
		{
			// There is one slot per DayOfWeek value, 0 (Sunday) through 6, matching the WeekDay
			// column of the dungeon rows.
			DailyEvolutionMaterials = new string[7];

			for (int d = 0; d < DailyEvolutionMaterials.Length; d++)
			{
				// Find must return a row for every weekday 0 to 6, because its GachaBoxId is read
				// straight away.
				string gachaBoxId = context.ContentManager.GetContent<DailyDungeonsList>("BinaryGed/DailyDungeonsList").Find(a => a.WeekDay == d).GachaBoxId;
				List<GachaBox> boxesList = context.ContentManager.GetContent<GachaBoxList>("BinaryGed/GachaBoxList").FindAll(g => g.BoxId == gachaBoxId);
				List<EvolutionMaterials> evolutionMaterials = context.ContentManager.GetContent<EvolutionMaterialsList>("BinaryGed/EvolutionMaterialsList");

				for (int b = 0; b < boxesList.Count; b++)
				{
					if (boxesList[b].ItemType == ItemType.EvolutionMaterial)
					{
						// Builds a comma-separated list. Example: materials A and B give "A,B,",
						// which is trimmed to "A,B" below. A day without materials stays null.
						DailyEvolutionMaterials[d] += evolutionMaterials.Find(e => e.Id == boxesList[b].ItemId).Id + ",";
					}
				}
				if (!string.IsNullOrEmpty(DailyEvolutionMaterials[d]))
				{
					DailyEvolutionMaterials[d] = DailyEvolutionMaterials[d].TrimEnd(',');
				}
			}
		}

		public int GetCurrentWeekDay(IContentManager manager, long currentTimeMs)
		{
			Config config = manager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

			// Milliseconds since the Unix epoch are shifted by the configured hour offset before
			// the weekday is taken. Example: 0 ms with a 0 offset is Thursday, 1 January 1970,
			// giving 4.
			return (int)(new DateTime(1970, 1, 1).Add(TimeSpan.FromMilliseconds(currentTimeMs))
				.Add(TimeSpan.FromHours(config.DayStartOffsetHoursUTC)).DayOfWeek);
		}

		public DailyDungeonMission GetMissionByRefId(long id)
		{
			for (int i = 0; i < Missions.Count; i++)
			{
				if (Missions[i].RefId == id)
				{
					return Missions[i];
				}
			}
			return null;
		}

		public void PayForMission(long missionId, ModelCommandContext context, CashierModel cashier)
		{
			DailyDungeonMission missionToStart = GetMissionByRefId(missionId);
			cashier.Pay(missionToStart.Data.CostType, missionToStart.Data.Cost, CurrencyTarget.DailyDungeonStart, context.Time);
		}

		public void CheckTodaysDungeons(ModelCommandContext context, long currentTimeMs, int level)
		{
			GetDailyEvolutionAlignments(context);

			int currentWeekDay = this.GetCurrentWeekDay(context.ContentManager, currentTimeMs);
			int maxDifficulty = PlayerLevelFeatures.GetUnlockedDailyDungeonDifficulty(context.ContentManager, level);

			// Dungeons are rebuilt only when the weekday changes; a new unlocked difficulty
			// updates LastDifficulty and adds the newly unlocked dungeons here.
			if (this.CurrentDay != currentWeekDay)
			{
				// On a weekday change the stored difficulty is replaced first, so the branch below
				// only reacts to later unlocks on the same day.
				this.LastDifficulty = maxDifficulty;

				this.CurrentDay = currentWeekDay;
				CreateTodaysDungeons(context, maxDifficulty);
			}
			else if (this.LastDifficulty != maxDifficulty)
			{
				// Only dungeons above the previous difficulty and up to the new one are added. If
				// the difficulty went down, the filter matches nothing and only LastDifficulty
				// changes.
				AddNewDifficultyDungeons(context, this.LastDifficulty, maxDifficulty);
				this.LastDifficulty = maxDifficulty;
			}
		}

		public void CreateTodaysDungeons(ModelCommandContext context, int maxDifficulty)
		{
			// Clearing drops the previous day's missions, including their IsCompleted state.
			this.Missions.Clear();
			// A DailyDungeon1 level of 0 means the dungeons have no level gate, so all are offered.
			bool gated = PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.DailyDungeon1) != 0;
			// Rows with WaveId 1 act as one entry per dungeon and difficulty; the rest of their
			// waves are gathered in AddMissions.
			List<DailyDungeons> dungeons = context.ContentManager.GetContent<DailyDungeonsList>("BinaryGed/DailyDungeonsList")
				.FindAll(a => a.WeekDay == this.CurrentDay && a.WaveId == 1 && (!gated || a.Difficulty <= maxDifficulty));

			AddMissions(dungeons, context);
		}

		public void AddNewDifficultyDungeons(ModelCommandContext context, int previousDifficulty, int newDifficulty)
		{
			List<DailyDungeons> dungeons = context.ContentManager.GetContent<DailyDungeonsList>("BinaryGed/DailyDungeonsList")
				.FindAll(a => a.WeekDay == this.CurrentDay && a.WaveId == 1
								&& a.Difficulty > previousDifficulty && a.Difficulty <= newDifficulty);

			AddMissions(dungeons, context);
		}

		private void AddMissions(List<DailyDungeons> dungeons, ModelCommandContext context)
		{
			// Clone characters never appear as enemies.
			List<Characters> characters = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone);

			for (int i = 0; i < dungeons.Count; i++)
			{
				DailyDungeonMission dailyDungeonMission = context.ModelService.Create<DailyDungeonMission>();
				dailyDungeonMission.IsCompleted = false;
				dailyDungeonMission.Data = dungeons[i];
				dailyDungeonMission.Waves = new List<DailyDungeonWave>();
				dailyDungeonMission.MapLocationId = context.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList").Find(a => 
	                                                                                         a.LocationType == MapLocationType.DailyDungeon).Id;
				dailyDungeonMission.RewardRarityOverrides = GetRewardRarityOverrides(context.ContentManager, dungeons[i]);

				//this gets all the waves belonging to this mission
				List<DailyDungeons> dailyDungeonWaves = context.ContentManager.GetContent<DailyDungeonsList>("BinaryGed/DailyDungeonsList")
					.FindAll(a => a.DungeonId == dungeons[i].DungeonId && a.Difficulty == dungeons[i].Difficulty);

				for (int j = 0; j < dailyDungeonWaves.Count; j++)
				{
					DailyDungeonWave newWave = new DailyDungeonWave();
					newWave.Level = dailyDungeonWaves[j].GetEnemyLevel();
					newWave.Rarity = dailyDungeonWaves[j].GetEnemyRarity();
					// Enemy is sized from Rarity, and the alignment loop indexes Rarity[k], so a
					// wave must not list more alignments than rarities.
					newWave.Enemy = new string[newWave.Rarity.Length];
					int[] enemyAlignments = dailyDungeonWaves[j].GetEnemyAlignmentId();
					for (int k = 0; k < enemyAlignments.Length; k++)
					{
						int randomClassId;
						if (enemyAlignments[k] == 0)
						{
							//if 0 then it should be random.
							randomClassId = Random.GetRandomInRange(1, 3);
						}
						else
						{
							randomClassId = enemyAlignments[k];
						}

						List<Characters> suitableEnemies = new List<Characters>();
						for (int c = 0; c < characters.Count; c++)
						{
							// Enemies are taken from the chosen class, and must come in this
							// slot's rarity.
							if (characters[c].ClassId == randomClassId)
							{
								int[] rarities = characters[c].GetRarities();
								for (int r = 0; r < rarities.Length; r++)
								{
									if (rarities[r] == newWave.Rarity[k])
									{
										suitableEnemies.Add(characters[c]);
										break;
									}
								}
							}
						}
						// If no character of the chosen class has this rarity, any non-clone
						// character is picked so the slot is never left empty.
						if (suitableEnemies.Count > 0)
						{
							newWave.Enemy[k] = Random.GetRandomElement<Characters>(suitableEnemies.ToArray()).Id;
						}
						else
						{
							newWave.Enemy[k] = Random.GetRandomElement<Characters>(characters.ToArray()).Id;
						}
					}

					dailyDungeonMission.Waves.Add(newWave);
				}
				Missions.Add(dailyDungeonMission);
			}
		}

		private int[] GetRewardRarityOverrides(IContentManager manager, DailyDungeons dungeon)
		{
			// The five weights map to override indexes 0 to 4, which GetRandomRarityOverride
			// returns as the rarity override.
			int[] weigth = new int[5];
			weigth[0] = dungeon.RarityOverride1;
			weigth[1] = dungeon.RarityOverride2;
			weigth[2] = dungeon.RarityOverride3;
			weigth[3] = dungeon.RarityOverride4;
			weigth[4] = dungeon.RarityOverride5;
			return weigth;
		}

		public int CompleteCombat(bool victory, long missionRefId, ModelCommandContext context, CashierModel cashier)
		{
			// A defeat grants no reward, leaves the mission incomplete and reports 0 bonus XP.
			if (!victory)
			{
				return 0;
			}
			DailyDungeonMission mission = this.GetMissionByRefId(missionRefId);
			BattleXPBonus bonus = context.ContentManager.GetContent<BattleXPBonusList>("BinaryGed/BattleXPBonusList")
							.Find(b => b.Difficulty == mission.Data.Difficulty);

			// A mission can only be rewarded once; a second victory on it throws before any pull.
			if (mission.IsCompleted)
			{
				throw new Exception("Mission already completed");
			}

			// we have to pass rarity override after everything (in the cashier pull gachabox command)
			int rarityOverride = GetRandomRarityOverride(mission);
			this._reward = cashier.PullGachabox(mission.Data.GachaBoxId, context, CurrencySource.DailyDungeon, RewardSource.DailyDungeon, mission.Data.NumberOfPulls, rarityOverride, true, 0);
			mission.IsCompleted = true;

			return bonus.BonusXPDD;
		}

		private int GetRandomRarityOverride(DailyDungeonMission mission)
		{
			List<int> rarityOverrideRates = new List<int>();
			int upperLimit = 0;

			for (int i = 0; i < mission.RewardRarityOverrides.Length; i++)
			{
				rarityOverrideRates.Add(mission.RewardRarityOverrides[i]);
				upperLimit += mission.RewardRarityOverrides[i];
			}
			// The roll is walked through the running weight totals. Example: weights [0, 70, 30,
			// 0, 0] give upperLimit 100; a roll of 50 returns 1, and a roll of 85 passes 70,
			// reaches 100 and returns 2. With all weights 0 the result is 0.
			int rarityRoll = this.Random.GetRandomInRange(0, upperLimit);

			int currentCounter = 0;
			for (int i = 0; i < rarityOverrideRates.Count; i++)
			{
				if (rarityOverrideRates[i] == 0)
				{
					continue;
				}
				currentCounter += rarityOverrideRates[i];
				if (rarityRoll <= currentCounter)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the reward from the latest victory, so callers read it after CompleteCombat.
		/// </summary>
		public RewardEntry GetRewardEntry()
		{
			return this._reward;
		}

		public IEmitsRecords GetAnalyticsView()
		{
			return new DailyDungeonModelAnalytics(this);
		}
	}
}
