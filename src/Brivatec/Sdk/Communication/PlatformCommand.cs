namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// The command byte that follows the header of every frame, in both directions. The client and
    /// the server must agree on these values.
    /// </summary>
    public enum PlatformCommand : byte
    {
        CreateSession = 1,
        ResumeSession = 2,
        Heartbeat = 3,
        Disconnect = 4,
        CommandAcknowledgement = 5,
        CommandFailed = 6,
        ModelCommand = 7,
        GetModelData = 8,
        LoadContent = 9,
        LoadContentClientOnly = 10,
        DiscoverV2 = 11,
        GetDiscoverableV2 = 12,
        SharedCommand = 13,
        SharedMessage = 14,
        InboxMessage = 15,
        LoadSharedModel = 16,
        SubscribeBroker = 17,
        UnsubscribeBroker = 18,
        ServerStatus = 19,
        AccountEnable = 20,
        AccountEnableV2 = 21,
        AccountRestore = 22,
        AccountOverwrite = 23,
        ClientAnalytics = 24,
        RegisterPnsHandle = 25,
        LastReceivedMessageSequence = 26
    }
}
