/*
 * Holds one upgrade step for a given Rarity and Level, with its success chance, cost and cost
 * currency, and collects such rows in MemoryUpgradeList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryUpgrade : IGedItem
    {
        public MemoryUpgrade()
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

        public Int32 Rarity
        {
            get;
            set;
        }

        public Int32 Level
        {
            get;
            set;
        }

        /// <summary>
        /// SuccessPercent has no range check here, so any integer is stored as given. Cost only has
        /// meaning together with CostCurrencyType.
        /// </summary>
        public Int32 SuccessPercent
        {
            get;
            set;
        }

        public Int32 Cost
        {
            get;
            set;
        }

        public CurrencyType CostCurrencyType
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory upgrade rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryUpgradeList : List<MemoryUpgrade>, IBrivatecSerializable
    {
        public MemoryUpgradeList()
        {
		
        }
	
        public MemoryUpgradeList(List<MemoryUpgrade> subject) : base(subject)
        {
		
        }
    }
}
