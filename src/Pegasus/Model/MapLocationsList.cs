using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    /// <summary>
    /// One map location row: position, type, flags, scene and alignment lists, and three milestone
    /// reward slots.
    /// </summary>
    [Serializable]
    public class MapLocations : IGedItem
    {
        public MapLocations()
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

        public Int32 LocationAlignment
        {
            get;
            set;
        }

        public MapLocationType LocationType
        {
            get;
            set;
        }

        public Boolean LockedAtStart
        {
            get;
            set;
        }

        /// <summary>
        /// PosX and PosY are floats taken as they are from the table; nothing here scales or checks
        /// them.
        /// </summary>
        public Single PosX
        {
            get;
            set;
        }

        public Single PosY
        {
            get;
            set;
        }

        public Boolean SpecialEventLocation
        {
            get;
            set;
        }

        public Boolean NotALocation
        {
            get;
            set;
        }

        public String BattleScenes
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (BattleScenes)
		/// </summary>
		/// <returns>
		/// String[] containing 1 - many items depending on the original data item
		/// </returns>
		public String[] GetBattleScenes()
		{
			// Throws if BattleScenes is null; an empty string gives [""], not an empty array.
			String s = BattleScenes.ToString();
			// Backslash-escaped commas stay inside an item together with their backslash.
			return Regex.Split(s, @"(?<!\\),");
		}
        public String ValidAlignments
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (ValidAlignments)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetValidAlignments()
		{
			// Same numeric parse as the other list fields: a null string throws, and bad entries
			// become 0.
			String s = ValidAlignments.ToString();
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
        public Int32 AlignmentEmphasisCombat
        {
            get;
            set;
        }

        public String PowerRange
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (PowerRange)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetPowerRange()
		{
			// The number of values is whatever the data holds; nothing here requires exactly two,
			// so callers must check the length before reading a min and max.
			String s = PowerRange.ToString();
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				Int32.TryParse(ss[i], out a);
				// A bad entry becomes 0, so "10,abc" gives [10, 0] and looks like a valid range.
				converted[i] = a;
			}
			return converted;
		}
        public String DisplayedDifficulty
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (DisplayedDifficulty)
		/// </summary>
		/// <returns>
		/// String[] containing 1 - many items depending on the original data item
		/// </returns>
		public String[] GetDisplayedDifficulty()
		{
			// Returns the raw text items; an empty string gives [""].
			String s = DisplayedDifficulty.ToString();
			return Regex.Split(s, @"(?<!\\),");
		}
        /// <summary>
        /// The milestone slots 1 to 3 are separate properties, each a box id paired with its own
        /// pull count.
        /// </summary>
        public String MileStoneReward1GachaBox
        {
            get;
            set;
        }

        public Int32 Milestone1NumberofPulls
        {
            get;
            set;
        }

        public String MileStoneReward2GachaBox
        {
            get;
            set;
        }

        public Int32 Milestone2NumberofPulls
        {
            get;
            set;
        }

        public String MileStoneReward3GachaBox
        {
            get;
            set;
        }

        public Int32 Milestone3NumberofPulls
        {
            get;
            set;
        }

        public String LocationScene
        {
            get;
            set;
        }

        public Int32 UnlockCaseFile
        {
            get;
            set;
        }

        public Int32 UnlockCaseMissionCount
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for map location rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MapLocationsList : List<MapLocations>, IBrivatecSerializable
    {
        public MapLocationsList()
        {
		
        }
	
        public MapLocationsList(List<MapLocations> subject) : base(subject)
        {
		
        }
    }
}
