/*
 * Inbox contract to subscribe, read a payload, and send a payload with or without a type byte.
 */
namespace Brivatec.Sdk
{
    public interface IInboxService
    {
        void Subscribe();

        byte[] GetPayload();

        void Send(byte[] payload);

        void Send(byte type, byte[] payload);
    }
}
