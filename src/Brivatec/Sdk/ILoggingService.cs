/*
 * Logging at six levels from Trace to Fatal, where each level takes a LogEntryDelegate rather than
 * a finished message.
 */
namespace Brivatec.Sdk
{
    public interface ILoggingService
    {
        void Trace(LogEntryDelegate d);

        void Debug(LogEntryDelegate d);

        void Info(LogEntryDelegate d);

        void Warn(LogEntryDelegate d);

        void Error(LogEntryDelegate d);

        void Fatal(LogEntryDelegate d);
    }
}
