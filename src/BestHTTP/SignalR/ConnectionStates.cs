/*
 * Lifecycle states of a SignalR connection, from Initial through authenticating, negotiating and
 * connecting to Connected, Reconnecting and Closed.
 */
using BestHTTP.Futures;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Authentication;
using BestHTTP.SignalR.Transports;

namespace BestHTTP.SignalR
{
    public enum ConnectionStates { Initial, Authenticating, Negotiating, Connecting, Connected, Reconnecting, Closed }
}
