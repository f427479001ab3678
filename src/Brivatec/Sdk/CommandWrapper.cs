using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// An outgoing frame kept in the pipeline's queue under its sequence until the server
    /// acknowledges it; the acknowledgement reader is handed to ResultCallback.
    /// </summary>
    public sealed class CommandWrapper
    {
        public long Sequence;
        public long Time;
        public byte[] Payload;
        public BrivatecMessageType Type;
        public Action<BrivatecMessageReader> ResultCallback;
    }
}
