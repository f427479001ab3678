namespace QuareTor.Sdk.Logging
{
    /// <summary>
    /// Severity of a log entry, from the most verbose up. A logger writes entries at or above its
    /// level.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
