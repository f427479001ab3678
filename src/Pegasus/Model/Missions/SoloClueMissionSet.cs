using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// A location challenge running at one map location: a chain of solo clue missions that get
	/// harder with the win streak, and two milestone rewards given when the streak reaches their
	/// points.
	/// </summary>
	public class SoloClueMissionSet : Brivatec.Sdk.Model
	{
		/// <summary>
		/// Id of the location challenge row.
		/// </summary>
		public string Id;
		public string MapLocationId;
		public long ExpirationTime;

		/// <summary>
		/// Player level when the set was made; enemy levels are set relative to it.
		/// </summary>
		public int PlayerLevel;

		/// <summary>
		/// The mission the location's characters offer; null once the whole chain is won.
		/// </summary>
		public SoloClueMission NextMission;

		public int WinStreak;
		/// <summary>
		/// False after a lost mission until the streak is either paid to continue or cancelled.
		/// </summary>
		public bool LastMissionResultSolved;
		public bool LastMissionFailed;

		/// <summary>
		/// Length of the chain: the easy, moderate and hard battles of the challenge.
		/// </summary>
		public int MissionCount;
		/// <summary>
		/// Win streaks at which the first and the second milestone reward are given.
		/// </summary>
		public int[] MilestoneRewardPoints;
		public long Ms1RewardEntryId;
		public long Ms2RewardEntryId;

		/// <summary>
		/// Lowest and highest enemy level of the chain.
		/// </summary>
		public int[] DisplayedDifficulty;

		public SoloClueMissionSet()
		{
		}

		/// <summary>
		/// Not clamped: negative once the set has run out of time.
		/// </summary>
		public long GetTimeRemaining(long currentTimeMs)
		{
			return ExpirationTime - currentTimeMs;
		}

		/// <summary>
		/// Milestone rewards given to the player and not yet claimed.
		/// </summary>
		public int GetNumberRewardAvailable(CashierModel cashier)
		{
			int count = 0;
			if (IsRewardAvailable(cashier, Ms1RewardEntryId))
			{
				count++;
			}
			if (IsRewardAvailable(cashier, Ms2RewardEntryId))
			{
				count++;
			}
			return count;
		}

		/// <summary>
		/// A set stays active while it has time left or a milestone reward waits to be claimed.
		/// </summary>
		public bool IsActive(long currentTimeMs, CashierModel cashier)
		{
			return GetTimeRemaining(currentTimeMs) > 0 || GetNumberRewardAvailable(cashier) > 0;
		}

		private bool IsRewardAvailable(CashierModel cashier, long rewardEntryId)
		{
			RewardEntry rewardEntry = cashier.GetRewardEntryById(rewardEntryId);
			return rewardEntry != null && rewardEntry.AvailableToPlayer && !rewardEntry.IsConsumed;
		}

		public override Brivatec.Sdk.Model[] GetModels()
		{
			return NextMission == null ? new Brivatec.Sdk.Model[0] : new Brivatec.Sdk.Model[] { NextMission };
		}
	}
}
