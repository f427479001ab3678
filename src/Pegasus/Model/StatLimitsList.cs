/*
 * Serializable list of StatLimits entries. The second constructor copies an existing list's items
 * into a new list.
 */
namespace Pegasus.Model
{
  using System.Collections.Generic;
  using Brivatec.Sdk;
  
  public class StatLimitsList : System.Collections.Generic.List<StatLimits>, Brivatec.Sdk.IBrivatecSerializable
  {
    public StatLimitsList() : 
        base()
    {
    }
    
    public StatLimitsList(System.Collections.Generic.List<StatLimits> subject) : 
        base(subject)
    {
    }
  }
}
