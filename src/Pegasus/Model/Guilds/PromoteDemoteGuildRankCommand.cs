/*
 * Player-side entry point for promoting or demoting a guild member: it copies the rank rules from
 * content and publishes SetGuildRankSharedCommand to the player's current guild, which performs
 * the permission check and rank change.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class PromoteDemoteGuildRankCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid TargetId;
		public bool IsPromotion;

		public PromoteDemoteGuildRankCommand()
		{
		}

		public PromoteDemoteGuildRankCommand(Guid targetId, PlayerModel player, bool isPromotion)
		{
			Player = new ModelRef<PlayerModel>(player);
			TargetId = targetId;
			IsPromotion = isPromotion;
		}

		public override void Execute(ModelCommandContext context)
		{
			GuildRanksList list = context.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList");
			var guildRanks = GuildModel.GetGuildRanksCopy(list);
			// Time is taken from this context, so the chat announcement on the guild side carries
			// the request time.
			context.PublishCommand(Player.Ref.GuildId, new SetGuildRankSharedCommand{TargetId = TargetId, IsPromotion = IsPromotion, GuildRanks = guildRanks, Time = context.Time});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
