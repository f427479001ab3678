using System;
using System.Runtime.Serialization;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Base of the errors the SDK raises itself.
    /// </summary>
    [Serializable]
    public class SdkException : Exception
    {
        public SdkException() { }

        public SdkException(string message) : base(message) { }

        public SdkException(string message, Exception innerException) : base(message, innerException) { }

        protected SdkException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
