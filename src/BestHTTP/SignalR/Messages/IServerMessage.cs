/*
 * Contract for a server message that reports its MessageTypes kind and fills itself from data.
 */
using System;

namespace BestHTTP.SignalR.Messages
{
    public interface IServerMessage
    {
        MessageTypes Type { get; }

        void Parse(object data);
    }
}
