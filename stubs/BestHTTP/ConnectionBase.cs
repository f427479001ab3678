// Stands in for the BestHTTP library's ConnectionBase (empty: only src/BestHTTP's declarations name it).
namespace BestHTTP
{
  public abstract class ConnectionBase
  {
  }
}
