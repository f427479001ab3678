namespace Brivatec.Sdk
{
    /// <summary>
    /// First byte of an inbox payload. TrustedCommand must equal TrustedCommandType.Script.
    /// </summary>
    public enum InboxMessageType : byte
    {
        TrustedCommand = 1,
        SupportCommand = 2
    }
}
