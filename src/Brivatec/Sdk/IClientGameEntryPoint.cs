/*
 * Client game entry point that also exposes its array of content definitions.
 */
namespace Brivatec.Sdk
{
    public interface IClientGameEntryPoint : IGameEntryPoint
    {
        ContentDefinition[] ContentDefinitions { get; }
    }
}
