/*
 * Asks the context for the messages of the broker identified by Guid between the two given
 * sequence numbers.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
	public class SyncBrokerCommand : ModelCommand
	{
		public Guid Guid;
		public long FromSequenceNumber;
		public long ToSequenceNumber;

		public SyncBrokerCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.RequestMessages(Guid, FromSequenceNumber, ToSequenceNumber);
		}
	}
}
