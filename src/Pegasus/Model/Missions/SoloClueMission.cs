using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// One solo clue battle offered at a location: a grind mission row with its generated enemy
	/// waves, its entry cost and the reward reserved for a win.
	/// </summary>
	public class SoloClueMission : Brivatec.Sdk.Model, IAnalyzable
	{
		/// <summary>
		/// Id of the grind mission row the battle was built from.
		/// </summary>
		public string Id;
		public string MapLocationId;
		/// <summary>
		/// Same as the expiration of its mission set, in ms.
		/// </summary>
		public long ExpirationTime;
		/// <summary>
		/// 1 easy, 2 moderate, 3 hard.
		/// </summary>
		public int Difficulty;

		/// <summary>
		/// Reward entry pulled when the mission was made; it is given to the player on a win.
		/// </summary>
		public long RewardEntryId;
		public List<RewardItem> Rewards = new List<RewardItem>();

		public int Cost;
		public CurrencyType CostType;

		/// <summary>
		/// Seed the team selection uses to pick the battle scene.
		/// </summary>
		public int RandomSeed;
		public bool Completed;

		/// <summary>
		/// Wave index (from 0) to the enemies of that wave; the three dictionaries have the same
		/// keys and list lengths. The last enemy of the last wave is the clue giver's target.
		/// </summary>
		public Dictionary<int, List<string>> Opponents = new Dictionary<int, List<string>>();
		public Dictionary<int, List<int>> OpponentLevels = new Dictionary<int, List<int>>();
		public Dictionary<int, List<int>> OpponentRarities = new Dictionary<int, List<int>>();

		public SoloClueMission()
		{
		}

		/// <summary>
		/// Difficulty counted from 0, as the difficulty texts are numbered.
		/// </summary>
		public int GetDifficulty()
		{
			return Difficulty - 1;
		}

		public long GetTimeRemaining(long currentTimeMs)
		{
			return ExpirationTime - currentTimeMs;
		}

		public IEmitsRecords GetAnalyticsView()
		{
			return new SoloClueMissionModelAnalytics(this);
		}
	}
}
