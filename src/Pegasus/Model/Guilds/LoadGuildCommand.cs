/*
 * Asks the command context to load the shared guild model with the given id.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class LoadGuildCommand : ModelCommand
	{
		public Guid GuildId;

		public LoadGuildCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			context.LoadSharedModel(GuildId);
		}
	}
}
