/*
 * Kinds of HTTP request a SignalR connection issues, passed to OnPrepareRequestDelegate.
 */
namespace BestHTTP.SignalR
{
    public enum RequestTypes { Negotiate, Connect, Start, Poll, Send, Reconnect, Abort, Ping }
}
