/*
 * Adds a LoadModel overload that takes a description and returns a result object.
 */
namespace Brivatec.Sdk
{
    public interface ISharedModelManager2 : ISharedModelManager
    {
        ILoadSharedModelResult LoadModel(ILoadSharedModelDescription description);
    }
}
