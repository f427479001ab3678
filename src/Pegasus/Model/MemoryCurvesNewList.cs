/*
 * Holds one curve row defined by a starting amount, a gain per level and a boost at max, rather
 * than by separate points for each level, and collects such rows in MemoryCurvesNewList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryCurvesNew : IGedItem
    {
        public MemoryCurvesNew()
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

        public Int32 CurveNumber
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
        /// Percentage is only a flag stored beside the amounts. This class applies no conversion,
        /// so StartingLevelAmount, LevelGain and BoostAtMax are stored the same way whether it is
        /// true or false.
        /// </summary>
        public Boolean Percentage
        {
            get;
            set;
        }

        public Single StartingLevelAmount
        {
            get;
            set;
        }

        public Single LevelGain
        {
            get;
            set;
        }

        public Single BoostAtMax
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for MemoryCurvesNew rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryCurvesNewList : List<MemoryCurvesNew>, IBrivatecSerializable
    {
        public MemoryCurvesNewList()
        {
		
        }
	
        public MemoryCurvesNewList(List<MemoryCurvesNew> subject) : base(subject)
        {
		
        }
    }
}
