namespace Pegasus.Model
{
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  /// <summary>
  /// One content row with no parsing logic. Each reward box is kept as an id string and paired with
  /// its own pull count field.
  /// </summary>
  public class TimedMissions : IGedItem
  {
    public TimedMissions()
    {
    }
    
    public bool Active
    {
      get;
      set;
    }
    
    public string Id
    {
      get;
      set;
    }
    
    /// <summary>
    /// Unused for now
    /// </summary>
    public int MissionType
    {
      get;
      set;
    }
    
    /// <summary>
    /// The timed missions rarity
    /// </summary>
    public int Rarity
    {
      get;
      set;
    }
    
    /// <summary>
    /// Unused
    /// </summary>
    public string Target
    {
      get;
      set;
    }
    
    /// <summary>
    /// Minimum Team Size
    /// </summary>
    public int CharacterAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// Low Bonus Requirement Number
    /// </summary>
    public int LowBonus
    {
      get;
      set;
    }
    
    /// <summary>
    /// High Bonus Requirement Number
    /// </summary>
    public int HighBonus
    {
      get;
      set;
    }
    
    /// <summary>
    /// Alignment Bonus Id
    /// </summary>
    public int BonusAlignmentId
    {
      get;
      set;
    }
    
    /// <summary>
    /// Amount of synthetics needed
    /// </summary>
    public int AlignmentBonusAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// Class Bonus
    /// </summary>
    public int BonusClassId
    {
      get;
      set;
    }
    
    /// <summary>
    /// Number Needed for Class Bonus
    /// </summary>
    public int ClassBonusAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// Stat that is needed for more reward or more time reduction
    /// </summary>
    public int BonusStatId
    {
      get;
      set;
    }
    
    /// <summary>
    /// The amount of characters matching stat Required BonusStatId 
    /// </summary>
    public int BonusStatRequiredAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// The amount of Stat bonus applied
    /// </summary>
    public int StatBonusAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// Character with Low Reward and Timer Bonus
    /// </summary>
    public string CharacterBonus
    {
      get;
      set;
    }
    
    /// <summary>
    /// Tells if character is required in the Team
    /// </summary>
    public bool CharacterRequired
    {
      get;
      set;
    }
    
    /// <summary>
    /// Cost Mission for Minimum Rarity
    /// </summary>
    public int RarityMin
    {
      get;
      set;
    }
    
    /// <summary>
    /// Cost Mission for Max Rarity
    /// </summary>
    public int RarityMax
    {
      get;
      set;
    }
    
    /// <summary>
    /// Minimum Timer in mins
    /// </summary>
    public int CompletionTimeMin
    {
      get;
      set;
    }
    
    /// <summary>
    /// the reward box to be applied - if the CompletionTimeMin is greater than this then no reward
    /// </summary>
    public string RewardBox
    {
      get;
      set;
    }
    
    /// <summary>
    /// This will be the number of pulls for RewardBox
    /// </summary>
    public int NumberOfPulls
    {
      get;
      set;
    }
    
    /// <summary>
    /// If High or low bonus is satisfied this box is added 
    /// 
    /// (only one reward box per timed missions) – if rebalancing and we need more rewards to be added we can add a second reward box 
    /// </summary>
    public string LowBonusRewardBox
    {
      get;
      set;
    }
    
    /// <summary>
    /// This will be the number of draws for LowBonusRewardBox 
    /// </summary>
    public int LowBonusNumberOfPulls
    {
      get;
      set;
    }
    
    /// <summary>
    /// If High bonus only this box is added
    /// </summary>
    public string HighBonusRewardBox
    {
      get;
      set;
    }
    
    /// <summary>
    /// This will be the number of draws for HighBonusRewardBox 
    /// </summary>
    public int HighBonusNumberOfPulls
    {
      get;
      set;
    }
    
    /// <summary>
    /// If a mission rolls this %  play an animation ahead of the mission completing revealing that this is a bigger reward than normal – the actual duration can be as short as the animation 
    /// 
    /// EG Low:4seco High 6, H: 8 32% 
    /// M: 10 24s 64%
    /// L:11 24s 64% 
    /// Mostly this will be as above but there will be options for a Low-Mid 12 24s 72%
    /// Mid-Mid 22 35s 80%
    /// </summary>
    public int EscalationChance
    {
      // Stored as a whole percentage, so 32 means a 32% chance.
      get;
      set;
    }
    
    /// <summary>
    /// This should be the mission duration + 5-10 mins this is a fixed increase by a value above – for example – if the missions duration is 5mins and escalation is 18 mins the 18 mins is a replacement not an addition – 5mins mission escalates to 18mins 
    /// </summary>
    public int EscalationTimeMins
    {
      get;
      set;
    }
    
    /// <summary>
    /// This is be the normal treatment of the AC6 system. Each of these rolls the number of blocks in the Number of box 
    /// 
    /// EG :
    /// Base reward draws 2 rolls (2 chances for a box, low high and med) 
    /// Low box draw 1 rolls (1 chance for a box, low high or medium) 
    /// High box draw 2 rolls (2 chances for a box, low high or medium) 
    /// mod => IndividualRewards.Mod ... small, medium, large
    /// </summary>
    public string EscalationBaseRewardBox
    {
      get;
      set;
    }
    
    /// <summary>
    /// this is the escalation base Number of block value 
    /// </summary>
    public int EscalationBaseNumberOfPulls
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of TimedMissions rows. The copy constructor shares the row objects with subject.
  /// </summary>
  public class TimedMissionsList : System.Collections.Generic.List<TimedMissions>, Brivatec.Sdk.IBrivatecSerializable
  {
    public TimedMissionsList() : 
        base()
    {
    }
    
    public TimedMissionsList(System.Collections.Generic.List<TimedMissions> subject) : 
        base(subject)
    {
    }
  }
}
