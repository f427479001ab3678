/*
 * Player-side request to join a guild that needs approval. It refuses players below the Guilds
 * unlock level, reads the member cap from the first config entry, and publishes
 * RequestJoinGuildSharedCommand with the request, cap, inbox id and ban list to the guild. The
 * request is also stored in the player's GuildJoinRequests keyed by guild id.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Utils;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class RequestJoinGuildCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid GuildId;
		public Guid RequestId;

		public RequestJoinGuildCommand()
		{
		}

		public RequestJoinGuildCommand(PlayerModel player, Guid guildId, Guid requestId)
		{
			Player = new ModelRef<PlayerModel>(player);
			GuildId = guildId;
			RequestId = requestId;
		}

		public override void Execute(ModelCommandContext context)
		{
			// When the unlock level for Guilds reads 0, the level check is skipped entirely;
			// otherwise a player below it gets an exception and nothing is published.
			if(PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.Guilds) != 0 && 
				!PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.Guilds, Player.Ref.Level))
			{
				throw new Exception("Feature " + LevelupFeature.Guilds + " not unlocked");
			}
			ConfigList list = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList");
			Config config = list[0];
			int maxMembers = config.GuildMemberCap;
			
			PendingGuildJoinRequest request = new PendingGuildJoinRequest
				{
					RequestId = RequestId,
					Time = context.Time
				};
			context.PublishCommand(GuildId, new RequestJoinGuildSharedCommand
			{
				Request = request,
				MaxMembers = maxMembers,
				GuildId = GuildId,
				InboxId = Player.Ref.InboxId,
				BannedFromGuilds = Player.Ref.BannedFromGuilds,
				Time = context.Time
			});

			// Indexer assignment replaces any earlier request to the same guild rather than adding
			// a second one.
			Player.Ref.GuildJoinRequests[GuildId] = request;
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
