/*
 * Holds one curve entry keyed by Curve, Rarity and Level with a Single multiplier, and collects
 * such entries in MemoryCurvesList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MemoryCurves : IGedItem
    {
        public MemoryCurves()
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

        public Int32 Curve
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
        /// Multiplier is 0 in a row where it was never set, and no range is enforced on it.
        /// </summary>
        public Single Multiplier
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for memory curve rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MemoryCurvesList : List<MemoryCurves>, IBrivatecSerializable
    {
        public MemoryCurvesList()
        {
		
        }
	
        public MemoryCurvesList(List<MemoryCurves> subject) : base(subject)
        {
		
        }
    }
}
