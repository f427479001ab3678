namespace Brivatec.Sdk
{
    /// <summary>
    /// A command the client may not send itself: it arrives through the inbox, sent by a shared
    /// command or by the server, and ModelManager refuses it from any other path.
    /// </summary>
    public abstract class TrustedCommand : ModelCommand
    {
    }
}
