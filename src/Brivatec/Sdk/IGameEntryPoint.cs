/*
 * Entry point that creates a game session from a creation context.
 */
namespace Brivatec.Sdk
{
    public interface IGameEntryPoint
    {
        IGameSession CreateSession(CreateSessionContext context);
    }
}
