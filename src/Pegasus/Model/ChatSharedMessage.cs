/*
 * Chat payload published to brokers, carrying either a player's text or a typed system event with
 * sender, target and item ids.
 */
using Brivatec.Sdk;
using System;
using System.Collections.Generic;

namespace Pegasus.Model
{
	public class ChatSharedMessage : ISharedMessage
	{
		public string Message;
		public long Time;

		public bool IsSystemMessage;
		public Guid SenderId;
		public Guid TargetId;
		public List<string>ItemIds;
		public SystemMessageType SystemMessageType;
	}
}
