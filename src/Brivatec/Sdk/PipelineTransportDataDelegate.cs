namespace Brivatec.Sdk
{
    /// <summary>
    /// Raised by a transport with each whole frame received from the server.
    /// </summary>
    public delegate void PipelineTransportDataDelegate(byte[] data);
}
