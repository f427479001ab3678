/*
 * Gets content of a reference type by path and releases it by path, returning a bool.
 */
namespace Brivatec.Sdk
{
    public interface IContentManager
    {
        T GetContent<T>(string path) where T: class;

        bool ReleaseContent(string path);
    }
}
