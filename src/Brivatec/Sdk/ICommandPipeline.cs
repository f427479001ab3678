/*
 * Pipeline contract to save models and report the time since the last message.
 */
namespace Brivatec.Sdk
{
    public interface ICommandPipeline
    {
        void SaveModels();

        long TimeSinceLastMessage { get; }
    }
}
