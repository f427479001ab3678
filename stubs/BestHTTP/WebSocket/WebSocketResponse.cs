// Stands in for the BestHTTP library's WebSocketResponse (empty: only src/BestHTTP's declarations name it).
namespace BestHTTP.WebSocket
{
  public class WebSocketResponse
  {
  }
}
