/*
 * Holds one special moment row tied to a case file and a mission, with trigger, battle and reveal
 * settings, a comma-separated TypeOfMoment list and a NarrativeID, and collects such rows in
 * SpecialMomentsList. GetTypeOfMoment turns TypeOfMoment into integers, one for each piece
 * separated by an unescaped comma.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    [Serializable]
    public class SpecialMoments : IGedItem
    {
        public SpecialMoments()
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

        public Int32 CaseFile
        {
            get;
            set;
        }

        public Int32 MissionId
        {
            get;
            set;
        }

        public Int32 IntelTrigger
        {
            get;
            set;
        }

        public Int32 ForceBattle
        {
            get;
            set;
        }

        public String TypeOfMoment
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (TypeOfMoment)
		/// </summary>
		/// <returns>
		/// Int32 Array containing 1 - many items converted from strings
		/// </returns>
		public Int32[] GetTypeOfMoment()
		{
			// TypeOfMoment must be non-null because ToString is called on it directly.
			String s = TypeOfMoment.ToString();
			String[] ss = Regex.Split(s, @"(?<!\\),");
			// There is one slot per split piece, so text with n unescaped commas yields n + 1
			// values.
			Int32[] converted = new Int32[ss.Length];
			for(int i = 0; i < ss.Length; ++i)
			{
				Int32 a = 0;
				// Any piece that is not a valid Int32, including an empty piece, stays 0: "1,,4"
				// gives [1, 0, 4].
				Int32.TryParse(ss[i], out a);
				converted[i] = a;
			}
			return converted;
		}
        public Int32 NarrativeID
        {
            get;
            set;
        }

        public Boolean ResumeBattle
        {
            get;
            set;
        }

        public Int32 TargetImageRevealed
        {
            get;
            set;
        }

        public Int32 TargetNameRevealed
        {
            get;
            set;
        }

        /// <summary>
        /// AddToCasefile is a string while CaseFile is an Int32, and nothing here links the two.
        /// </summary>
        public String AddToCasefile
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for special moment rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class SpecialMomentsList : List<SpecialMoments>, IBrivatecSerializable
    {
        public SpecialMomentsList()
        {
		
        }
	
        public SpecialMomentsList(List<SpecialMoments> subject) : base(subject)
        {
		
        }
    }
}
