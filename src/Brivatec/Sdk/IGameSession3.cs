/*
 * Adds a LoadModel overload that takes a description object and returns a result.
 */
namespace Brivatec.Sdk
{
    public interface IGameSession3 : IGameSession2, IGameSession
    {
        ILoadModelResult LoadModel(ILoadModelDescription description);
    }
}
