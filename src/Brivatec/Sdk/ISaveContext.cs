/*
 * Saves model bytes, with or without a string id, and exposes logging.
 */
namespace Brivatec.Sdk
{
    public interface ISaveContext
    {
        ILoggingService LoggingService { get; }

        void SaveModel(byte[] data);

        void SaveModel(string id, byte[] data);
    }
}
