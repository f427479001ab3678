// Stands in for the game's server: one client's WebSocket. Each binary message is one frame of the
// pipeline protocol; frames to the client are queued and sent in order by one loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
  internal sealed class Connection
  {
    private readonly WebSocket _socket;
    private readonly Channel<byte[]> _outgoing = Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    public Connection(WebSocket socket, string cdnBaseUrl)
    {
      _socket = socket;
      CdnBaseUrl = cdnBaseUrl;
    }

    /// <summary>The url this client reaches the StreamingAssets files at, ending in "/".</summary>
    public string CdnBaseUrl { get; private set; }

    /// <summary>The player this connection logged in as; null until the session message is answered.</summary>
    public Player Player { get; set; }

    /// <summary>Queues a frame; frames queued after the socket closed are dropped.</summary>
    public void Send(byte[] frame)
    {
      _outgoing.Writer.TryWrite(frame);
    }

    /// <summary>Stops sending and closes the socket; the receive loop then ends.</summary>
    public void Close()
    {
      _outgoing.Writer.TryComplete();
      _cts.Cancel();
    }

    /// <summary>Runs the send loop and hands each received binary message to onFrame until the socket closes.</summary>
    public async Task RunAsync(Action<byte[]> onFrame)
    {
      var sending = SendLoopAsync();
      var buffer = new byte[64 * 1024];

      try
      {
        while (_socket.State == WebSocketState.Open)
        {
          using (var message = new MemoryStream())
          {
            WebSocketReceiveResult result;
            do
            {
              result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
              message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

            if (result.MessageType == WebSocketMessageType.Close)
            {
              break;
            }

            if (result.MessageType == WebSocketMessageType.Binary)
            {
              onFrame(message.ToArray());
            }
          }
        }
      }
      catch (OperationCanceledException)
      {
      }
      catch (WebSocketException)
      {
      }
      finally
      {
        _outgoing.Writer.TryComplete();
        try
        {
          await sending;
        }
        catch (Exception)
        {
        }

        try
        {
          if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
          {
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
            {
              await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token);
            }
          }
        }
        catch (Exception)
        {
        }

        _socket.Dispose();
      }
    }

    private async Task SendLoopAsync()
    {
      try
      {
        while (await _outgoing.Reader.WaitToReadAsync(_cts.Token))
        {
          while (_outgoing.Reader.TryRead(out byte[] frame))
          {
            if (_socket.State != WebSocketState.Open)
            {
              return;
            }

            await _socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, _cts.Token);
          }
        }
      }
      catch (OperationCanceledException)
      {
      }
      catch (WebSocketException)
      {
      }
    }
  }
}
