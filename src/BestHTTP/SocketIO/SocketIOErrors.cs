/*
 * Error categories a Socket.IO operation can report, ranging from protocol errors to user and
 * custom ones.
 */
namespace BestHTTP.SocketIO
{
    public enum SocketIOErrors { UnknownTransport, UnknownSid, BadHandshakeMethod, BadRequest, Internal, User, Custom }
}
