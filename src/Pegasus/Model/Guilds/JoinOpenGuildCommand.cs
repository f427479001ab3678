/*
 * Player-side step of joining an open guild. It throws when the Guilds feature has a nonzero
 * unlock level the player has not reached. It then drops any pending join request to that guild
 * and publishes two shared commands: JoinOpenGuildSharedCommand to the guild, carrying the
 * configured member cap and the player's guild bans, and
 * RemoveGuildInvitationNotificationSharedCommand to the player's inbox.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class JoinOpenGuildCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public Guid GuildId;

        public JoinOpenGuildCommand() {}

        public JoinOpenGuildCommand(PlayerModel player, Guid guildId) {
            Player = new ModelRef<PlayerModel>(player);
            GuildId = guildId;
        }

        public override void Execute(ModelCommandContext context) {
            int guildLevel = Pegasus.Utils.PlayerLevelFeatures.GetLevelForLevelupFeature(context.ContentManager, LevelupFeature.Guilds);
            // A level of 0 from GetLevelForLevelupFeature skips the unlock check entirely.
            if(guildLevel != 0 && !Pegasus.Utils.PlayerLevelFeatures.HasUnlockedFeature(context.ContentManager, LevelupFeature.Guilds, Player.Ref.Level)) {
                throw new System.Exception("Feature " + LevelupFeature.Guilds + " not unlocked");
            }

            Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            int GuildMemberCap = config.GuildMemberCap;

            //If any outstanding request, remove it
            if(Player.Ref.GuildJoinRequests != null && Player.Ref.GuildJoinRequests.ContainsKey(GuildId)) {
                // The request is removed here before the guild decides, so it is gone even if the
                // join is refused.
                Player.Ref.GuildJoinRequests.Remove(GuildId);
            }

            context.PublishCommand(GuildId, new JoinOpenGuildSharedCommand {
                GuildId = GuildId,
                Player = Player,
                MaxMembers = GuildMemberCap,
                BannedFromGuilds = Player.Ref.BannedFromGuilds,
                Time = context.Time
            });

            //If any invitation notification, remove the notification
            context.PublishCommand(Player.Ref.InboxId, new RemoveGuildInvitationNotificationSharedCommand { GuildId = GuildId });
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }

    }

}
