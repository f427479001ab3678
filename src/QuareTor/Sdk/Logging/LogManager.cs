using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace QuareTor.Sdk.Logging
{
    /// <summary>
    /// Hands out one logger per name. Entries go to the Unity console and, once an endpoint is set,
    /// also as one UDP datagram each to "host:port".
    /// </summary>
    public static class LogManager
    {
        private static readonly Dictionary<string, Log> s_loggers = new Dictionary<string, Log>();
        private static LogLevel s_logLevel = LogLevel.Info;
        private static UdpClient s_udpClient;

        public static ILog GetLogger<T>()
        {
            return GetLogger(typeof(T).Name);
        }

        public static ILog GetLogger(string name)
        {
            lock (s_loggers)
            {
                Log log;
                if (!s_loggers.TryGetValue(name, out log))
                {
                    log = new Log(name);
                    s_loggers.Add(name, log);
                }

                return log;
            }
        }

        /// <summary>
        /// Sets the level of every logger that has no level of its own.
        /// </summary>
        public static void SetLogLevel(LogLevel level)
        {
            s_logLevel = level;
        }

        /// <summary>
        /// "host:port" starts sending entries there; null or empty stops it.
        /// </summary>
        public static void SetUdpEndpoint(string endpoint)
        {
            if (s_udpClient != null)
            {
                s_udpClient.Dispose();
                s_udpClient = null;
            }

            if (string.IsNullOrEmpty(endpoint))
            {
                return;
            }

            var separator = endpoint.LastIndexOf(':');
            s_udpClient = new UdpClient();
            s_udpClient.Connect(endpoint.Substring(0, separator), int.Parse(endpoint.Substring(separator + 1)));
        }

        private static void Write(string name, LogLevel level, string message)
        {
            var line = string.Format("[{0}] {1}: {2}", level, name, message);

            if (level >= LogLevel.Error)
            {
                UnityEngine.Debug.LogError(line);
            }
            else if (level == LogLevel.Warn)
            {
                UnityEngine.Debug.LogWarning(line);
            }
            else
            {
                UnityEngine.Debug.Log(line);
            }

            var udpClient = s_udpClient;
            if (udpClient != null)
            {
                var data = Encoding.UTF8.GetBytes(line);
                udpClient.Send(data, data.Length);
            }
        }

        private sealed class Log : ILog
        {
            private readonly string _name;
            private LogLevel? _logLevel;

            public Log(string name)
            {
                _name = name;
            }

            public void Trace(Func<string> message)
            {
                Write(LogLevel.Trace, message);
            }

            public void Debug(Func<string> message)
            {
                Write(LogLevel.Debug, message);
            }

            public void Info(Func<string> message)
            {
                Write(LogLevel.Info, message);
            }

            public void Warn(Func<string> message)
            {
                Write(LogLevel.Warn, message);
            }

            public void Error(Func<string> message)
            {
                Write(LogLevel.Error, message);
            }

            public void Fatal(Func<string> message)
            {
                Write(LogLevel.Fatal, message);
            }

            public void SetLogLevel(LogLevel level)
            {
                _logLevel = level;
            }

            private void Write(LogLevel level, Func<string> message)
            {
                if (level >= (_logLevel ?? s_logLevel))
                {
                    LogManager.Write(_name, level, message());
                }
            }
        }
    }
}
