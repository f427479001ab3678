// Stands in for the BestHTTP library's WebSocket: a client over System.Net.WebSockets.ClientWebSocket whose
// events run on the engine stand-in's frame loop, in the order they happened.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
  public class WebSocket
  {
    private readonly Uri _uri;
    private readonly ClientWebSocket _socket = new ClientWebSocket();
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private readonly object _sendLock = new object();
    private Task _sendChain = Task.CompletedTask;
    private volatile bool _closing;
    private int _ended;

    public OnWebSocketBinaryDelegate OnBinary;
    public OnWebSocketClosedDelegate OnClosed;
    public OnWebSocketErrorDelegate OnError;

    public WebSocket(Uri uri)
    {
      _uri = uri;
    }

    public bool IsOpen
    {
      get { return _socket.State == WebSocketState.Open && !_closing; }
    }

    public void Open()
    {
      Task.Run(Run);
    }

    public void Send(byte[] buffer)
    {
      if (!IsOpen)
      {
        return;
      }

      lock (_sendLock)
      {
        // Chained so that frames go out one at a time, in the order they were sent.
        _sendChain = _sendChain.ContinueWith(_ => _socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
        _sendChain.ContinueWith(t => Fail(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
      }
    }

    /// <summary>
    /// Sends a close frame; OnClosed runs when the server answers it.
    /// </summary>
    public void Close()
    {
      Close(1000, "Bye!");
    }

    private void Close(UInt16 code, string message)
    {
      if (_closing)
      {
        return;
      }
      _closing = true;

      if (_socket.State != WebSocketState.Open)
      {
        _cts.Cancel();
        return;
      }

      lock (_sendLock)
      {
        _sendChain = _sendChain.ContinueWith(_ => _socket.CloseOutputAsync((WebSocketCloseStatus) code, message, CancellationToken.None)).Unwrap();
      }
      // A server that never answers the close frame is dropped after a while.
      _cts.CancelAfter(TimeSpan.FromSeconds(5));
    }

    private async Task Run()
    {
      try
      {
        await _socket.ConnectAsync(_uri, _cts.Token);

        var buffer = new byte[8192];
        var message = new MemoryStream();
        while (true)
        {
          var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
          if (result.MessageType == WebSocketMessageType.Close)
          {
            if (_socket.State == WebSocketState.CloseReceived)
            {
              await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            Closed((UInt16) (result.CloseStatus ?? WebSocketCloseStatus.NormalClosure), result.CloseStatusDescription ?? "");
            return;
          }

          message.Write(buffer, 0, result.Count);
          if (!result.EndOfMessage)
          {
            continue;
          }

          byte[] data = message.ToArray();
          message.SetLength(0);
          // Text messages are dropped: only binary ones have a listener.
          if (result.MessageType == WebSocketMessageType.Binary)
          {
            UnityEngine.Engine.Post(() =>
            {
              if (OnBinary != null)
              {
                OnBinary(this, data);
              }
            });
          }
        }
      }
      catch (Exception ex)
      {
        if (_closing)
        {
          Closed(1000, "");
        }
        else
        {
          Fail(ex);
        }
      }
    }

    private void Closed(UInt16 code, string message)
    {
      if (Interlocked.Exchange(ref _ended, 1) != 0)
      {
        return;
      }

      UnityEngine.Engine.Post(() =>
      {
        if (OnClosed != null)
        {
          OnClosed(this, code, message);
        }
      });
    }

    /// <summary>
    /// Ends the socket with OnError instead of OnClosed.
    /// </summary>
    private void Fail(Exception ex)
    {
      if (Interlocked.Exchange(ref _ended, 1) != 0)
      {
        return;
      }
      _closing = true;
      _cts.Cancel();

      UnityEngine.Engine.Post(() =>
      {
        if (OnError != null)
        {
          OnError(this, ex);
        }
      });
    }
  }
}
