using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    /// <summary>
    /// One memory row with three list fields stored as comma-separated strings.
    /// </summary>
    [Serializable]
    public class Memories : IGedItem
    {
        public Memories()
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

        public String Rarities
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (Rarities)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetRarities()
		{
			// Throws if Rarities is null; an empty string gives [0], which cannot be told apart
			// from an explicit "0".
			String s = Rarities.ToString();
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				// Entries that are not numbers or do not fit in Int32 become 0 without any error.
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
        public String TagId
        {
            get;
            set;
        }

        public Boolean UniqueMemory
        {
            get;
            set;
        }

        public String AvailableSlots
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (AvailableSlots)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetAvailableSlots()
		{
			// Same parse rule: "1,2,3" gives [1, 2, 3], and "1,,3" gives [1, 0, 3].
			String s = AvailableSlots.ToString();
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
        public String AffectedStats
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (AffectedStats)
		/// </summary>
		/// <returns>
		/// String[] containing 1 - many items depending on the original data item
		/// </returns>
		public String[] GetAffectedStats()
		{
			// Returns the raw text items; escaped commas stay in the item with their backslash.
			String s = AffectedStats.ToString();
			return Regex.Split(s, @"(?<!\\),");
		}
    }
	
    /// <summary>
    /// Concrete list type for memory rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoriesList : List<Memories>, IBrivatecSerializable
    {
        public MemoriesList()
        {
		
        }
	
        public MemoriesList(List<Memories> subject) : base(subject)
        {
		
        }
    }
}
