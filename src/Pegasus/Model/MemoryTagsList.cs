/*
 * Holds one memory tag row, pairing a set bonus skill stored as a string with the count needed to
 * earn it, and groups such rows in MemoryTagsList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryTags : IGedItem
    {
        public MemoryTags()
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

        public String SetBonusSkill
        {
            get;
            set;
        }

        /// <summary>
        /// This is a plain integer with no lower bound, so zero and negative values are accepted as
        /// they stand.
        /// </summary>
        public Int32 AmountRequiredForBonus
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory tag rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryTagsList : List<MemoryTags>, IBrivatecSerializable
    {
        public MemoryTagsList()
        {
		
        }
	
        public MemoryTagsList(List<MemoryTags> subject) : base(subject)
        {
		
        }
    }
}
