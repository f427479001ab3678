/*
 * Client inbox service that can also be handed a payload to store.
 */
namespace Brivatec.Sdk
{
    public interface IClientInboxService : IInboxService
    {
        void StorePayload(byte[] payload);
    }
}
