using System;
using System.Net.Sockets;
using System.Runtime.Serialization;






namespace Brivatec.Sdk
{
	/// <summary>
	/// Base type for failures while discovering other devices on the network. The serialization
	/// constructor keeps it usable across serialization boundaries.
	/// </summary>
	[Serializable]
	public class DiscoveryException : SdkException
	{
		public DiscoveryException() { }

		public DiscoveryException(string message) : base(message) { }

		public DiscoveryException(string message, Exception innerException) : base(message, innerException) { }

		protected DiscoveryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// A more specific discovery failure; catching DiscoveryException also catches it.
	/// </summary>
	[Serializable]
	public class DiscoverableConflictException : DiscoveryException
	{
		public DiscoverableConflictException() { }

		public DiscoverableConflictException(string message) : base(message) { }

		public DiscoverableConflictException(string message, Exception innerException) : base(message, innerException) { }

		protected DiscoverableConflictException(SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}
}
