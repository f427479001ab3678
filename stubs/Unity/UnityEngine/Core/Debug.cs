// Stands in for Unity's UnityEngine.Debug (log to the console) and LogType; Application.logMessageReceived
// lets a host or test see every message.
using System;

namespace UnityEngine
{
  public enum LogType
  {
    Error,
    Assert,
    Warning,
    Log,
    Exception
  }

  public static class Debug
  {
    private static readonly object _lock = new object();

    public static void Log(object message)
    {
      Write(LogType.Log, message);
    }

    public static void LogFormat(string format, params object[] args)
    {
      Write(LogType.Log, string.Format(format, args));
    }

    public static void LogWarning(object message)
    {
      Write(LogType.Warning, message);
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
      Write(LogType.Warning, string.Format(format, args));
    }

    public static void LogError(object message)
    {
      Write(LogType.Error, message);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
      Write(LogType.Error, string.Format(format, args));
    }

    public static void LogException(Exception exception)
    {
      Write(LogType.Exception, exception);
    }

    public static void Assert(bool condition)
    {
      if (!condition)
      {
        Write(LogType.Assert, "Assertion failed");
      }
    }

    public static void Assert(bool condition, object message)
    {
      if (!condition)
      {
        Write(LogType.Assert, message);
      }
    }

    private static void Write(LogType type, object message)
    {
      string text = message == null ? "Null" : message.ToString();
      lock (_lock)
      {
        if (type == LogType.Log)
        {
          Console.WriteLine(text);
        }
        else
        {
          Console.Error.WriteLine(type + ": " + text);
        }
      }
      Application.RaiseLogMessage(text, message is Exception e ? e.StackTrace ?? "" : "", type);
    }
  }
}
