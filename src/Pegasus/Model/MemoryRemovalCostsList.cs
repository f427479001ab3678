/*
 * Holds one removal cost row, an amount and a currency type for a given Level and Rarity, and
 * collects such rows in MemoryRemovalCostsList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryRemovalCosts : IGedItem
    {
        public MemoryRemovalCosts()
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

        public Int32 Level
        {
            get;
            set;
        }

        public Int32 Rarity
        {
            get;
            set;
        }

        /// <summary>
        /// CurrencyCost and CurrencyType are separate fields, so an amount only has meaning
        /// together with its type. A CurrencyType that is never set keeps the enum's zero value.
        /// </summary>
        public Int32 CurrencyCost
        {
            get;
            set;
        }

        public CurrencyType CurrencyType
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory removal cost rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryRemovalCostsList : List<MemoryRemovalCosts>, IBrivatecSerializable
    {
        public MemoryRemovalCostsList()
        {
		
        }
	
        public MemoryRemovalCostsList(List<MemoryRemovalCosts> subject) : base(subject)
        {
		
        }
    }
}
