namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// What a ServerStatus message is about.
    /// </summary>
    public enum ServerStatusKind : byte
    {
        PlayerBlocked = 0,
        UpgradeVersion = 1,
        Maintenance = 2,
        HostMaintenance = 3,
        AccountRestore = 4
    }
}
