/*
 * Forwards a player's guild edit to the guild shared model at Player.Ref.GuildId. The rank
 * permission table is loaded from content, copied into GuildRanksCopy records, and sent with the
 * requested fields and the command time. EditGuildSharedCommand then checks the sender's rights
 * against that copied table.
 */
using Brivatec.Sdk;
using System.Collections.Generic;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class EditGuildCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;

        public string Name;
        public string Description;

        public int BadgeIconId;
        public int BadgeColorId;
        public int BadgeStyleId;

        public GuildPurpose Purpose;
        public GuildJoinType JoinType;
        public int LevelRequirement;

        public EditGuildCommand() {}

        public override void Execute(ModelCommandContext context) {
            // GetGuildRanksCopy copies each rank row flag by flag into plain records that travel
            // inside the shared command.
            List<GuildRanksCopy> guildRanks = GuildModel.GetGuildRanksCopy(context.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList"));

            context.PublishCommand(Player.Ref.GuildId, new EditGuildSharedCommand {
                Player = Player,
                GuildRanks = guildRanks,

                Name = Name,
                Description = Description,

                BadgeIconId = BadgeIconId,
                BadgeColorId = BadgeColorId,
                BadgeStyleId = BadgeStyleId,

                LevelRequirement = LevelRequirement,
                Purpose = Purpose,
                JoinType = JoinType,
                Time = context.Time
            });
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player };
        }
    }
}
