using System;

namespace QuareTor.Sdk.Logging
{
    /// <summary>
    /// A named logger. Messages are passed as functions, so they are only built when their level
    /// is written.
    /// </summary>
    public interface ILog
    {
        void Trace(Func<string> message);

        void Debug(Func<string> message);

        void Info(Func<string> message);

        void Warn(Func<string> message);

        void Error(Func<string> message);

        void Fatal(Func<string> message);

        /// <summary>
        /// Sets this logger's own level; until then it follows LogManager's level.
        /// </summary>
        void SetLogLevel(LogLevel level);
    }
}
