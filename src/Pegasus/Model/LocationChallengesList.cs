/*
 * Holds one location challenge row with battle counts per difficulty and a comma-separated
 * MilestoneRewards string, and gathers such rows into LocationChallengesList. GetMilestoneRewards
 * turns that string into integers, one for each piece separated by an unescaped comma.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    [Serializable]
    public class LocationChallenges : IGedItem
    {
        public LocationChallenges()
        {
		
        }

        public Boolean Active
        {
            get;
            set;
        }

        public String Id
        {
            get;
            set;
        }

        public Int32 Mission_Rarity
        {
            get;
            set;
        }

        public Int32 EasyBattles
        {
            get;
            set;
        }

        public Int32 ModerateBattles
        {
            get;
            set;
        }

        public Int32 HardBattles
        {
            get;
            set;
        }

        public String MilestoneRewards
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (MilestoneRewards)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetMilestoneRewards()
		{
			// MilestoneRewards must be non-null because ToString is called on it directly. An
			// empty string yields a single entry of 0.
			String s = MilestoneRewards.ToString();
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			// The result has exactly one entry per split piece, so positions in the array line up
			// with the pieces of the source text.
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				// TryParse sets a to 0 when a piece is not an integer or overflows Int32, so
				// "5,x,20" gives [5, 0, 20] instead of throwing. Leading and trailing spaces are
				// accepted.
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
    }
	
    /// <summary>
    /// Concrete list type for location challenge rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class LocationChallengesList : List<LocationChallenges>, IBrivatecSerializable
    {
        public LocationChallengesList()
        {
		
        }
	
        public LocationChallengesList(List<LocationChallenges> subject) : base(subject)
        {
		
        }
    }
}
