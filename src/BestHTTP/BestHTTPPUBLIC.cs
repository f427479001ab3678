using System;
using System.Collections.Generic;

using BestHTTP.Extensions;

#if NETFX_CORE
using Windows.UI.Xaml;
#else
using UnityEngine;
#endif

namespace BestHTTP
{
    internal delegate void HTTPConnectionRecycledDelegate(ConnectionBase conn);

    public enum HTTPMethods : byte { Get, Head, Post, Put, Delete, Patch, Merge }

    public interface IProtocol
    {
        bool IsClosed { get; }
        void HandleEvents();
    }

    public delegate void OnBeforeHeaderSendDelegate(BestHTTP.HTTPRequest req);

    public delegate bool OnBeforeRedirectionDelegate(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response, Uri redirectUri);

    public delegate void OnDownloadProgressDelegate(BestHTTP.HTTPRequest originalRequest, long downloaded, long downloadLength);

    public delegate void OnHeaderEnumerationDelegate(string header, List<string> values);

    public delegate void OnRequestFinishedDelegate(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response);

    public delegate void OnUploadProgressDelegate(BestHTTP.HTTPRequest originalRequest, long uploaded, long uploadLength);

    internal enum RetryCauses { None, Reconnect, Authenticate, ProxyAuthenticate }

    public enum SupportedProtocols { Unknown, HTTP, WebSocket, ServerSentEvents }
}
