/*
 * Kinds of messages a SignalR server sends, reported by IServerMessage.Type.
 */
using System;

namespace BestHTTP.SignalR
{
    public enum MessageTypes { KeepAlive, Data, Multiple, Result, Failure, MethodCall, Progress }
}
