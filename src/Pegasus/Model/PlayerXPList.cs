/*
 * Holds one player level row: the XP needed to reach it, the cumulative XP, a feature unlock, a
 * gacha pull reward, a currency reward and a currency cap increase. Such rows are collected in
 * PlayerXPList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class PlayerXP : IGedItem
    {
        public PlayerXP()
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

        public Int32 XPRequired
        {
            get;
            set;
        }

        /// <summary>
        /// XPRequired and CumulativeXP are stored separately. Nothing here computes one from the
        /// other or checks that CumulativeXP equals the previous row's total plus XPRequired.
        /// </summary>
        public Int32 CumulativeXP
        {
            get;
            set;
        }

        public LevelupFeature FeatureUnlocked
        {
            get;
            set;
        }

        public Int32 AmountOfPulls
        {
            get;
            set;
        }

        public String GachaBoxId
        {
            get;
            set;
        }

        public CurrencyType CurrencyGiven
        {
            get;
            set;
        }

        public Int32 RewardAmountGiven
        {
            get;
            set;
        }

        /// <summary>
        /// CapTypeIncreased reuses CurrencyType. It is paired with CapValueIncrease, and
        /// CurrencyGiven with RewardAmountGiven, only by naming, not by any structure.
        /// </summary>
        public CurrencyType CapTypeIncreased
        {
            get;
            set;
        }

        public Int32 CapValueIncrease
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for player XP rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class PlayerXPList : List<PlayerXP>, IBrivatecSerializable
    {
        public PlayerXPList()
        {
		
        }
	
        public PlayerXPList(List<PlayerXP> subject) : base(subject)
        {
		
        }
    }
}
