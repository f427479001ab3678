/*
 * Holds one high value target row: timing, cost, an attempt limit, a comma-separated list of
 * battle scenes, and four fixed mission, gacha box and item-count slots. GetBattleScenes is the
 * only logic; it splits BattleScenes on unescaped commas. The slots are numbered properties rather
 * than a collection, so a fifth slot would need three new properties. HighValueTargetsList gathers
 * the rows for serialization.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    [Serializable]
    public class HighValueTargets : IGedItem
    {
        public HighValueTargets()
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

        public Int32 TimeMins
        {
            get;
            set;
        }

        public CurrencyType CostType
        {
            get;
            set;
        }

        public Int32 CostAmount
        {
            get;
            set;
        }

        public Int32 MaxAttempts
        {
            get;
            set;
        }

        /// <summary>
        /// This is stored as one raw string. Call GetBattleScenes to get the separate entries.
        /// </summary>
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
			// BattleScenes must be non-null because ToString is called on it directly. An empty
			// string gives a one-element array holding "".
			String s = BattleScenes.ToString();
			// The lookbehind splits only on commas that are not preceded by a backslash, and the
			// backslash stays in the piece: "a,b\,c" gives ["a", "b\,c"].
			return Regex.Split(s, @"(?<!\\),");
		}
        /// <summary>
        /// Mission1 to Mission4, GachaBox1 to GachaBox4 and ItemsGained1 to ItemsGained4 form four
        /// parallel slots, matched by their trailing digit.
        /// </summary>
        public String Mission1
        {
            get;
            set;
        }

        public String GachaBox1
        {
            get;
            set;
        }

        public Int32 ItemsGained1
        {
            get;
            set;
        }

        public String Mission2
        {
            get;
            set;
        }

        public String GachaBox2
        {
            get;
            set;
        }

        public Int32 ItemsGained2
        {
            get;
            set;
        }

        public String Mission3
        {
            get;
            set;
        }

        public String GachaBox3
        {
            get;
            set;
        }

        public Int32 ItemsGained3
        {
            get;
            set;
        }

        public String Mission4
        {
            get;
            set;
        }

        public String GachaBox4
        {
            get;
            set;
        }

        public Int32 ItemsGained4
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for high value target rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class HighValueTargetsList : List<HighValueTargets>, IBrivatecSerializable
    {
        public HighValueTargetsList()
        {
		
        }
	
        public HighValueTargetsList(List<HighValueTargets> subject) : base(subject)
        {
		
        }
    }
}
