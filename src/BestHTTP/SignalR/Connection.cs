/*
 * Event callback signatures for a SignalR connection. They cover closing, connecting, error text,
 * non-hub data, state changes as old and new ConnectionStates, and a hook that receives each HTTP
 * request together with its RequestTypes value.
 */
using BestHTTP.Extensions;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Transports;
using BestHTTP.SignalR.Authentication;
using BestHTTP.SignalR.JsonEncoders;

namespace BestHTTP.SignalR
{
    public delegate void OnClosedDelegate(Connection connection);

    public delegate void OnConnectedDelegate(Connection connection);

    public delegate void OnErrorDelegate(Connection connection, string error);

    public delegate void OnNonHubMessageDelegate(Connection connection, object data);

    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, RequestTypes type);

    public delegate void OnStateChanged(Connection connection, ConnectionStates oldState, ConnectionStates newState);
}
