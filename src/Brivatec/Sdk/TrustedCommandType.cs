namespace Brivatec.Sdk
{
    /// <summary>
    /// Type bytes for IInboxService.Send. Script is a trusted command serialized with its type,
    /// the same value as InboxMessageType.TrustedCommand.
    /// </summary>
    public static class TrustedCommandType
    {
        public const byte Script = (byte)InboxMessageType.TrustedCommand;
    }
}
