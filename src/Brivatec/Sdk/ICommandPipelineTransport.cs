/*
 * Transport contract in which Setup takes the data and error callbacks, while Open, Send and Close
 * manage the connection.
 */
namespace Brivatec.Sdk
{
    public interface ICommandPipelineTransport
    {
        void Setup(PipelineTransportDataDelegate onData, PipelineTransportErrorDelegate onError);

        void Open(string host, uint port, string authToken);

        void Close();

        void Send(byte[] data);
    }
}
