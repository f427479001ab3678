// Stands in for the BestHTTP library's ConnectionBase (empty: the stand-in keeps no connections of its own).
namespace BestHTTP
{
  public abstract class ConnectionBase
  {
  }
}
