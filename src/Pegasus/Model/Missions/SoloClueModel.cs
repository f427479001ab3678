using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// Solo clues: location challenges running at unlocked map locations, each a chain of grind
	/// missions. Sets run for SoloLocationDurationMins; up to MissionLocations of them run at once
	/// and empty slots are filled at most every LocationChallengeIntervalInMins, or at once by the
	/// street's own refresh.
	/// </summary>
	public class SoloClueModel : Brivatec.Sdk.Model
	{
		public RandomModel Random;
		public List<SoloClueMissionSet> MissionSets = new List<SoloClueMissionSet>();

		/// <summary>
		/// Time after which empty slots are filled again; 0 lets the first refresh fill them.
		/// </summary>
		public long NextRefreshTime;

		private RewardEntry _reward;

		public SoloClueModel()
		{
		}

		/// <summary>
		/// Seeds the random source from the time and places the first sets at the locations open
		/// from the start.
		/// </summary>
		public void Init(ModelCommandContext context, CashierModel cashier, int playerLevel)
		{
			Random = new RandomModel((int)context.Time);
			MissionSets = new List<SoloClueMissionSet>();
			NextRefreshTime = 0;
			FillMissionSets(context, null, cashier, playerLevel, null);
		}

		/// <summary>
		/// Drops the sets that are no longer active, cancelling their ungiven rewards, and fills the
		/// free slots with new sets at unlocked locations other than ignoreLocation. Without one (the
		/// street's own refresh, run when its location has no running set) the slots are filled at once.
		/// </summary>
		public void RefreshMissions(ModelCommandContext context, string ignoreLocation, CashierModel cashier, int playerLevel, CaseContainerModel caseContainerModel)
		{
			for (int i = MissionSets.Count - 1; i >= 0; i--)
			{
				SoloClueMissionSet set = MissionSets[i];
				if (!set.IsActive(context.Time, cashier))
				{
					if (set.NextMission != null && !set.NextMission.Completed)
					{
						cashier.CancelUngivenReward(set.NextMission.RewardEntryId);
					}
					cashier.CancelUngivenReward(set.Ms1RewardEntryId);
					cashier.CancelUngivenReward(set.Ms2RewardEntryId);
					MissionSets.RemoveAt(i);
				}
			}

			if (context.Time >= NextRefreshTime || ignoreLocation == null)
			{
				FillMissionSets(context, ignoreLocation, cashier, playerLevel, caseContainerModel);
			}
		}

		/// <summary>
		/// True when a set has expired for good or the slots may be filled again.
		/// </summary>
		public bool CanSpawnNewMissions(long time, CashierModel cashier)
		{
			if (time >= NextRefreshTime)
			{
				return true;
			}
			return MissionSets.Exists(set => !set.IsActive(time, cashier));
		}

		/// <summary>
		/// Active set at the location, or null.
		/// </summary>
		public SoloClueMissionSet GetMissionSetByLocationId(string locationId, long time, CashierModel cashier)
		{
			return MissionSets.Find(set => set.MapLocationId == locationId && set.IsActive(time, cashier));
		}

		public SoloClueMission GetMissionByRefId(long id)
		{
			for (int i = 0; i < MissionSets.Count; i++)
			{
				if (MissionSets[i].NextMission != null && MissionSets[i].NextMission.RefId == id)
				{
					return MissionSets[i].NextMission;
				}
			}
			return null;
		}

		public void PayForMission(long missionRefId, ModelCommandContext context, CashierModel cashier)
		{
			SoloClueMission missionToStart = GetMissionByRefId(missionRefId);
			cashier.Pay(missionToStart.CostType, missionToStart.Cost, CurrencyTarget.SoloMissionStart, context.Time);
		}

		/// <summary>
		/// Builds a mission of the given level (1 to 3) at the location from a grind mission row and
		/// reserves its reward. An unfinished mission it replaces in the set has its reward
		/// cancelled.
		/// </summary>
		public SoloClueMission GenerateMission(ModelCommandContext context, string mapLocationId, int level, SoloClueMissionSet missionSet, CashierModel cashier)
		{
			Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
			GrindMissions grindMission = GetGrindMission(context.ContentManager, mapLocationId, level);
			LocationChallenges challenge = context.ContentManager.GetContent<LocationChallengesList>("BinaryGed/LocationChallengesList").Find(item => item.Id == missionSet.Id);

			if (missionSet.NextMission != null && !missionSet.NextMission.Completed)
			{
				cashier.CancelUngivenReward(missionSet.NextMission.RewardEntryId);
			}

			SoloClueMission mission = context.ModelService.Create<SoloClueMission>();
			mission.Id = grindMission.Id;
			mission.MapLocationId = mapLocationId;
			mission.ExpirationTime = missionSet.ExpirationTime;
			mission.Difficulty = level;
			mission.Cost = grindMission.CostAmount;
			mission.CostType = grindMission.CostType;
			mission.RandomSeed = Random.Next(Int32.MaxValue);
			mission.Completed = false;

			// Enemy levels are the set's player level plus an offset drawn from the level's range.
			int minOffset = level == 1 ? config.EasyBattleMin : level == 2 ? config.MediumBattleMin : config.HardBattleMin;
			int maxOffset = level == 1 ? config.EasyBattleMax : level == 2 ? config.MediumBattleMax : config.HardBattleMax;
			int rarity = Math.Max(1, challenge.Mission_Rarity);

			List<Characters> characters = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone);
			List<Characters> suitableEnemies = characters.FindAll(item => Array.IndexOf(item.GetRarities(), rarity) >= 0);
			if (suitableEnemies.Count == 0)
			{
				// When no character comes in the rarity, any non-clone character is used.
				suitableEnemies = characters;
			}

			for (int wave = 0; wave < grindMission.Waves; wave++)
			{
				mission.Opponents[wave] = new List<string>();
				mission.OpponentLevels[wave] = new List<int>();
				mission.OpponentRarities[wave] = new List<int>();
				for (int e = 0; e < grindMission.EnemiesPerWave; e++)
				{
					mission.Opponents[wave].Add(Random.GetRandomElement<Characters>(suitableEnemies.ToArray()).Id);
					mission.OpponentLevels[wave].Add(Math.Max(1, missionSet.PlayerLevel + Random.GetRandomInRange(minOffset, maxOffset)));
					mission.OpponentRarities[wave].Add(rarity);
				}
			}

			RewardEntry reward = cashier.PullGachabox(grindMission.GachaBoxUsed, context, CurrencySource.SoloMission, RewardSource.SoloMission, grindMission.NumberOfPulls, 0, false, 0);
			mission.RewardEntryId = reward.Id;
			mission.Rewards = reward.RewardItems;

			return mission;
		}

		/// <summary>
		/// On a win: gives the mission's reward, extends the streak, gives a milestone reward the
		/// streak reaches and offers the next mission; returns the grind bonus XP of the mission's
		/// difficulty. On a loss the streak waits to be continued or cancelled, and 0 is returned.
		/// </summary>
		public int CompleteCombat(bool victory, SoloClueMission mission, ModelCommandContext context, CashierModel cashier)
		{
			SoloClueMissionSet set = MissionSets.Find(item => item.NextMission != null && item.NextMission.RefId == mission.RefId);

			if (!victory)
			{
				_reward = null;
				if (set != null)
				{
					set.LastMissionFailed = true;
					set.LastMissionResultSolved = false;
				}
				return 0;
			}

			if (mission.Completed)
			{
				throw new Exception("Mission already completed");
			}

			_reward = cashier.GiveRewardEntryToPlayer(mission.RewardEntryId, context);
			mission.Completed = true;

			if (set != null)
			{
				set.WinStreak++;
				set.LastMissionResultSolved = true;
				set.LastMissionFailed = false;

				if (set.MilestoneRewardPoints.Length > 0 && set.WinStreak == set.MilestoneRewardPoints[0])
				{
					cashier.GiveRewardEntryToPlayer(set.Ms1RewardEntryId, context);
				}
				if (set.MilestoneRewardPoints.Length > 1 && set.WinStreak == set.MilestoneRewardPoints[1])
				{
					cashier.GiveRewardEntryToPlayer(set.Ms2RewardEntryId, context);
				}

				if (set.WinStreak < set.MissionCount)
				{
					LocationChallenges challenge = context.ContentManager.GetContent<LocationChallengesList>("BinaryGed/LocationChallengesList").Find(item => item.Id == set.Id);
					set.NextMission = GenerateMission(context, set.MapLocationId, GetLevelForStreak(challenge, set.WinStreak), set, cashier);
				}
				else
				{
					set.NextMission = null;
				}
			}

			BattleXPBonus bonus = context.ContentManager.GetContent<BattleXPBonusList>("BinaryGed/BattleXPBonusList")
				.Find(b => b.Difficulty == mission.Difficulty);
			return bonus.BonusXPGrind;
		}

		/// <summary>
		/// Reward given by the last won combat; null after a loss.
		/// </summary>
		public RewardEntry GetRewardEntry()
		{
			return _reward;
		}

		public override Brivatec.Sdk.Model[] GetModels()
		{
			return MissionSets.ToArray();
		}

		/// <summary>
		/// Level 1 until the easy battles are won, then 2 until the moderate ones are too, then 3.
		/// </summary>
		private static int GetLevelForStreak(LocationChallenges challenge, int winStreak)
		{
			int level = 1;
			if (winStreak >= challenge.EasyBattles)
			{
				level = 2;
			}
			if (winStreak >= challenge.EasyBattles + challenge.ModerateBattles)
			{
				level = 3;
			}
			return level;
		}

		/// <summary>
		/// A random grind mission row of the level at the location; rows of the level elsewhere are
		/// used when the location has none.
		/// </summary>
		private GrindMissions GetGrindMission(IContentManager content, string mapLocationId, int level)
		{
			GrindMissionsList grindMissions = content.GetContent<GrindMissionsList>("BinaryGed/GrindMissionsList");
			List<GrindMissions> candidates = grindMissions.FindAll(item => item.Active && item.Location == mapLocationId && item.Difficulty == level);
			if (candidates.Count == 0)
			{
				candidates = grindMissions.FindAll(item => item.Active && item.Difficulty == level);
			}
			if (candidates.Count == 0)
			{
				throw new Exception(string.Format("No grind mission of difficulty {0} for location {1}", level, mapLocationId));
			}
			return Random.GetRandomElement<GrindMissions>(candidates.ToArray());
		}

		/// <summary>
		/// Adds sets at random unlocked locations without one until MissionLocations sets run, and
		/// schedules the next fill. Without a case container only locations open from the start
		/// count as unlocked.
		/// </summary>
		private void FillMissionSets(ModelCommandContext context, string ignoreLocation, CashierModel cashier, int playerLevel, CaseContainerModel caseContainerModel)
		{
			Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
			List<LocationChallenges> challenges = context.ContentManager.GetContent<LocationChallengesList>("BinaryGed/LocationChallengesList").FindAll(item => item.Active);
			List<MapLocations> locations = context.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList").FindAll(location =>
				(location.LocationType == MapLocationType.Start || location.LocationType == MapLocationType.Location)
				&& !location.NotALocation
				&& location.Id != ignoreLocation
				&& !MissionSets.Exists(set => set.MapLocationId == location.Id)
				&& IsUnlocked(context.ContentManager, location, caseContainerModel));

			while (MissionSets.Count < config.MissionLocations && locations.Count > 0 && challenges.Count > 0)
			{
				MapLocations location = Random.GetRandomElement<MapLocations>(locations.ToArray());
				locations.Remove(location);
				AddMissionSet(context, location.Id, Random.GetRandomElement<LocationChallenges>(challenges.ToArray()), cashier, playerLevel);
			}

			NextRefreshTime = context.Time + config.LocationChallengeIntervalInMins * 60L * 1000L;
		}

		/// <summary>
		/// A location locked at start opens once its unlock case has a difficulty above 0 or enough
		/// completed missions.
		/// </summary>
		private static bool IsUnlocked(IContentManager content, MapLocations location, CaseContainerModel caseContainerModel)
		{
			if (!location.LockedAtStart)
			{
				return true;
			}
			if (caseContainerModel == null)
			{
				return false;
			}
			CaseProgressionModel progression = caseContainerModel.GetCurrentCaseById(content, location.UnlockCaseFile);
			return progression != null && (progression.Difficulty > 0 || progression.CompletedMissions.Count >= location.UnlockCaseMissionCount);
		}

		private void AddMissionSet(ModelCommandContext context, string mapLocationId, LocationChallenges challenge, CashierModel cashier, int playerLevel)
		{
			Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

			SoloClueMissionSet set = context.ModelService.Create<SoloClueMissionSet>();
			set.Id = challenge.Id;
			set.MapLocationId = mapLocationId;
			set.ExpirationTime = context.Time + config.SoloLocationDurationMins * 60L * 1000L;
			set.PlayerLevel = playerLevel;
			set.WinStreak = 0;
			set.LastMissionResultSolved = true;
			set.LastMissionFailed = false;
			set.MissionCount = challenge.EasyBattles + challenge.ModerateBattles + challenge.HardBattles;
			set.MilestoneRewardPoints = challenge.GetMilestoneRewards();
			set.DisplayedDifficulty = new int[] { Math.Max(1, playerLevel + config.EasyBattleMin), Math.Max(1, playerLevel + config.HardBattleMax) };

			// A milestone reward is a pull of the box of the mission that reaches it, kept back
			// until the streak gets there. Reward entry ids start at 0, so -1 marks no reward.
			set.Ms1RewardEntryId = -1;
			set.Ms2RewardEntryId = -1;
			if (set.MilestoneRewardPoints.Length > 0)
			{
				set.Ms1RewardEntryId = PullMilestoneReward(context, mapLocationId, challenge, set.MilestoneRewardPoints[0], cashier);
			}
			if (set.MilestoneRewardPoints.Length > 1)
			{
				set.Ms2RewardEntryId = PullMilestoneReward(context, mapLocationId, challenge, set.MilestoneRewardPoints[1], cashier);
			}

			set.NextMission = GenerateMission(context, mapLocationId, 1, set, cashier);
			MissionSets.Add(set);
		}

		private long PullMilestoneReward(ModelCommandContext context, string mapLocationId, LocationChallenges challenge, int milestonePoint, CashierModel cashier)
		{
			GrindMissions grindMission = GetGrindMission(context.ContentManager, mapLocationId, GetLevelForStreak(challenge, milestonePoint - 1));
			return cashier.PullGachabox(grindMission.GachaBoxUsed, context, CurrencySource.SoloMission, RewardSource.SoloMission, grindMission.NumberOfPulls, 0, false, 0).Id;
		}
	}
}
