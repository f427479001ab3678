// Stands in for the BestHTTP library's HTTPRequest: a GET over HttpClient, or a read of a local file
// (file:// or a plain path); the callback runs once, on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
  public class HTTPRequest
  {
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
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
      Callback = callback;
    }

    public Uri Uri { get; private set; }

    public OnRequestFinishedDelegate Callback { get; set; }

    /// <summary>
    /// Null until finished, and when the request failed or was aborted.
    /// </summary>
    public HTTPResponse Response { get; private set; }

    /// <summary>
    /// What made the request fail, if anything did.
    /// </summary>
    public Exception Exception { get; private set; }

    internal IDictionary<string, string> Headers
    {
      get { return _headers; }
    }

    public void SetHeader(string name, string value)
    {
      _headers[name] = value;
    }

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
      Finish(null, null);
    }

    private async Task Run()
    {
      try
      {
        if (Uri.IsFile)
        {
          string path = Uri.LocalPath;
          Finish(File.Exists(path) ? new HTTPResponse(200, "OK", await File.ReadAllBytesAsync(path, _cts.Token)) : new HTTPResponse(404, "Not Found", new byte[0]), null);
          return;
        }

        using (var message = new HttpRequestMessage(HttpMethod.Get, Uri))
        {
          foreach (var header in _headers)
          {
            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
          }

          using (var reply = await HTTPManager.Client.SendAsync(message, _cts.Token))
          {
            byte[] data = await reply.Content.ReadAsByteArrayAsync(_cts.Token);
            Finish(new HTTPResponse((int) reply.StatusCode, reply.ReasonPhrase, data), null);
          }
        }
      }
      catch (Exception ex)
      {
        Finish(null, ex);
      }
    }

    private void Finish(HTTPResponse response, Exception ex)
    {
      if (Interlocked.Exchange(ref _finished, 1) != 0)
      {
        return;
      }

      Response = response;
      Exception = ex;
      UnityEngine.Engine.Post(() =>
      {
        if (Callback != null)
        {
          Callback(this, response);
        }
      });
    }
  }
}
