// Stands in for the game's server: its log, one line each on the console, and the ILoggingService
// the game's commands log through on the server.
using System;
using Brivatec.Sdk;

namespace GameServer
{
  internal sealed class ServerLog : ILoggingService
  {
    private static readonly object s_lock = new object();

    private readonly string _name;

    public ServerLog(string name)
    {
      _name = name;
    }

    /// <summary>Stand-in only: also prints Debug lines (each command a player runs).</summary>
    public static bool Verbose { get; set; }

    public static void Debug(string message)
    {
      if (Verbose)
      {
        Write("DEBUG", message);
      }
    }

    public static void Info(string message)
    {
      Write("INFO", message);
    }

    public static void Warn(string message)
    {
      Write("WARN", message);
    }

    public static void Error(string message)
    {
      Write("ERROR", message);
    }

    private static void Write(string level, string message)
    {
      lock (s_lock)
      {
        Console.WriteLine("[GameServer] {0} {1}", level, message);
      }
    }

    void ILoggingService.Trace(LogEntryDelegate d)
    {
    }

    void ILoggingService.Debug(LogEntryDelegate d)
    {
      if (Verbose)
      {
        Debug(_name + ": " + d());
      }
    }

    void ILoggingService.Info(LogEntryDelegate d)
    {
      Info(_name + ": " + d());
    }

    void ILoggingService.Warn(LogEntryDelegate d)
    {
      Warn(_name + ": " + d());
    }

    void ILoggingService.Error(LogEntryDelegate d)
    {
      Error(_name + ": " + d());
    }

    void ILoggingService.Fatal(LogEntryDelegate d)
    {
      Error(_name + ": " + d());
    }
  }
}
