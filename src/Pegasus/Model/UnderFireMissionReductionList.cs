namespace Pegasus.Model
{
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  /// <summary>
  /// Content row that pairs a mission time with a reduction. Both values are stored as given and
  /// nothing here converts or applies them.
  /// </summary>
  public class UnderFireMissionReduction : IGedItem
  {
    public UnderFireMissionReduction()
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
    /// Number of mins of mission time
    /// </summary>
    public int MissionTimeMins
    {
      get;
      set;
    }
    
    /// <summary>
    /// Number of secs this mission gives to reduce mission time
    /// </summary>
    public int ReductionPerSupportMissionMins
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Content list of UnderFireMissionReduction rows. The copy constructor shares the row objects
  /// with subject.
  /// </summary>
  public class UnderFireMissionReductionList : System.Collections.Generic.List<UnderFireMissionReduction>, Brivatec.Sdk.IBrivatecSerializable
  {
    public UnderFireMissionReductionList() : 
        base()
    {
    }
    
    public UnderFireMissionReductionList(System.Collections.Generic.List<UnderFireMissionReduction> subject) : 
        base(subject)
    {
    }
  }
}
