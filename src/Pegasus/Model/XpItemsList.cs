namespace Pegasus.Model
{
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Content row for an xp item. XpAwarded, UnAlignedXpAward and AlignedXpAward are stored
  /// separately, and nothing here chooses between them.
  /// </summary>
  public class XpItems : IGedItem
  {
    public XpItems()
    {
    }
    
    public bool Active
    {
      get;
      set;
    }
    
    /// <summary>
    /// Specific xp item Id
    /// </summary>
    public string Id
    {
      get;
      set;
    }
    
    /// <summary>
    /// Xp awarded upon use
    /// </summary>
    public int XpAwarded
    {
      get;
      set;
    }
    
    /// <summary>
    /// Xp to be awarded to unaligned avatars
    /// </summary>
    public int UnAlignedXpAward
    {
      get;
      set;
    }
    
    /// <summary>
    /// Xp awarded to aligned avatars
    /// </summary>
    public int AlignedXpAward
    {
      get;
      set;
    }
    
    /// <summary>
    /// Currency(FDC) to be paid amount when upgrading this item via crafting in the Global Store
    /// </summary>
    public int UpgradeCost
    {
      get;
      set;
    }
    
    /// <summary>
    /// list of rarities that can be upgraded into this item
    /// </summary>
    public string Rarities
    {
      get;
      set;
    }
    
    /// <summary>
    /// Splits on unescaped commas and parses each piece as an int, so "3,4" gives [3, 4].
    /// Unparsable pieces become 0, so "" gives [0]. A null Rarities throws.
    /// </summary>
    public int[] GetRarities()
    {
       var _data = (this.Rarities).ToString();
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
    /// 1 - Synthetic
    /// 2 - Nievan
    /// 3 - Force
    /// 4 - Federation
    /// </summary>
    public int Alignment
    {
      get;
      set;
    }
    
    /// <summary>
    /// Rare star
    /// </summary>
    public int Rarity
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of XpItems rows. The copy constructor shares the row objects with subject.
  /// </summary>
  public class XpItemsList : System.Collections.Generic.List<XpItems>, Brivatec.Sdk.IBrivatecSerializable
  {
    public XpItemsList() : 
        base()
    {
    }
    
    public XpItemsList(System.Collections.Generic.List<XpItems> subject) : 
        base(subject)
    {
    }
  }
}
