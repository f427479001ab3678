namespace Brivatec.Sdk
{
    /// <summary>
    /// Marks a message published on a broker, such as a chat line; it is sent with its type name.
    /// </summary>
    public interface ISharedMessage
    {
    }
}
