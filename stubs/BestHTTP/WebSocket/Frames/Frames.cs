// Stands in for the BestHTTP library's WebSocketFrame and WebSocketFrameReader (empty: only src/BestHTTP's declarations name them).
namespace BestHTTP.WebSocket.Frames
{
  public class WebSocketFrame
  {
  }

  public class WebSocketFrameReader
  {
  }
}
