// Stands in for the BestHTTP library's ILogger (empty: no project code logs through it).
namespace BestHTTP.Logger
{
  public interface ILogger
  {
  }
}
