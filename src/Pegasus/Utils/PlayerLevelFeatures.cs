/*
 * Answers level-progression queries from the player XP content list. Each row is located by an id
 * built from a level number. A row can carry an unlocked feature, a currency reward, a cap
 * increase and the XP it requires. Some queries first sort the list by XPRequired and then scan
 * from, or up to, a level's row. Their answers therefore depend on row order as well as on the
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Utils
{
	public static class PlayerLevelFeatures
	{
		private const string c_gedPath = "BinaryGed/PlayerXPList";

		/// <summary>
		/// Maps each daily dungeon feature to its difficulty from 1 to 5. Any feature missing from
		/// this map is not treated as a dungeon unlock.
		/// </summary>
		private static readonly Dictionary<LevelupFeature, int> _dailyDungeonDifficulties = new Dictionary<LevelupFeature, int>()
		{
			{ LevelupFeature.DailyDungeon1, 1 },
			{ LevelupFeature.DailyDungeon2, 2 },
			{ LevelupFeature.DailyDungeon3, 3 },
			{ LevelupFeature.DailyDungeon4, 4 },
			{ LevelupFeature.DailyDungeon5, 5 }
		};

		public static LevelupFeature GetLevelupFeaturesForLevel(IContentManager contentManager, int level)
		{
			string id = GetId(level);
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			// When no row has this id, the result is LevelupFeature.None.
			var playerXP = list.Find(x => x.Id == id);
			if (playerXP != null)
			{
				return playerXP.FeatureUnlocked;
			}

			return LevelupFeature.None;
		}

		public static int GetLevelForLevelupFeature(IContentManager contentManager, LevelupFeature feature)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			// Takes the first row that unlocks the feature and returns 0 when there is none.
			var playerXP = list.Find(x => x.FeatureUnlocked == feature);
			if (playerXP != null)
			{
				return playerXP.Level;
			}

			return 0;
		}

		public static bool GetNextLevelupFeature(IContentManager contentManager, int currentLevel,
			out int nextFeatureLevel,
			out LevelupFeature feature)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			// Sorts by XPRequired in ascending order with negative values last, and keeps rows
			// with equal XP in their existing order.
			list.StableSort(ComparePlayerXp);
			var playerLevelXpList = new List<PlayerXP>(list);

			string id = GetId(currentLevel + 1);
			// SkipWhile starts the scan at the row for the next level. For example, currentLevel 4
			// starts at PlayerLevel_05, so a feature on level 5 counts. If no row has that id,
			// every row is skipped and the method returns false.
			PlayerXP playerXP = playerLevelXpList.SkipWhile(x => x.Id != id).
				FirstOrDefault(x => x.FeatureUnlocked != LevelupFeature.None);
			nextFeatureLevel = playerXP != null ? playerXP.Level : 0;
			feature = playerXP != null ? playerXP.FeatureUnlocked : LevelupFeature.None;

			return playerXP != null;
		}

		public static bool HasUnlockedFeature(IContentManager contentManager, LevelupFeature feature, int level)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			list.StableSort(ComparePlayerXp);
			var playerLevelXpList = new List<PlayerXP>(list);

			string id = GetId(level + 1);
			// TakeWhile keeps only the rows before level+1's row. For level 3 that means rows
			// before PlayerLevel_04. If that id is absent, all rows are kept.
			return playerLevelXpList.TakeWhile(x => x.Id != id).Any(x => x.FeatureUnlocked == feature);
		}

		public static bool GetCurrencyRewards(IContentManager contentManager, int currentLevel,
			out CurrencyType currency, out int amount)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			PlayerXP playerLevelXpList = list.Find(x => x.Id == GetId(currentLevel));
			currency = playerLevelXpList != null ? playerLevelXpList.CurrencyGiven : CurrencyType.None;
			amount = playerLevelXpList != null ? playerLevelXpList.RewardAmountGiven : 0;

			// Returns true only when the row exists and names a currency.
			return currency != CurrencyType.None;
		}

		public static bool GetCapIncrease(IContentManager contentManager, int currentLevel, out CurrencyType currency,
			out int amount)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			PlayerXP playerLevelXpList = list.Find(x => x.Id == GetId(currentLevel));
			currency = playerLevelXpList != null ? playerLevelXpList.CapTypeIncreased : CurrencyType.None;
			amount = playerLevelXpList != null ? playerLevelXpList.CapValueIncrease : 0;

			return currency != CurrencyType.None;
		}

		public static int GetUnlockedDailyDungeonDifficulty(IContentManager contentManager, int level)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);
			string id = GetId(level + 1);
			// The list is not sorted here, so its current order decides which rows come before
			// level+1's row. LastOrDefault then picks the latest dungeon unlock among them; if
			// DailyDungeon1 and DailyDungeon2 rows both precede it, the result is 2.
			List<PlayerXP> tempList = list.TakeWhile(x => x.Id != id).ToList();
			PlayerXP entry =
				tempList.LastOrDefault(x => _dailyDungeonDifficulties.ContainsKey(x.FeatureUnlocked));
			return entry == null ? 0 : _dailyDungeonDifficulties[entry.FeatureUnlocked];
		}

		public static int GetXpRequiredForLevelup(IContentManager contentManager, int currentLevel)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);

			PlayerXP playerLevelXpList = list.Find(x => x.Id == GetId(currentLevel + 1));
			if (playerLevelXpList != null)
			{
				return playerLevelXpList.XPRequired;
			}

			// Past the last defined level, this falls back to the last row's XPRequired. An empty
			// list throws here.
			return list[list.Count - 1].XPRequired;
		}

		public static PlayerXP GetLevelInfo(IContentManager contentManager, int level)
		{
			PlayerXPList list = contentManager.GetContent<PlayerXPList>(PlayerLevelFeatures.c_gedPath);

			return list.Find(x => x.Id == GetId(level));
		}

		private static string GetId(int level)
		{
			// D2 pads to at least two digits: 7 gives PlayerLevel_07, 12 gives PlayerLevel_12 and
			// 123 gives PlayerLevel_123.
			return $"PlayerLevel_{level,2:D2}";
		}

		private static int ComparePlayerXp(PlayerXP x, PlayerXP y)
		{
			// A negative XPRequired pushes x after y, which places such rows at the end of the
			// sort.
			if (x.XPRequired < 0)
			{
				return 1;
			}

			if (y.XPRequired < 0)
			{
				return -1;
			}

			// The difference is reduced to -1, 0 or 1.
			int result = x.XPRequired - y.XPRequired;
			if (result <= -1)
			{
				return -1;
			}

			if (result >= 1)
			{
				return 1;
			}

			return 0;
		}
	}
}
