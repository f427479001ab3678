namespace Brivatec.Sdk
{
    /// <summary>
    /// What a support command feature is given when it runs on the server.
    /// </summary>
    public interface ISupportContext
    {
    }
}
