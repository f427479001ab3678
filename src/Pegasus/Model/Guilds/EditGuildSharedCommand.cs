/*
 * Applies a guild edit on the guild shared model, gated by the sender's rank in the permission
 * table carried on the command. Name, description, badge, level requirement and purpose change
 * together only if the rank allows EditGuild. Join type changes separately, only if the rank
 * allows ToggleOpen, so a rank may hold either right, both or neither. A system chat message may
 * follow.
 */
using Brivatec.Sdk;
using System.Collections.Generic;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class EditGuildSharedCommand : ISharedCommand
    {
        public long Time;

        public List<GuildRanksCopy> GuildRanks;

        public string Name;
        public string Description;

        public int BadgeIconId;
        public int BadgeColorId;
        public int BadgeStyleId;

        public int LevelRequirement;
        public GuildPurpose Purpose;
        public GuildJoinType JoinType;

        public ModelRef<PlayerModel> Player;

        public EditGuildSharedCommand() {}

        public void Execute(SharedCommandContext context) {
            if(!(context.SharedModel is GuildModel)) {
                context.BrivatecContext.LoggingService.Error(() =>
                    string.Format("EditGuildSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ",
                    context.PublicId, context.SharedModelId, context.SenderId));
                return;
            }

            GuildModel guild = (GuildModel)context.SharedModel;

            // A Leader passes here only if the table gives the Leader rank the EditGuild flag;
            // this check has no leader shortcut.
            if(guild.IsEditActionAllowed(context.SenderId, GuildRankAction.EditGuild, GuildRanks)) {
                guild.Description = Description;
                guild.Name = Name;

                guild.BadgeIconId = BadgeIconId;
                guild.BadgeColorId = BadgeColorId;
                guild.BadgeStyleId = BadgeStyleId;

                guild.LevelRequirement = LevelRequirement;
                guild.Purpose = Purpose;
            }
            if(guild.IsEditActionAllowed(context.SenderId, GuildRankAction.ToggleOpen, GuildRanks)) {
                guild.JoinType = JoinType;
            }

            // The GuildInfoWasEdited message is sent whenever the sender id equals the context's
            // public id, whether or not either permission check passed.
            if(context.SenderId == context.PublicId) {
                context.PublishMessage(guild.ChatBrokerId, new ChatSharedMessage {
                    Time = Time,
                    IsSystemMessage = true,
                    SenderId = context.SenderId,
                    SystemMessageType = SystemMessageType.GuildInfoWasEdited
                });
            }

        }

    }
}
