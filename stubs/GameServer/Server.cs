// Stands in for the game's server: listens on loopback only (http://127.0.0.1:PORT/). A WebSocket
// request to "/?token=<Base64 session message>" is a client of the pipeline protocol, as
// QuareTor.Sdk.UnityWebSocketTransport connects; a GET under "/cdn/" serves the file of that path
// from StreamingAssets, the CDN the session reply names. Everything is kept in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Brivatec.Sdk;

namespace GameServer
{
  public sealed class Server : IDisposable
  {
    private const string CDN_PREFIX = "/cdn/";

    private readonly HttpListener _listener = new HttpListener();
    private readonly Hub _hub;
    private readonly string _streamingAssetsPath;

    /// <summary>
    /// Content is read from streamingAssetsPath (the game's StreamingAssets folder).
    /// </summary>
    public Server(int port, string streamingAssetsPath)
    {
      Port = port;
      _streamingAssetsPath = Path.GetFullPath(streamingAssetsPath);
      _hub = new Hub(_streamingAssetsPath);
      _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
    }

    public int Port { get; private set; }

    /// <summary>Stand-in only: copies of the server's shared models of a type (guilds, leaderboards...).</summary>
    public List<T> SharedModels<T>() where T : SharedModel
    {
      return _hub.GetSharedModels<T>();
    }

    /// <summary>Stand-in only: copies of what players saved for discovery in a sink.</summary>
    public List<T> Discoverables<T>(DiscoverySink sink) where T : IDiscoverable
    {
      return _hub.GetDiscoverables<T>(sink);
    }

    /// <summary>Stand-in only: the analytics events of a type (model_event...) the players' commands sent.</summary>
    public List<AnalyticsEvent> AnalyticsEvents(string eventType)
    {
      return _hub.GetAnalyticsEvents(eventType);
    }

    /// <summary>A loopback port no one listens on now.</summary>
    public static int FindFreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    public void Start()
    {
      _listener.Start();
      _ = AcceptLoopAsync();
      ServerLog.Info(string.Format("Listening on http://127.0.0.1:{0}/, content from {1}", Port, _streamingAssetsPath));
    }

    public void Stop()
    {
      if (_listener.IsListening)
      {
        _listener.Stop();
      }

      _hub.CloseAll();
    }

    public void Dispose()
    {
      Stop();
      _listener.Close();
    }

    private async Task AcceptLoopAsync()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception)
        {
          return;
        }

        _ = Task.Run(() => HandleAsync(context));
      }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
      try
      {
        if (context.Request.IsWebSocketRequest)
        {
          await HandleClientAsync(context);
        }
        else if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.StartsWith(CDN_PREFIX, StringComparison.Ordinal))
        {
          ServeFile(context);
        }
        else
        {
          context.Response.StatusCode = 404;
          context.Response.Close();
        }
      }
      catch (Exception e)
      {
        ServerLog.Error("Request failed: " + e);
      }
    }

    private async Task HandleClientAsync(HttpListenerContext context)
    {
      var token = context.Request.QueryString["token"];
      if (string.IsNullOrEmpty(token))
      {
        context.Response.StatusCode = 400;
        context.Response.Close();
        return;
      }

      byte[] sessionMessage;
      try
      {
        sessionMessage = Convert.FromBase64String(token);
      }
      catch (FormatException)
      {
        context.Response.StatusCode = 400;
        context.Response.Close();
        return;
      }

      var cdnBaseUrl = string.Format("http://127.0.0.1:{0}{1}", Port, CDN_PREFIX);
      var socketContext = await context.AcceptWebSocketAsync(null);
      var connection = new Connection(socketContext.WebSocket, cdnBaseUrl);

      _hub.Open(connection, sessionMessage);
      await connection.RunAsync(frame => _hub.Receive(connection, frame));
      _hub.Closed(connection);
    }

    /// <summary>
    /// The path after "/cdn/" is a path under StreamingAssets; nothing outside it is served.
    /// </summary>
    private void ServeFile(HttpListenerContext context)
    {
      var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(CDN_PREFIX.Length));
      var file = Path.GetFullPath(Path.Combine(_streamingAssetsPath, relative));

      if (!file.StartsWith(_streamingAssetsPath + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
      {
        ServerLog.Warn("No CDN file " + relative);
        context.Response.StatusCode = 404;
        context.Response.Close();
        return;
      }

      var data = File.ReadAllBytes(file);
      context.Response.StatusCode = 200;
      context.Response.ContentType = "application/octet-stream";
      context.Response.ContentLength64 = data.Length;
      context.Response.OutputStream.Write(data, 0, data.Length);
      context.Response.Close();
    }
  }
}
