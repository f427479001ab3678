using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    /// <summary>
    /// One skill row: its energy cost, targeting and trigger numbers, and a comma-separated list of
    /// effect ids.
    /// </summary>
    [Serializable]
    public class Skills : IGedItem
    {
        public Skills()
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

        public Single EnergyCost
        {
            get;
            set;
        }

        public Int32 PrimaryTarget
        {
            get;
            set;
        }

        public Int32 Sequence
        {
            get;
            set;
        }

        public Int32 Trigger
        {
            get;
            set;
        }

        public String Effects
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (Effects)
		/// </summary>
		/// <returns>
		/// String[] containing 1 - many items depending on the original data item
		/// </returns>
		public String[] GetEffects()
		{
			// Throws if Effects is null; an empty string gives [""], not an empty array.
			String s = Effects.ToString();
			// Splits only on commas with no backslash before them, and the backslash stays in the
			// item.
			return Regex.Split(s, @"(?<!\\),");
		}
        public String ReplaceSkillId
        {
            get;
            set;
        }

        public String SkillIconID
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for skill rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class SkillsList : List<Skills>, IBrivatecSerializable
    {
        public SkillsList()
        {
		
        }
	
        public SkillsList(List<Skills> subject) : base(subject)
        {
		
        }
    }
}
