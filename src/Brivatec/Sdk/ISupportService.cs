namespace Brivatec.Sdk
{
    /// <summary>
    /// Support tools' access to a session; provided by the server, never by the client.
    /// </summary>
    public interface ISupportService
    {
    }
}
