using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Guilds;
using Pegasus.Utils;

namespace Pegasus.Model
{
    /// <summary>
    /// The player's profile: name, level and XP, chosen character, guild and inbox ids, and the
    /// guild requests and bans that go with them.
    /// </summary>
    public class PlayerModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public string Name;
        public bool IsNameSetted;
        public int Level;
        public int CurrentLevelXP;

        /// <summary>
        /// Levels gained that the player has not been shown yet; the street HUD opens the levelup
        /// popup while this is above zero.
        /// </summary>
        public int PendingLevels;

        public string PlayerCharacterId;

        public Guid GuildId;
        public Guid InboxId;
        public Dictionary<Guid, PendingGuildJoinRequest> GuildJoinRequests = new Dictionary<Guid, PendingGuildJoinRequest>();
        public List<Guid> BannedFromGuilds = new List<Guid>();
        public List<Guid> MutedPlayers = new List<Guid>();
        public long LastChatMessageTimestamp;

        [NonSerialized]
        public XPChanged OnXPChanged;

        public void Init(ModelCommandContext context)
        {
            Name = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].DefaultPlayerName;
            IsNameSetted = false;
            Level = 1;
            CurrentLevelXP = 0;
            PendingLevels = 0;
        }

        /// <summary>
        /// Adds XP and levels up as often as the PlayerXPList rows allow; leftover XP carries into
        /// the new level. Each level reached grants its row's currency, cap increase and gacha
        /// pulls. A row with a negative XPRequired, or no row, marks the max level.
        /// </summary>
        public void AddXp(int amount, ModelCommandContext context, CashierModel cashier)
        {
            IContentManager content = context.ContentManager;
            if (IsAtMaxLevel(content))
            {
                return;
            }

            int levelBegin = Level;
            CurrentLevelXP += amount;

            while (!IsAtMaxLevel(content))
            {
                int required = PlayerLevelFeatures.GetLevelInfo(content, Level + 1).XPRequired;
                if (CurrentLevelXP < required)
                {
                    break;
                }

                CurrentLevelXP -= required;
                Level++;
                PendingLevels++;
                GrantLevelRewards(context, cashier);
            }

            if (OnXPChanged != null)
            {
                OnXPChanged(amount, Level - levelBegin);
            }
        }

        public bool IsAtMaxLevel(IContentManager content)
        {
            PlayerXP next = PlayerLevelFeatures.GetLevelInfo(content, Level + 1);
            return next == null || next.XPRequired < 0;
        }

        private void GrantLevelRewards(ModelCommandContext context, CashierModel cashier)
        {
            CurrencyType currency;
            int amount;
            // The cap is raised before the currency is added, so a reward that fills the new cap
            // is not cut at the old one.
            if (PlayerLevelFeatures.GetCapIncrease(context.ContentManager, Level, out currency, out amount))
            {
                cashier.SetCurrencyMax(currency, cashier.GetCurrencyMax((int) currency) + amount);
            }

            if (PlayerLevelFeatures.GetCurrencyRewards(context.ContentManager, Level, out currency, out amount) && amount > 0)
            {
                cashier.AddCurrency(currency, amount, CurrencySource.LevelUp, context.Time);
            }

            PlayerXP row = PlayerLevelFeatures.GetLevelInfo(context.ContentManager, Level);
            if (!string.IsNullOrEmpty(row.GachaBoxId) && row.AmountOfPulls > 0)
            {
                cashier.PullGachabox(row.GachaBoxId, context, CurrencySource.LevelUp, RewardSource.LevelUp, row.AmountOfPulls);
            }
        }

        public bool IsBanned(Guid guildId)
        {
            return BannedFromGuilds.Contains(guildId);
        }

        public bool IsMuted(Guid senderId)
        {
            return MutedPlayers.Contains(senderId);
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new PlayerModelAnalytics(this);
        }
    }
}
