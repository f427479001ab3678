/*
 * Holds one point of a power curve, a Value for a given Rarity and Level, and collects such rows
 * in MemoriesPowerCurveList. Nothing here looks rows up or prevents two rows from sharing the same
 * Rarity and Level, so any uniqueness depends on the data.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoriesPowerCurve : IGedItem
    {
        public MemoriesPowerCurve()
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

        public Int32 Value
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory power curve rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoriesPowerCurveList : List<MemoriesPowerCurve>, IBrivatecSerializable
    {
        public MemoriesPowerCurveList()
        {
		
        }
	
        public MemoriesPowerCurveList(List<MemoriesPowerCurve> subject) : base(subject)
        {
		
        }
    }
}
