/*
 * Callback signatures for Socket.IO events and acknowledgements, each given the socket, the packet
 * and its arguments.
 */
namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);

    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}
