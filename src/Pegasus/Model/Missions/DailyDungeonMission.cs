using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// One daily dungeon offered today, with its config row, its generated enemy waves and its
	/// reward rarity weights.
	/// </summary>
	public class DailyDungeonMission : Brivatec.Sdk.Model, IAnalyzable
	{
		public DailyDungeonMission()
		{
		}

		/// <summary>
		/// Is the false by default when the mission is created. It changes to true after the player completes 
		/// the mission.
		/// </summary>
		public bool IsCompleted { get; set; }


		//from config
		public DailyDungeons Data { get; set; }
		public List<DailyDungeonWave> Waves { get; set; }
        public string MapLocationId { get; set; }
        /// <summary>
        /// Five weights, one per rarity override index, used when the reward is rolled.
        /// </summary>
        public int[] RewardRarityOverrides;

		public Brivatec.Sdk.Analytics.IEmitsRecords GetAnalyticsView()
		{
			return new DailyDungeonMissionModelAnalytics(this);
		}
	}

	[Serializable]
	public class DailyDungeonWave
	{
		public DailyDungeonWave()
		{
		}

		public string[] Enemy { get; set; }
		public int[] Level { get; set; }
		public int[] Rarity { get; set; }
	}
}
