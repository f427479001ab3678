namespace Pegasus.Model
{
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using Brivatec.Sdk;
  
  /// <summary>
  /// One content row. Every Get method splits its string property again on each call and returns a
  /// new array.
  /// </summary>
  public class StoryBattles : IGedItem
  {
    public StoryBattles()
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
    /// For internal informational purposes only
    /// </summary>
    public string Description
    {
      get;
      set;
    }
    
    /// <summary>
    /// Route used - used for narrative boxes this works in tandem with MomentIDPre and MomentIDPost 
    /// </summary>
    public int Route
    {
      get;
      set;
    }
    
    /// <summary>
    /// Used to decide box design in API – Box will use the Mission Prop in Json (in correct order) to decide the design and breakdowns for the box
    /// </summary>
    public int MissionId
    {
      get;
      set;
    }
    
    /// <summary>
    /// Narrative for evidence brief
    /// </summary>
    public int NarrativeBriefID
    {
      get;
      set;
    }
    
    /// <summary>
    /// WaveIDs
    /// </summary>
    public int WaveId
    {
      get;
      set;
    }
    
    /// <summary>
    /// Enemy Selection atm the only valid entry are setups since we do not have enough enemy to fill the spot of a target
    /// </summary>
    public string TargetID
    {
      get;
      set;
    }
    
    /// <summary>
    /// C = casefile, W = world, U = underfire, T = text
    /// </summary>
    public CurrencyType CostType
    {
      get;
      set;
    }
    
    /// <summary>
    /// This the id of the enemy - each enemy within an AI wave is checked against this list - example 4150003,4150004 so one of these two enemies will fight you – again atm use the setup enemies since there are no non setup story enemies
    /// </summary>
    public string EnemyId
    {
      get;
      set;
    }
    
    /// <summary>
    /// Splits on commas that are not preceded by a backslash. An escaped comma stays in its piece,
    /// backslash included. "4150003,4150004" gives two ids, while an empty string gives one empty
    /// id. A null EnemyId throws NullReferenceException.
    /// </summary>
    public string[] GetEnemyId()
    {
       var _data = (this.EnemyId).ToString();
       return Regex.Split(_data, @"(?<!\\),"); 
    }
    
    /// <summary>
    /// Moment! IDs for the narrative moments before battle – example 1100001,1100002,1100003 the actual printed narratives are determined by the route selected since the narrative moment ids are shared with battle effects – the image in narrative moment will be used as BG (so 1006015 = a random image durinig deceit route, 1005003 = an image during the power route and so on) - these will play one after the other (either as moments around front line speech or as a text box reel)
    /// </summary>
    public string MomentIDPre
    {
      get;
      set;
    }
    
    /// <summary>
    /// Splits like GetEnemyId, then parses each piece as an int, keeping the order. A piece that
    /// does not parse becomes 0; this includes an empty piece and a value beyond int range. So ""
    /// gives [0], and "1100001,x" gives [1100001, 0]. Spaces around a number and a leading minus
    /// are accepted. A null string throws.
    /// </summary>
    public int[] GetMomentIDPre()
    {
       var _data = (this.MomentIDPre).ToString();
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
    /// Moment! IDs for the narrative moments pre battle – same as pre battle but one will play after the battle is done
    /// </summary>
    public string MomentIDPost
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre, one entry per unescaped comma-separated piece.
    /// </summary>
    public int[] GetMomentIDPost()
    {
       var _data = (this.MomentIDPost).ToString();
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
    /// Narratives to display before a battle
    /// </summary>
    public string NarrativeIDPre
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre; an empty string gives [0], not an empty array.
    /// </summary>
    public int[] GetNarrativeIDPre()
    {
       var _data = (this.NarrativeIDPre).ToString();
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
    /// Narratives to display after a battle
    /// </summary>
    public string NarrativeIDPost
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre; unparsable pieces come back as 0.
    /// </summary>
    public int[] GetNarrativeIDPost()
    {
       var _data = (this.NarrativeIDPost).ToString();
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
    /// Intel gained from mission when completed
    /// </summary>
    public string EvidenceId
    {
      get;
      set;
    }
    
    /// <summary>
    /// difficulty one cost paid
    /// </summary>
    public int CostDiff1
    {
      get;
      set;
    }
    
    /// <summary>
    /// difficulty two cost paid
    /// </summary>
    public int CostDiff2
    {
      get;
      set;
    }
    
    /// <summary>
    /// difficulty three cost paid
    /// </summary>
    public int CostDiff3
    {
      get;
      set;
    }
    
    /// <summary>
    /// difficulty four(hard) cost paid
    /// </summary>
    public int CostDiff4
    {
      get;
      set;
    }
    
    /// <summary>
    /// stars for this boss
    /// </summary>
    public string EnemyRarityDiff1
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre. The rarity and level arrays for each difficulty are parsed
    /// separately, and nothing here makes their lengths match.
    /// </summary>
    public int[] GetEnemyRarityDiff1()
    {
       var _data = (this.EnemyRarityDiff1).ToString();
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
    /// stars for synthetic this boss
    /// </summary>
    public string SyntheticEnemyRarityDiff1
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetSyntheticEnemyRarityDiff1()
    {
       var _data = (this.SyntheticEnemyRarityDiff1).ToString();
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
    /// level for this boss
    /// </summary>
    public string EnemyLevelDiff1
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre; read it alongside GetEnemyRarityDiff1 by index.
    /// </summary>
    public int[] GetEnemyLevelDiff1()
    {
       var _data = (this.EnemyLevelDiff1).ToString();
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
    /// level for synthetic this boss
    /// </summary>
    public string SyntheticEnemyLevelDiff1
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetSyntheticEnemyLevelDiff1()
    {
       var _data = (this.SyntheticEnemyLevelDiff1).ToString();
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
    
    public string EnemyRarityDiff2
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyRarityDiff2()
    {
       var _data = (this.EnemyRarityDiff2).ToString();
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
    
    public string EnemyLevelDiff2
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyLevelDiff2()
    {
       var _data = (this.EnemyLevelDiff2).ToString();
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
    
    public string EnemyRarityDiff3
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyRarityDiff3()
    {
       var _data = (this.EnemyRarityDiff3).ToString();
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
    
    public string EnemyLevelDiff3
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyLevelDiff3()
    {
       var _data = (this.EnemyLevelDiff3).ToString();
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
    
    public string EnemyRarityDiff4
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyRarityDiff4()
    {
       var _data = (this.EnemyRarityDiff4).ToString();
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
    
    public string EnemyLevelDiff4
    {
      get;
      set;
    }
    
    /// <summary>
    /// Parsed like GetMomentIDPre.
    /// </summary>
    public int[] GetEnemyLevelDiff4()
    {
       var _data = (this.EnemyLevelDiff4).ToString();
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
    
    public int NumberofPulls
    {
      get;
      set;
    }
    
    public string RewardBoxDiff1
    {
      get;
      set;
    }
    
    public int NumberofPullsDiff1
    {
      get;
      set;
    }
    
    public string RewardBoxDiff2
    {
      get;
      set;
    }
    
    public int NumberofPullsDiff2
    {
      get;
      set;
    }
    
    public string RewardBoxDiff3
    {
      get;
      set;
    }
    
    public int NumberofPullsDiff3
    {
      get;
      set;
    }
    
    public string RewardBoxDiff4
    {
      get;
      set;
    }
    
    public int NumberofPullsDiff4
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of StoryBattles rows. The copy constructor shares the row objects with subject.
  /// </summary>
  public class StoryBattlesList : System.Collections.Generic.List<StoryBattles>, Brivatec.Sdk.IBrivatecSerializable
  {
    public StoryBattlesList() : 
        base()
    {
    }
    
    public StoryBattlesList(System.Collections.Generic.List<StoryBattles> subject) : 
        base(subject)
    {
    }
  }
}
