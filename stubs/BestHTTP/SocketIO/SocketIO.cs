// Stands in for the BestHTTP library's SocketIO Socket and Packet (empty: no project code uses them).
namespace BestHTTP.SocketIO
{
  public class Socket
  {
  }

  public class Packet
  {
  }
}
