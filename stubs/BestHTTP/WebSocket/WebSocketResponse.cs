// Stands in for the BestHTTP library's WebSocketResponse (empty: no project code uses it).
namespace BestHTTP.WebSocket
{
  public class WebSocketResponse
  {
  }
}
