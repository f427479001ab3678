// Stands in for the BestHTTP library's WebSocketFrame and WebSocketFrameReader (empty: no project code uses them).
namespace BestHTTP.WebSocket.Frames
{
  public class WebSocketFrame
  {
  }

  public class WebSocketFrameReader
  {
  }
}
