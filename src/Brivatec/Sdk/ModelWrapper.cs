using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// An incoming shared model as it arrives from the server. Filters may replace the Payload; an
    /// empty Payload means the model is unavailable.
    /// </summary>
    public sealed class ModelWrapper
    {
        public ModelWrapper(Guid id, byte[] payload)
        {
            Id = id;
            Payload = payload;
        }

        public Guid Id { get; private set; }

        public byte[] Payload { get; set; }
    }
}
