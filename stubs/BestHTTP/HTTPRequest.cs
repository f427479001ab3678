// Stands in for the BestHTTP library's HTTPRequest: a GET over HttpClient, or a read of a local file
// (file:// or a plain path); the callback runs once, on the engine stand-in's frame loop.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
  public class HTTPRequest
  {
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly OnRequestFinishedDelegate _callback;
    private int _finished;

    public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
      : this(uri, true, false, callback)
    {
    }

    /// <summary>
    /// keepAlive and disableCache are accepted and ignored: the stand-in neither caches nor manages connections.
    /// </summary>
    public HTTPRequest(Uri uri, bool keepAlive, bool disableCache, OnRequestFinishedDelegate callback)
    {
      Uri = uri;
      _callback = callback;
    }

    public Uri Uri { get; private set; }

    public HTTPRequest Send()
    {
      Task.Run(Run);
      return this;
    }

    /// <summary>
    /// Stops the request; the callback still runs once, with a null response.
    /// </summary>
    public void Abort()
    {
      _cts.Cancel();
      Finish(null);
    }

    private async Task Run()
    {
      try
      {
        if (Uri.IsFile)
        {
          string path = Uri.LocalPath;
          Finish(File.Exists(path) ? new HTTPResponse(200, await File.ReadAllBytesAsync(path, _cts.Token)) : new HTTPResponse(404, new byte[0]));
          return;
        }

        using (var reply = await HTTPManager.Client.GetAsync(Uri, _cts.Token))
        {
          byte[] data = await reply.Content.ReadAsByteArrayAsync(_cts.Token);
          Finish(new HTTPResponse((int) reply.StatusCode, data));
        }
      }
      catch (Exception)
      {
        Finish(null);
      }
    }

    private void Finish(HTTPResponse response)
    {
      if (Interlocked.Exchange(ref _finished, 1) != 0)
      {
        return;
      }

      UnityEngine.Engine.Post(() =>
      {
        if (_callback != null)
        {
          _callback(this, response);
        }
      });
    }
  }
}
