namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// An Error status logs the client out before the game is told; the others are notices.
    /// </summary>
    public enum ServerStatusSeverity : byte
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
