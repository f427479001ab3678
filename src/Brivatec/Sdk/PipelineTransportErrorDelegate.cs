namespace Brivatec.Sdk
{
    /// <summary>
    /// Raised by a transport when the connection fails; the pipeline only logs it and relies on
    /// its timeouts to reconnect.
    /// </summary>
    public delegate void PipelineTransportErrorDelegate(string error);
}
