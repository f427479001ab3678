/*
 * Contract for a SignalR hub plus callback signatures for its method traffic. A hub belongs to a
 * Connection, sends client messages, tracks the invocation ids it has sent, and receives server
 * method calls and other server messages. The failure, progress and result callbacks each pair the
 * original client message with the server's reply.
 */
using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    public interface IHub
    {
        Connection Connection { get; set; }

        bool Call(ClientMessage msg);

        bool HasSentMessageId(ulong id);

        void Close();

        void OnMethod(MethodCallMessage msg);

        void OnMessage(IServerMessage msg);
    }

    public delegate void OnMethodCallCallbackDelegate(Hub hub, MethodCallMessage methodCall);

    public delegate void OnMethodCallDelegate(Hub hub, string method, params object[] args);

    public delegate void OnMethodFailedDelegate(Hub hub, ClientMessage originalMessage, FailureMessage error);

    public delegate void OnMethodProgressDelegate(Hub hub, ClientMessage originialMessage, ProgressMessage progress);

    public delegate void OnMethodResultDelegate(Hub hub, ClientMessage originalMessage, ResultMessage result);
}
