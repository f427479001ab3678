using System;
using BestHTTP.WebSocket;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;

namespace QuareTor.Sdk
{
    /// <summary>
    /// Online transport: one WebSocket to ws://host:port/ whose binary messages are the server's
    /// frames. The auth token (the Base64 session message) goes in the query string as "token".
    /// BestHTTP raises the socket events on the main thread.
    /// </summary>
    public class UnityWebSocketTransport : ICommandPipelineTransport
    {
        private readonly ILog _log = LogManager.GetLogger<UnityWebSocketTransport>();

        private PipelineTransportDataDelegate _onData;
        private PipelineTransportErrorDelegate _onError;
        private WebSocket _socket;

        public void Setup(PipelineTransportDataDelegate onData, PipelineTransportErrorDelegate onError)
        {
            _onData = onData;
            _onError = onError;
        }

        /// <summary>
        /// Replaces any open socket; the server answers the session message in the token once
        /// connected. A host with a scheme (ws:// or wss://) keeps it.
        /// </summary>
        public void Open(string host, uint port, string authToken)
        {
            Close();

            var scheme = host.Contains("://") ? string.Empty : "ws://";
            var uri = new Uri(string.Format("{0}{1}:{2}/?token={3}", scheme, host, port, Uri.EscapeDataString(authToken)));

            _log.Debug(() => "Open " + uri.GetLeftPart(UriPartial.Path));

            var socket = new WebSocket(uri);
            socket.OnBinary = (ws, data) =>
            {
                if (ws == _socket)
                {
                    _onData(data);
                }
            };
            socket.OnClosed = (ws, code, message) =>
            {
                if (ws == _socket)
                {
                    _socket = null;
                    _onError(string.Format("Closed {0} {1}", code, message));
                }
            };
            socket.OnError = (ws, ex) =>
            {
                if (ws == _socket)
                {
                    _socket = null;
                    _onError(ex != null ? ex.Message : "WebSocket error");
                }
            };

            _socket = socket;
            socket.Open();
        }

        /// <summary>
        /// Closes the socket; its later events are ignored.
        /// </summary>
        public void Close()
        {
            if (_socket != null)
            {
                var socket = _socket;
                _socket = null;
                socket.Close();
            }
        }

        /// <summary>
        /// Frames sent while not connected are dropped; the pipeline resends its queue after it
        /// reconnects.
        /// </summary>
        public void Send(byte[] data)
        {
            if (_socket != null && _socket.IsOpen)
            {
                _socket.Send(data);
            }
        }
    }
}
