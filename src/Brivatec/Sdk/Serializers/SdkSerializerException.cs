/*
 * Reports a serialization failure together with the type name and payload text involved. ToString
 * renders these with the message, any inner exception and the stack trace.
 */
namespace Brivatec.Sdk.Serializers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Gives information about why the serialization has failed.
    /// </summary>
    [Serializable]
    public class SdkSerializerException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SdkSerializerException()
        {
        }

        public SdkSerializerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets TypeName and Payload. The others leave them null, which
        /// string concatenation in ToString prints as empty text.
        /// </summary>
        public SdkSerializerException(string message, string typeName, string payload, Exception ex)
            : base(message, ex)
        {
            this.TypeName = typeName;
            this.Payload = payload;
        }

        public SdkSerializerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor: it restores only what the base Exception keeps. TypeName
        /// and Payload are not read back.
        /// </summary>
        protected SdkSerializerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string TypeName { get; set; }
        
        [Obsolete("DON'T with JSON content when system is BINARY!")]
        public string Payload { get; set; }

        public override string ToString()
        {
            var innerMessage = string.Empty;
            // Without an inner exception, this part stays empty and the output keeps only its
            // surrounding spaces.
            if (this.InnerException != null)
            {
                innerMessage = "The inner exception is: " + this.InnerException.ToString();
            }
            return "SdkSerializerException for type " + this.TypeName + ". " + this.Message + " " + innerMessage + " The payload is: " + this.Payload + Environment.NewLine + this.StackTrace;
        }
    }
}
