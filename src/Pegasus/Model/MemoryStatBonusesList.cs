/*
 * Holds one memory stat bonus row, with the stat effect as a string, an upgrade curve number and
 * several flags, and collects such rows in MemoryStatBonusesList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryStatBonuses : IGedItem
    {
        public MemoryStatBonuses()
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

        public String StatEffect
        {
            get;
            set;
        }

        public Int32 MemoryUpgradeCurve
        {
            get;
            set;
        }

        public Boolean PositiveEffect
        {
            get;
            set;
        }

        /// <summary>
        /// SetBonus, SetIsPercentage and SetBonusAmount are stored independently. Nothing here
        /// requires SetBonusAmount to be set when SetBonus is true.
        /// </summary>
        public Boolean SetBonus
        {
            get;
            set;
        }

        public Boolean SetIsPercentage
        {
            get;
            set;
        }

        public Single SetBonusAmount
        {
            get;
            set;
        }

        /// <summary>
        /// IsNOTCombat is phrased in the negative: true marks the non-combat case, and its default
        /// of false means combat.
        /// </summary>
        public Boolean IsNOTCombat
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory stat bonus rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryStatBonusesList : List<MemoryStatBonuses>, IBrivatecSerializable
    {
        public MemoryStatBonusesList()
        {
		
        }
	
        public MemoryStatBonusesList(List<MemoryStatBonuses> subject) : base(subject)
        {
		
        }
    }
}
