/*
 * Shared leaderboard state: a name and a list of entries. AddMember keeps at most one entry per
 * member, and SortList orders the entries highest score first.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Discovery;

namespace Pegasus.Model
{
	public class SharedLeaderboardModel : SharedModel
	{
		public string LeaderboardName;
		public Guid LeaderboardId;
		public List<LeaderboardEntry> Entries = new List<LeaderboardEntry>();

		public SharedLeaderboardModel()
		{
		}

		public LeaderboardDiscovery CreateDiscovery(Guid id)
		{
			LeaderboardDiscovery leaderboardDiscovery = new LeaderboardDiscovery();
			leaderboardDiscovery.LeaderboardId = id;
			leaderboardDiscovery.LeaderboardName = LeaderboardName;

			return leaderboardDiscovery;
		}

		/// <summary>
		/// Scans all entries from the end and updates every one with this id. It raises the score
		/// only when the new one is higher but always replaces the name. For example, a stored 80
		/// with a new 50 stays 80. An unknown id changes nothing.
		/// </summary>
		public void AddScore(Guid id, string name, int score)
		{
			int i = Entries.Count;
			while (i-- > 0)
			{
				if (Entries[i].PlayerGUID.Equals(id))
				{
					if (Entries[i].Score < score)
						Entries[i].Score = score;
					
					Entries[i].PlayerName = name;
				}
			}
		}
		
		public void AddMember(Guid id, string name)
		{
			if (HasMember(id))
				return;
			
			LeaderboardEntry entry = new LeaderboardEntry();
			entry.PlayerGUID = id;
			entry.PlayerName = name;
			entry.Score = 0;
			
			Entries.Add(entry);
		}
		
		public bool HasMember(Guid id)
		{
			int i = Entries.Count;
			while (i-- > 0)
				if (Entries[i].PlayerGUID == id)
					return true;
			
			return false;
		}

		public void SortList()
		{
			// Sorts by descending score, because Compare reverses its arguments. Ties keep their
			// current order.
			Entries.StableSort(Compare);
		}
		
		public Int32 Compare(LeaderboardEntry entry1, LeaderboardEntry entry2)
		{
			return entry2.Score.CompareTo(entry1.Score);
		}
	}
}
