/*
 * Socket.IO transport lifecycle states and the two transport kinds, polling and WebSocket.
 */
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.JsonEncoders;

namespace BestHTTP.SocketIO.Transports
{
    public enum TransportStates { Connecting, Opening, Open, Closed, Paused }
    public enum TransportTypes { Polling, WebSocket }
}
