/*
 * Creates models or model references of default-constructible types, and subscribes to and
 * executes inbox commands.
 */
namespace Brivatec.Sdk
{
    public interface IModelManager
    {
        T Create<T>() where T: Model, new();

        ModelRef<T> CreateRef<T>() where T : Model, new();

        void SubscribeInbox();

        void ExecuteInboxCommand();
    }
}
