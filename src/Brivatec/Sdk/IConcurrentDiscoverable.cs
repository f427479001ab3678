/*
 * Discoverable that carries a settable Etag string.
 */
namespace Brivatec.Sdk
{
    public interface IConcurrentDiscoverable : IDiscoverable
    {
        string Etag { get; set; }
    }
}
