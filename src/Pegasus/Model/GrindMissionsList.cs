/*
 * Holds one grind mission row as a plain settable object and gathers such rows into
 * GrindMissionsList so they can be serialized. GrindMissions has no logic: every property is an
 * auto-property with no validation, so counts and costs keep whatever values the loader assigns.
 * The list class only adds constructors over List<GrindMissions>. Its copy constructor copies the
 * element references, not the rows themselves, and a null argument throws.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class GrindMissions : IGedItem
    {
        public GrindMissions()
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

        public String Location
        {
            get;
            set;
        }

        public Int32 Difficulty
        {
            get;
            set;
        }

        public Int32 Waves
        {
            get;
            set;
        }

        public Int32 EnemiesPerWave
        {
            get;
            set;
        }

        /// <summary>
        /// GachaBoxUsed is a string and NumberOfPulls a separate integer. No link between them is
        /// enforced here.
        /// </summary>
        public String GachaBoxUsed
        {
            get;
            set;
        }

        public Int32 NumberOfPulls
        {
            get;
            set;
        }

        public String AdditionalGuildRewardBox
        {
            get;
            set;
        }

        public Int32 AdditionalGuildNumberOfPulls
        {
            get;
            set;
        }

        public CurrencyType CostType
        {
            get;
            set;
        }

        public Int32 CostAmount
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for grind mission rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class GrindMissionsList : List<GrindMissions>, IBrivatecSerializable
    {
        public GrindMissionsList()
        {
		
        }
	
        public GrindMissionsList(List<GrindMissions> subject) : base(subject)
        {
		
        }
    }
}
