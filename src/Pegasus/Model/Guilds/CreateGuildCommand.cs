/*
 * Charges the guild creation cost and creates a new guild shared model led by the creating player.
 * Cost and currency type come from the first ConfigList entry. If the cashier cannot afford it at
 * the command time, the command returns with nothing paid or created. Otherwise payment comes
 * first, and the guild is then built at level 1 from the supplied name, description, badge and
 * join settings.
 */
using Brivatec.Sdk;
using Pegasus.Model.Guilds;

namespace Pegasus.Model.Guilds
{
    public class CreateGuildCommand : ModelCommand
    {
        public ModelRef<PlayerModel> Player;
        public ModelRef<CashierModel> Cashier;

        public string Name;
        public string Description;
        public int IdNumber;

        public int BadgeIconId;
        public int BadgeColorId;
        public int BadgeStyleId;

        public GuildPurpose Purpose;
        public GuildJoinType JoinType;
        public int LevelRequirement;

        public CreateGuildCommand() {}

        public override void Execute(ModelCommandContext context) {
            Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            if(!Cashier.Ref.CanAfford(config.GuildCreationCostType, config.GuildCreationCost, context.Time)) {
                return;
            }

            Cashier.Ref.Pay(config.GuildCreationCostType, config.GuildCreationCost, CurrencyTarget.GuildCreation, context.Time);

            GuildModel guild = new GuildModel();
            guild.Name = Name;
            guild.IdNumber = IdNumber;
            guild.Description = Description;
            // The creator's public id becomes the only member, ranked Leader.
            guild.AddMember(context.PublicId, GuildRank.Leader);
            guild.BadgeIconId = BadgeIconId;
            guild.BadgeColorId = BadgeColorId;
            guild.BadgeStyleId = BadgeStyleId;
            guild.LevelRequirement = LevelRequirement;
            guild.Purpose = Purpose;
            guild.JoinType = JoinType;
            guild.Level = 1;          

            context.CreateSharedModel(guild);
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] { Player, Cashier };
        }
    }
}
