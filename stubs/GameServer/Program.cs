// Stands in for the game's server: the command line. Runs the server on 127.0.0.1 until Ctrl+C.
//   GameServer [--port N] [--content DIR] [--verbose]
// The port defaults to ServerPort of the online settings (the BuildConfiguration asset beside the
// program), the content to the StreamingAssets folder beside the program.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      int port = 0;
      string content = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

      for (int i = 0; i < args.Length; i++)
      {
        switch (args[i])
        {
          case "--port":
            port = int.Parse(args[++i]);
            break;

          case "--content":
            content = args[++i];
            break;

          case "--verbose":
            ServerLog.Verbose = true;
            break;

          default:
            Console.Error.WriteLine("Usage: GameServer [--port N] [--content DIR] [--verbose]");
            return 2;
        }
      }

      if (port == 0)
      {
        port = (int)Pegasus.BuildConfiguration.Active.ServerPort;
      }

      using (var stopped = new ManualResetEventSlim())
      using (var server = new Server(port, content))
      {
        Console.CancelKeyPress += (sender, e) =>
        {
          e.Cancel = true;
          stopped.Set();
        };

        server.Start();
        stopped.Wait();
        ServerLog.Info("Stopping");
      }

      return 0;
    }
  }
}
