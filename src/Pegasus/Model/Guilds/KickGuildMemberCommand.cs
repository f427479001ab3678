/*
 * Player-side entry point for kicking or banning a guild member. It reads the guild rank rules
 * from content, copies them and forwards the request to the player's current guild as
 * KickGuildMemberSharedCommand, where the permission check and removal happen.
 */
using System;
using Brivatec.Sdk;
using Pegasus.Model;

namespace Pegasus.Model.Guilds
{
	public class KickGuildMemberCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid TargetId;
		public Guid TargetInboxId;
		public string Message;
		public bool Permanent;

		public KickGuildMemberCommand()
		{
		}

		public KickGuildMemberCommand(Guid targetId, Guid targetInboxId, PlayerModel player, bool permanent)
		{
			Player = new ModelRef<PlayerModel>(player);
			TargetId = targetId;
			TargetInboxId = targetInboxId;
			Permanent = permanent;
		}

		public override void Execute(ModelCommandContext context)
		{
			// The copied rank table travels inside the shared command, so the guild side checks
			// permissions against these rules.
			GuildRanksList list = context.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList");
			var guildRanks = GuildModel.GetGuildRanksCopy(list);
			context.PublishCommand(Player.Ref.GuildId, new KickGuildMemberSharedCommand{TargetId = TargetId, TargetInboxId = TargetInboxId, GuildRanks = guildRanks, Permanent = Permanent});
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
