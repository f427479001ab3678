/*
 * Transports SignalR can use: WebSocket, Server-Sent Events or long polling.
 */
namespace BestHTTP.SignalR
{
    public enum TransportTypes { WebSocket, ServerSentEvents, LongPoll }
}
