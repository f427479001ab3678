/*
 * Holds one narrative line: its NarrativeLoc text, speaker, side, expression, display options and
 * a comma-separated Moment list, and collects such lines in NarrativeList. GetMoment is the only
 * logic; it converts Moment into one integer for each piece separated by an unescaped comma.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    [Serializable]
    public class Narrative : IGedItem
    {
        public Narrative()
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

        public Int32 NarrativeId
        {
            get;
            set;
        }

        public String NarrativeLoc
        {
            get;
            set;
        }

        public Int32 Side
        {
            get;
            set;
        }

        public Int32 Expression
        {
            get;
            set;
        }

        public Boolean HideCharacter
        {
            get;
            set;
        }

        public String CharacterId
        {
            get;
            set;
        }

        public String DisplayedCharacterName
        {
            get;
            set;
        }

        public Int32 FontStyle
        {
            get;
            set;
        }

        public Int32 Choice
        {
            get;
            set;
        }

        /// <summary>
        /// This is the raw string form. Callers that need the numbers should use GetMoment rather
        /// than reading this directly.
        /// </summary>
        public String Moment
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (Moment)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetMoment()
		{
			// Moment must be non-null because ToString is called on it directly. An empty string
			// yields a single 0.
			String s = Moment.ToString();
			// The split happens only on commas with no backslash before them. An escaped comma
			// keeps both characters in its piece, which then fails to parse and becomes 0.
			String[] ss = Regex.Split(s, @"(?<!\\),");
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				// TryParse writes 0 on failure or overflow, so "3,,7" yields [3, 0, 7] and no
				// exception is thrown.
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
        public Int32 TurnToPage
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for narrative rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class NarrativeList : List<Narrative>, IBrivatecSerializable
    {
        public NarrativeList()
        {
		
        }
	
        public NarrativeList(List<Narrative> subject) : base(subject)
        {
		
        }
    }
}
