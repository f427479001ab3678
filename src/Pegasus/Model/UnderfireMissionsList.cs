namespace Pegasus.Model
{
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Plain content row for a shared mission. The requirement values are stored as ints and nothing
  /// in this class checks them.
  /// </summary>
  public class UnderfireMissions : IGedItem
  {
    public UnderfireMissions()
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
    
    public int Slots
    {
      get;
      set;
    }
    
    /// <summary>
    /// Amount of Characters to put in a Shared Mission
    /// </summary>
    public int TeamSize
    {
      get;
      set;
    }
    
    /// <summary>
    /// Alignment Requirement to be a support only. If no requirement, just put no shared alignment targets. 
    /// </summary>
    public int AlignmentRequirement
    {
      get;
      set;
    }
    
    /// <summary>
    /// Character Rarity Requirement to be a support only. This is the minimum rare stars a character needs to be (e.g. if minimum rarity is 4, 4* 5* and 6* characters will have access to this mission) .
    /// </summary>
    public int MinimumRarityRequirement
    {
      get;
      set;
    }
    
    /// <summary>
    /// Character Rarity and Id requried. This is for missions that require a specific character to be a support and at a certain rare star. This can be an array, but if only one character is required the string needs to be in the format number x star. E.g. U 0 5 will be one character with id u 0 at 5*.
    /// </summary>
    public int SpecificCharacterRarityRequirement
    {
      get;
      set;
    }
    
    /// <summary>
    /// The reward box used for this mission 
    /// </summary>
    public string RewardBox
    {
      get;
      set;
    }
    
    /// <summary>
    /// Amount of times the reward box is applied
    /// </summary>
    public int NumberOfPulls
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of UnderfireMissions rows. The copy constructor shares the row objects with
  /// subject.
  /// </summary>
  public class UnderfireMissionsList : System.Collections.Generic.List<UnderfireMissions>, Brivatec.Sdk.IBrivatecSerializable
  {
    public UnderfireMissionsList() : 
        base()
    {
    }
    
    public UnderfireMissionsList(System.Collections.Generic.List<UnderfireMissions> subject) : 
        base(subject)
    {
    }
  }
}
