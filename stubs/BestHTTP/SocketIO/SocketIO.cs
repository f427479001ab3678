// Stands in for the BestHTTP library's SocketIO Socket and Packet (empty: only src/BestHTTP's declarations name them).
namespace BestHTTP.SocketIO
{
  public class Socket
  {
  }

  public class Packet
  {
  }
}
