namespace Pegasus.Model
{
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using Brivatec.Sdk;
  
  /// <summary>
  /// One content row. Every Get method splits its string again on each call, using the same
  /// escaped-comma rule as StoryBattles.
  /// </summary>
  public class StoryMissions : IGedItem
  {
    public StoryMissions()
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
    /// Which casefile to unlock
    /// </summary>
    public int CaseFile
    {
      get;
      set;
    }
    
    /// <summary>
    /// target intel intro letter
    /// </summary>
    public string Description
    {
      get;
      set;
    }
    
    /// <summary>
    /// Target to enable after the mission
    /// </summary>
    public string TargetIds
    {
      get;
      set;
    }
    
    /// <summary>
    /// A comma preceded by a backslash does not split. An empty string gives one empty id, and a
    /// null string throws.
    /// </summary>
    public string[] GetTargetIds()
    {
       var _data = (this.TargetIds).ToString();
       return Regex.Split(_data, @"(?<!\\),"); 
    }
    
    /// <summary>
    /// Target to display at the start of the mission
    /// </summary>
    public string DisplayedTargetIds
    {
      get;
      set;
    }
    
    /// <summary>
    /// Split like GetTargetIds; the pieces are returned as strings, unparsed.
    /// </summary>
    public string[] GetDisplayedTargetIds()
    {
       var _data = (this.DisplayedTargetIds).ToString();
       return Regex.Split(_data, @"(?<!\\),"); 
    }
    
    /// <summary>
    /// Case file targets shown through Mission progression. Uses Moment IDs 'AC6_INTEL_MISSION_{case ID}_{mission progress number}_{cleared or not}
    /// 0 - Mission start
    /// 1 - 25% completed
    /// 2- 50% completed
    /// 3 - 75% completed
    /// 4 - 100% completed
    /// 
    /// 0 - Mission in progress
    /// 1 - Mission complete 
    /// 
    /// Also individual strings are targetted:
    /// 
    /// AC6_INTEL_MISSION_XHN_{evidence id}_1
    /// AC6_INTEL_MISSION_XHE_{evidence id}_1
    /// 
    /// AC6_INTEL_MISSION_XHN_XHN03_1
    /// </summary>
    public string SuspectConclusion
    {
      get;
      set;
    }
    
    /// <summary>
    /// Each piece must be a plain integer. Any piece that does not parse, such as a text id, is
    /// returned as 0.
    /// </summary>
    public int[] GetSuspectConclusion()
    {
       var _data = (this.SuspectConclusion).ToString();
       var splitData = Regex.Split(_data, @"(?<!\\),"); 
       int[] convertedArray = new int[splitData.Length];
       
       for(int i=0;i < splitData.Length;i++)
       {
          int convertedValue = 0;
          int.TryParse(splitData[i], out convertedValue);	
          convertedArray[i] = convertedValue;
       }
       return convertedArray;
    }
    
    public string TargetLocationID
    {
      get;
      set;
    }
    
    /// <summary>
    /// 1 = Floon and 2 = Miranda 3 = Dr. Ferrum
    /// </summary>
    public string MissionGiverid
    {
      get;
      set;
    }
    
    /// <summary>
    /// Used in AC6 Map Prototype only - These are the number Of targets to show at the start of the mission
    /// </summary>
    public int TargetsShownAtStart
    {
      get;
      set;
    }
    
    /// <summary>
    /// (This was created for the API when a mission is completed which needs to add specific amount of intel or not) - The Intel in this Mission
    /// 
    /// (Low intel amount can be from -10 to 25)
    /// (High intel amount can be from 3 to 35)
    /// </summary>
    public string IntelAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// A leading minus is accepted, so "-10,25" gives [-10, 25].
    /// </summary>
    public int[] GetIntelAmount()
    {
       var _data = (this.IntelAmount).ToString();
       var splitData = Regex.Split(_data, @"(?<!\\),"); 
       int[] convertedArray = new int[splitData.Length];
       
       for(int i=0;i < splitData.Length;i++)
       {
          int convertedValue = 0;
          int.TryParse(splitData[i], out convertedValue);	
          convertedArray[i] = convertedValue;
       }
       return convertedArray;
    }
    
    /// <summary>
    /// This was created for the API this count should be the minimum amount of intel for this mission
    /// 
    /// Low = 3500
    /// High = 6000
    /// </summary>
    public string BaseLineAmount
    {
      get;
      set;
    }
    
    /// <summary>
    /// "3500" gives [3500]; an empty string gives [0].
    /// </summary>
    public int[] GetBaseLineAmount()
    {
       var _data = (this.BaseLineAmount).ToString();
       var splitData = Regex.Split(_data, @"(?<!\\),"); 
       int[] convertedArray = new int[splitData.Length];
       
       for(int i=0;i < splitData.Length;i++)
       {
          int convertedValue = 0;
          int.TryParse(splitData[i], out convertedValue);	
          convertedArray[i] = convertedValue;
       }
       return convertedArray;
    }
    
    /// <summary>
    /// 0 no decision / 1 = deception / 2 = power / 3 = fear
    /// </summary>
    public int DecisionTrigger
    {
      get;
      set;
    }
    
    /// <summary>
    /// Route linked to this Mission
    /// </summary>
    public int Route
    {
      get;
      set;
    }
    
    /// <summary>
    /// Unlocks a location to Visit and Trigger Location palette layer swap - these are locations on the main map
    /// </summary>
    public int LocationUnlockID
    {
      get;
      set;
    }
    
    /// <summary>
    /// The number of additional targest needed to start a mission greater than normal 
    /// </summary>
    public int AdditionalMinSoloClues
    {
      get;
      set;
    }
    
    /// <summary>
    /// Additional C.A.S.E Files
    /// </summary>
    public int AdditionalTimedMissions
    {
      get;
      set;
    }
    
    public string AddToCasefileIntelGain
    {
      get;
      set;
    }
    
    /// <summary>
    /// Split like GetTargetIds and returned as strings.
    /// </summary>
    public string[] GetAddToCasefileIntelGain()
    {
       var _data = (this.AddToCasefileIntelGain).ToString();
       return Regex.Split(_data, @"(?<!\\),"); 
    }
    
    public string AddToCasefilePostBattle
    {
      get;
      set;
    }
    
    /// <summary>
    /// Split like GetTargetIds and returned as strings.
    /// </summary>
    public string[] GetAddToCasefilePostBattle()
    {
       var _data = (this.AddToCasefilePostBattle).ToString();
       return Regex.Split(_data, @"(?<!\\),"); 
    }
    
    public int EndingNarrativeID
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of StoryMissions rows. The copy constructor shares the row objects with subject.
  /// </summary>
  public class StoryMissionsList : System.Collections.Generic.List<StoryMissions>, Brivatec.Sdk.IBrivatecSerializable
  {
    public StoryMissionsList() : 
        base()
    {
    }
    
    public StoryMissionsList(System.Collections.Generic.List<StoryMissions> subject) : 
        base(subject)
    {
    }
  }
}
