using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    /// <summary>
    /// Map settings row. Several fields are comma-separated number lists stored as strings, each
    /// with a Get method that parses it.
    /// </summary>
    [Serializable]
    public class MapConfig : IGedItem
    {
        public MapConfig()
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

        /// <summary>
        /// Raw comma-separated text; use GetSoloClueTimeSecs to get the numbers.
        /// </summary>
        public String SoloClueTimeSecs
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (SoloClueTimeSecs)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetSoloClueTimeSecs()
		{
			// Every Get method in this class throws if its string was never set, and returns [0]
			// for an empty string.
			String s = SoloClueTimeSecs.ToString();
			// Splits only on commas with no backslash before them; an escaped item keeps its
			// backslash and then parses as 0.
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				// Unparsable or overflowing entries come back as 0, so "30,,60" gives [30, 0, 60]
				// and the array length always matches the number of items.
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
        public String SoloClueCoolDownSecs
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (SoloClueCoolDownSecs)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetSoloClueCoolDownSecs()
		{
			// Parses the same way as GetSoloClueTimeSecs, and the two lists are not checked to be
			// the same length.
			String s = SoloClueCoolDownSecs.ToString();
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
        public Int32 SoloClueMinimum
        {
            get;
            set;
        }

        public String SoloClueStartupDelaySecs
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (SoloClueStartupDelaySecs)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetSoloClueStartupDelaySecs()
		{
			// Same parse rule: a null string throws, and bad entries become 0.
			String s = SoloClueStartupDelaySecs.ToString();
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
        public Int32 SoloClueMaximumOnOneLocation
        {
            get;
            set;
        }

        public Int32 SoloClueCommonChance
        {
            get;
            set;
        }

        public Int32 SoloClueUncommonChance
        {
            get;
            set;
        }

        public Int32 SoloClueRareChance
        {
            get;
            set;
        }

        public Int32 SoloClueBoostUnpicked
        {
            get;
            set;
        }

        public Int32 SoloClueMaxRare
        {
            get;
            set;
        }

        public String TimedMissionLeadIn
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (TimedMissionLeadIn)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetTimedMissionLeadIn()
		{
			// Same parse rule as the other list fields; "5,10" gives [5, 10].
			String s = TimedMissionLeadIn.ToString();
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
        public Int32 TimedMissionsMax
        {
            get;
            set;
        }

        public Int32 TimedMissionExpirationMin
        {
            get;
            set;
        }

        public Int32 TimedMissionsMaxPreUnlock
        {
            get;
            set;
        }

        public String TimedMissionsLockedLeadIn
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (TimedMissionsLockedLeadIn)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetTimedMissionsLockedLeadIn()
		{
			// Same parse rule: a null string throws, and bad or overflowing entries become 0.
			String s = TimedMissionsLockedLeadIn.ToString();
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
        public Int32 GroupMissionsMaxShownPreGuild
        {
            get;
            set;
        }

        public Int32 GroupMissionsMaxActive
        {
            get;
            set;
        }

        public Int32 GroupMissionsMaxPlayerHelp
        {
            get;
            set;
        }

        /// <summary>
        /// The HVT fields in this row are plain numbers, except HVTCooldownPopulationSec, which is
        /// a list.
        /// </summary>
        public Int32 HVTMaxNonGuildMissions
        {
            get;
            set;
        }

        public String HVTCooldownPopulationSec
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (HVTCooldownPopulationSec)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetHVTCooldownPopulationSec()
		{
			// Same parse rule: a null string throws, and bad entries become 0 instead of failing.
			String s = HVTCooldownPopulationSec.ToString();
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
        public Int32 HVTMaxPlayerLimit
        {
            get;
            set;
        }

        public Int32 HVTMaxWatcherLimit
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for map config rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MapConfigList : List<MapConfig>, IBrivatecSerializable
    {
        public MapConfigList()
        {
		
        }
	
        public MapConfigList(List<MapConfig> subject) : base(subject)
        {
		
        }
    }
}
