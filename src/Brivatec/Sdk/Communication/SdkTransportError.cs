namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// The kind of failure reported through PipelineOptions.OnError.
    /// </summary>
    public enum SdkTransportError
    {
        Unknown = 0,
        CreateSession = 1,
        Connection = 2,
        ForcedDisconnect = 3,
        ExecuteCommand = 4
    }
}
