namespace Brivatec.Sdk
{
    /// <summary>
    /// Builds a log line only when the logger is going to write it.
    /// </summary>
    public delegate string LogEntryDelegate();
}
