/*
 * Holds one mission requirement row with an Exclusive flag, a raid reward proportion, and a raid
 * boss gacha box reward with its pull count, and groups such rows in MissionRequirementsList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MissionRequirements : IGedItem
    {
        public MissionRequirements()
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

        public Boolean Exclusive
        {
            get;
            set;
        }

        public Int32 ProportionofRaidRewards
        {
            get;
            set;
        }

        /// <summary>
        /// The reward box is a string paired with NumberofPulls. Neither is validated, so a null
        /// box with a nonzero pull count is accepted.
        /// </summary>
        public String RaidBossGachaBoxReward
        {
            get;
            set;
        }

        public Int32 NumberofPulls
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for mission requirement rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MissionRequirementsList : List<MissionRequirements>, IBrivatecSerializable
    {
        public MissionRequirementsList()
        {
		
        }
	
        public MissionRequirementsList(List<MissionRequirements> subject) : base(subject)
        {
		
        }
    }
}
