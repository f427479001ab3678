// Stands in for the BestHTTP library's EventSource and Message (empty: only src/BestHTTP's declarations name them).
namespace BestHTTP.ServerSentEvents
{
  public class EventSource
  {
  }

  public class Message
  {
  }
}
