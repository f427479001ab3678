// Stands in for the BestHTTP library's EventSource and Message (empty: no project code uses them).
namespace BestHTTP.ServerSentEvents
{
  public class EventSource
  {
  }

  public class Message
  {
  }
}
