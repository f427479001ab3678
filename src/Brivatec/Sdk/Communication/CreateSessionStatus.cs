namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// First byte of a CreateSession reply. OK and DeviceTokenCreated start the session; only
    /// DeviceTokenCreated carries a new device token.
    /// </summary>
    public enum CreateSessionStatus : byte
    {
        OK = 0,
        DeviceTokenCreated = 1,
        ReconnectRequired = 2,
        InternalServerError = 3,
        PlayerBanned = 4
    }
}
