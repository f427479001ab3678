using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Missions;
using Pegasus.Model.Shop;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The game model's rules, driven by its commands through the session host with the shipped
    /// sheets (ConfigList, PlayerXPList, GachaBoxList, ShopConfig ...).
    /// </summary>
    [Collection("Engine")]
    public class ModelTests
    {
        private const long Day = ModelSession.Day;
        private const long Minute = ModelSession.Minute;

        // --- CreatePlayerCommand -------------------------------------------------------------

        [Fact]
        public void CreatePlayerGivesTheStartingStateOfConfigListOnce()
        {
            ModelSession s = ModelSession.NewPlayer();
            PegasusModel m = s.Model;

            Assert.Equal(1, m.Player.Level);
            Assert.Equal("Detective", m.Player.Name);
            Assert.Equal(1000, m.Cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.Equal(100, m.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));
            Assert.Equal(10, m.Cashier.GetCurrencyAmount(CurrencyType.Gas, s.Time));
            Assert.Equal(new[] { "0001_Character_Alpha", "0002_Character_Beta" }, m.CharacterInventoryDynamic.Ref.Inventory.Select(c => c.Id));
            Assert.All(m.CharacterInventoryDynamic.Ref.Inventory, c => Assert.Equal((1, 1), (c.Progression.Level, c.Progression.Rarity)));
            Assert.NotNull(m.ShopModelDynamic.Ref);
            Assert.Single(m.TimedMissionsDynamic.Ref.CurrentMissions);

            s.Run(new CreatePlayerCommand(m));
            Assert.Equal(2, m.CharacterInventoryDynamic.Ref.Inventory.Count);
            Assert.Equal(1000, m.Cashier.GetCurrencyAmount(CurrencyType.Cash));
        }

        // --- PlayerModel.AddXp through ConsumeRewardCommand ----------------------------------

        [Fact]
        public void XpForTwoLevelsCarriesTheRestAndGrantsEachLevelsCurrencyCapIncreaseAndGachaPull()
        {
            ModelSession s = ModelSession.NewPlayer();
            CashierModel cashier = s.Model.Cashier;

            // PlayerXPList: level 2 at 100 (500 cash, gas cap +5), level 3 at 200 more (10 diamonds, a pull).
            Consume(s, GrantXp(s, 300));

            Assert.Equal(3, s.Model.Player.Level);
            Assert.Equal(0, s.Model.Player.CurrentLevelXP);
            Assert.Equal(2, s.Model.Player.PendingLevels);
            Assert.Equal(1500, cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.Equal(15, cashier.GetCurrencyMax((int)CurrencyType.Gas));
            Assert.Equal(110, cashier.GetCurrencyAmount(CurrencyType.Diamonds));
            RewardEntry pull = cashier.RewardEntries.Single(e => e.RewardSource == RewardSource.LevelUp);
            Assert.True(pull.AvailableToPlayer);
            Assert.Equal("Diamonds", pull.RewardItems.Single().RewardId);
            Assert.Equal(20, pull.RewardItems.Single().RewardAmount);
        }

        [Fact]
        public void XpAtTheMaxLevelIsIgnored()
        {
            ModelSession s = ModelSession.NewPlayer();
            Consume(s, GrantXp(s, 300));
            int cash = s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash);

            Consume(s, GrantXp(s, 1000));

            Assert.Equal(3, s.Model.Player.Level);
            Assert.Equal(0, s.Model.Player.CurrentLevelXP);
            Assert.Equal(cash, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
        }

        // --- RewardEntry consumption ---------------------------------------------------------

        [Fact]
        public void ARewardEntryIsConsumedOnceAndOnlyWhenGiven()
        {
            ModelSession s = ModelSession.NewPlayer();
            CashierModel cashier = s.Model.Cashier;
            long id = Buy(s, "Product_Memory").RewardEntryIds.Single();
            Assert.Equal(80, cashier.GetCurrencyAmount(CurrencyType.Diamonds));

            Consume(s, id);
            Assert.True(cashier.GetRewardEntryById(id).IsConsumed);
            Assert.Equal("Memory_Strength", s.Model.MemoryInventoryDynamic.Ref.Inventory.Single().Id);

            Assert.ThrowsAny<Exception>(() => Consume(s, id));
            Assert.Single(s.Model.MemoryInventoryDynamic.Ref.Inventory);

            RewardEntry held = cashier.AddRewardEntry(new RewardEntry
            {
                AvailableToPlayer = false,
                RewardItems = new List<RewardItem> { new RewardItem { RewardType = ItemType.Currency, RewardId = "Cash", RewardAmount = 5 } }
            });
            int cash = cashier.GetCurrencyAmount(CurrencyType.Cash);
            Assert.ThrowsAny<Exception>(() => Consume(s, held.Id));
            Assert.Equal(cash, cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.False(held.IsConsumed);
        }

        [Fact]
        public void ClearingConsumedRewardsKeepsTheNewestUpToTheConfiguredLimit()
        {
            ModelSession s = ModelSession.NewPlayer();
            CashierModel cashier = s.Model.Cashier;
            List<long> ids = new List<long>();
            for (int i = 0; i < 21; i++)
            {
                s.Time += Minute;
                ids.Add(GrantXp(s, 1));
                Consume(s, ids[i]);
            }

            s.Run(new ClearConsumedRewardsCommand(cashier));

            Assert.Equal(20, cashier.GetConsumedRewardEntries().Count);
            Assert.Null(cashier.GetRewardEntryById(ids.First()));
            Assert.NotNull(cashier.GetRewardEntryById(ids.Last()));
        }

        // --- CurrencyModel recharge -----------------------------------------------------------

        [Fact]
        public void EvidenceRechargesOneUnitPerIntervalUpToItsMax()
        {
            ModelSession s = ModelSession.NewPlayer();
            CashierModel cashier = s.Model.Cashier;
            long t0 = s.Time;

            Assert.Equal(0, cashier.GetCurrencyAmount(CurrencyType.Evidence, t0 + 29 * Minute));
            Assert.Equal(1, cashier.GetCurrencyAmount(CurrencyType.Evidence, t0 + 30 * Minute));
            Assert.Equal(20 * Minute, cashier.GetTimeToNextRecharge(CurrencyType.Evidence, t0 + 40 * Minute));
            Assert.Equal(5, cashier.GetCurrencyAmount(CurrencyType.Evidence, t0 + 10 * 60 * Minute));
            Assert.Equal(0, cashier.GetTimeToNextRecharge(CurrencyType.Evidence, t0 + 10 * 60 * Minute));
        }

        [Fact]
        public void RefillingAFullCurrencyRestartsItsRechargeClock()
        {
            ModelSession s = ModelSession.NewPlayer();
            CashierModel cashier = s.Model.Cashier;
            s.Time += 10 * 60 * Minute;

            s.Run(new DebugCommand(cashier, CurrencyType.Evidence));
            Assert.Equal(5, cashier.GetCurrencyAmount(CurrencyType.Evidence, s.Time));
            s.Run(new DebugCommand(cashier, CurrencyType.Evidence));

            Assert.Equal(5, cashier.GetCurrencyAmount(CurrencyType.Evidence, s.Time + 10 * 60 * Minute));
            Assert.Equal(30 * Minute, s.Model.Cashier.Currencies.Single(c => c.Type == CurrencyType.Evidence).MillisToRecharge);
            Assert.Equal(s.Time, s.Model.Cashier.Currencies.Single(c => c.Type == CurrencyType.Evidence).LastRecharge);
        }

        // --- CashierModel.PullGachabox and RandomModel ---------------------------------------

        [Fact]
        public void AGachaPullKeepsTheSameRandomSequenceAcrossSaveAndLoad()
        {
            ModelSession s = ModelSession.NewPlayer();
            Buy(s, "Gacha_Basic");
            s.Time += Day;
            ModelSession reloaded = s.SaveAndReload();

            ShopItemModel original = Buy(s, "Gacha_Basic");
            ShopItemModel replay = Buy(reloaded, "Gacha_Basic");

            Assert.Equal(Rewards(s, original), Rewards(reloaded, replay));
            Assert.Equal(s.Model.Cashier.RandomModel.State, reloaded.Model.Cashier.RandomModel.State);
            Assert.Equal(900, reloaded.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
        }

        [Fact]
        public void APullGivesEveryForcedEntryAndOneWeightedDrawPerPull()
        {
            ModelSession s = ModelSession.NewPlayer();
            TimedMissionProgress mission = s.Model.TimedMissionsDynamic.Ref.CurrentMissions.Single();

            // GB_Mission holds two zero-weight entries: one pull gives both, held back until collected.
            RewardEntry entry = s.Model.Cashier.GetRewardEntryById(mission.RewardEntryId);
            Assert.False(entry.AvailableToPlayer);
            Assert.Equal(new[] { ItemType.Currency, ItemType.PlayerXp }, entry.RewardItems.Select(i => i.RewardType).OrderBy(t => t));
            int cash = entry.RewardItems.Single(i => i.RewardType == ItemType.Currency).RewardAmount;
            Assert.InRange(cash, 50, 100);

            ShopItemModel item = Buy(s, "Gacha_Basic");
            Assert.Single(s.Model.Cashier.GetRewardEntryById(item.RewardEntryIds.Single()).RewardItems);

            // The chances shown for two pulls of a box of forced entries alone: each is certain.
            Assert.Equal(new[] { 1f, 1f }, s.Model.Cashier.GetChancesForGachaPull("GB_Mission", s.Content, 2).Values);
        }

        [Fact]
        public void ADailyDungeonWaveOfAGivenAlignmentDrawsItsEnemiesFromThatClass()
        {
            ModelSession s = ModelSession.NewPlayer();
            s.Content.GetContent<DailyDungeonsList>("BinaryGed/DailyDungeonsList").ForEach(dungeon => dungeon.EnemyAlignmentId = "2,2");
            s.Time += Day;

            s.Run(new CheckDailyDungeonsCommand(s.Model.DailyDungeonDynamic.Ref, s.Model.Player));

            string[] enemies = s.Model.DailyDungeonDynamic.Ref.Missions.SelectMany(m => m.Waves).SelectMany(w => w.Enemy).ToArray();
            Assert.NotEmpty(enemies);
            Assert.All(enemies, id => Assert.Equal("0002_Character_Beta", id));
        }

        // --- BuyShopItemCommand ----------------------------------------------------------------

        [Fact]
        public void ADailyProductCanBeBoughtOnceADayAtItsNextStepsPrice()
        {
            ModelSession s = ModelSession.NewPlayer();
            Buy(s, "Gacha_Basic");
            Assert.Equal(1000, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));

            s.Time += 60 * Minute;
            Assert.ThrowsAny<Exception>(() => Buy(s, "Gacha_Basic"));
            Assert.Equal(1, s.Model.ShopModelDynamic.Ref.GetItemById("Gacha_Basic").TimesBought);

            s.Time += Day;
            Buy(s, "Gacha_Basic");
            Assert.Equal(900, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.Equal(2, s.Model.ShopModelDynamic.Ref.GetItemById("Gacha_Basic").TimesBought);
        }

        // --- CharacterStatsModel ----------------------------------------------------------------

        [Fact]
        public void CharacterStatsComeFromTheSheetsScaledByTheCurveAndBoundedByStatLimits()
        {
            ModelSession s = ModelSession.NewPlayer();
            CharacterModel alpha = s.Model.CharacterInventoryDynamic.Ref.Inventory[0];

            alpha.UpdateStats(s.Content);
            CharacterStats stats = alpha.StatsModel.Stats;
            Assert.Equal(100, (int)stats.MaxHealth.FinalValue);
            Assert.Equal(stats.MaxHealth.FinalValue, stats.Health.Value);
            Assert.Equal(1, (int)stats.InitialEnergy.FinalValue);
            Assert.Equal((Brivatec.Sdk.Math.FixedPoint)1, stats.CriticalChance.MaxValue);
            Assert.Equal(6000, (int)stats.Speed.MaxValue);
            Assert.Single(alpha.StatsModel.Skills);

            alpha.Progression.Level = 2;
            alpha.UpdateStats(s.Content);
            Assert.Equal(110, (int)alpha.StatsModel.Stats.MaxHealth.FinalValue);
            Assert.Equal(22, (int)alpha.StatsModel.Stats.Attack.FinalValue);
        }

        // --- MemoryModel upgrade -----------------------------------------------------------------

        [Fact]
        public void UpgradingAMemoryPaysTheLevelsCostAndAddsAStatAtEachMilestone()
        {
            ModelSession s = ModelSession.NewPlayer();
            Consume(s, Buy(s, "Product_Memory").RewardEntryIds.Single());
            MemoryModel memory = s.Model.MemoryInventoryDynamic.Ref.Inventory.Single();

            Upgrade(s, memory);
            Assert.Equal(2, memory.Level);
            Assert.Equal(990, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.Empty(memory.MilestoneStatIds);

            for (int level = 2; level < 5; level++)
            {
                Upgrade(s, memory);
            }
            Assert.Equal(5, memory.Level);
            string first = Assert.Single(memory.MilestoneStatIds);
            Assert.NotEqual("MSB_Attack", first);

            for (int level = 5; level < 10; level++)
            {
                Upgrade(s, memory);
            }
            Assert.Equal(10, memory.Level);
            Assert.Equal(2, memory.MilestoneStatIds.Distinct().Count());
            Assert.Equal(1000 - 450, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));

            Assert.ThrowsAny<Exception>(() => Upgrade(s, memory));
            Assert.Equal(10, memory.Level);
            Assert.Equal(1000 - 450, s.Model.Cashier.GetCurrencyAmount(CurrencyType.Cash));
        }

        // --- EvolveCharacterCommand ----------------------------------------------------------------

        [Fact]
        public void EvolvingIsRefusedBelowMaxLevel()
        {
            ModelSession s = ModelSession.NewPlayer();
            CharacterModel alpha = s.Model.CharacterInventoryDynamic.Ref.Inventory[0];
            EvolutionMaterialContainerModel materials = s.Model.EvolutionMaterialsDynamic.Ref;
            materials.Add(new EvolutionMaterialModel { Id = "EvoMaterial_Enforcer", Rarity = 1, Amount = 2 });

            Assert.ThrowsAny<Exception>(() => s.Run(new EvolveCharacterCommand(alpha, materials)));

            Assert.Equal(1, alpha.Progression.Rarity);
            Assert.Equal(2, materials.GetAmount("EvoMaterial_Enforcer", 1, 1));
        }

        [Fact]
        public void EvolvingAtMaxLevelSpendsTheMaterialsAndStartsTheNextRarityAtLevelOne()
        {
            ModelSession s = ModelSession.NewPlayer();
            CharacterModel alpha = s.Model.CharacterInventoryDynamic.Ref.Inventory[0];
            EvolutionMaterialContainerModel materials = s.Model.EvolutionMaterialsDynamic.Ref;
            alpha.Progression.Level = 3;
            materials.Add(new EvolutionMaterialModel { Id = "EvoMaterial_Enforcer", Rarity = 1, Amount = 1 });

            Assert.ThrowsAny<Exception>(() => s.Run(new EvolveCharacterCommand(alpha, materials)));
            Assert.Equal(1, alpha.Progression.Rarity);
            Assert.Equal(1, materials.GetAmount("EvoMaterial_Enforcer", 1, 1));

            materials.Add(new EvolutionMaterialModel { Id = "EvoMaterial_Enforcer", Rarity = 1, Amount = 2 });
            s.Run(new EvolveCharacterCommand(alpha, materials));
            Assert.Equal((1, 2), (alpha.Progression.Level, alpha.Progression.Rarity));
            Assert.Equal(1, materials.GetAmount("EvoMaterial_Enforcer", 1, 1));
        }

        // --- UpgradeCharacterCommand ----------------------------------------------------------------

        [Fact]
        public void AnXpItemListedTwiceInOneUpgradeIsRefusedBeforeAnythingIsPaid()
        {
            ModelSession s = ModelSession.NewPlayer();
            PegasusModel m = s.Model;
            Buy(s, "Gacha_Recruit").RewardEntryIds.ForEach(id => Consume(s, id));
            CharacterModel alpha = m.CharacterInventoryDynamic.Ref.Inventory[0];
            long item = m.XpItemInventoryDynamic.Ref.Inventory[0].RefId;
            int cash = m.Cashier.GetCurrencyAmount(CurrencyType.Cash);

            Assert.ThrowsAny<Exception>(() => s.Run(new UpgradeCharacterCommand(new List<long> { item, item }, alpha, m.XpItemInventoryDynamic.Ref, m.Cashier)));
            Assert.Equal(cash, m.Cashier.GetCurrencyAmount(CurrencyType.Cash));
            Assert.Equal((1, 0), (alpha.Progression.Level, alpha.Progression.CurrentLevelXP));
        }

        // --- Timed missions --------------------------------------------------------------------

        [Fact]
        public void ATimedMissionReservesItsTeamAndIsCollectedOnlyWhenDoneThenEscalates()
        {
            ModelSession s = ModelSession.NewPlayer();
            PegasusModel m = s.Model;
            TimedMissionModel timed = m.TimedMissionsDynamic.Ref;
            TimedMissionProgress mission = timed.CurrentMissions.Single();
            CharacterModel alpha = m.CharacterInventoryDynamic.Ref.Inventory[0];

            s.Run(new BeginTimedMissionCommand(m.Player, mission.RefId, new List<long> { alpha.RefId }, timed, m.CharacterInventoryDynamic.Ref, m.Cashier));
            Assert.True(alpha.IsReserved);
            Assert.ThrowsAny<Exception>(() => s.Run(new BeginTimedMissionCommand(m.Player, mission.RefId, new List<long> { alpha.RefId }, timed, m.CharacterInventoryDynamic.Ref, m.Cashier)));

            s.Time += mission.Duration - 1;
            Assert.ThrowsAny<Exception>(() => Collect(s, mission));
            Assert.False(mission.IsCollected);

            Assert.False(m.Cashier.GetRewardEntryById(mission.RewardEntryId).AvailableToPlayer);
            s.Time += 1;
            Collect(s, mission);
            Assert.True(mission.IsCollected);
            // The shipped data escalates every collection into an underfire mission, which keeps the team.
            Assert.Equal(TimedMissionProgress.EscalationTypes.Underfire, mission.EscalationType);
            Assert.True(alpha.IsReserved);
            Assert.True(m.Cashier.GetRewardEntryById(mission.RewardEntryId).AvailableToPlayer);
            // One hero cannot reach the high bonus target (120 % of the best team): that reward is cancelled.
            Assert.True(mission.TeamPower < mission.HighBonusTarget);
            Assert.Null(m.Cashier.GetRewardEntryById(mission.RewardEntryIdHighBonus));
            Assert.ThrowsAny<Exception>(() => Collect(s, mission));
        }

        [Fact]
        public void SpeedingUpATimedMissionCostsTheBasePlusTheRemainingMinutesAtTheRushRate()
        {
            ModelSession s = ModelSession.NewPlayer();
            PegasusModel m = s.Model;
            TimedMissionModel timed = m.TimedMissionsDynamic.Ref;
            TimedMissionProgress mission = timed.CurrentMissions.Single();
            s.Run(new BeginTimedMissionCommand(m.Player, mission.RefId, new List<long> { m.CharacterInventoryDynamic.Ref.Inventory[0].RefId }, timed, m.CharacterInventoryDynamic.Ref, m.Cashier));

            // ConfigList: base 5, one diamond per half minute left.
            s.Time += 4 * Minute;
            long minutesLeft = (mission.Duration - 4 * Minute) / Minute;
            s.Run(new SpeedUpTimedMissionCommand(mission.RefId, timed, m.Cashier));

            Assert.Equal(100 - (5 + 2 * (int)minutesLeft), m.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));
            Assert.True(mission.IsCompleted);
            Collect(s, mission);
            Assert.True(mission.IsCollected);
        }

        // --- Solo clues --------------------------------------------------------------------------

        [Fact]
        public void SoloClueSetsFillTheUnlockedLocationsAndExpiredOnesAreReplacedWithTheirRewardsCancelled()
        {
            ModelSession s = ModelSession.NewPlayer();
            PegasusModel m = s.Model;
            SoloClueModel solo = m.SoloClueModelDynamic.Ref;

            Assert.Equal(new[] { "Location_Docks", "Location_Downtown" }, solo.MissionSets.Select(set => set.MapLocationId).OrderBy(id => id));
            SoloClueMissionSet old = solo.MissionSets[0];
            long[] reserved = { old.NextMission.RewardEntryId, old.Ms1RewardEntryId, old.Ms2RewardEntryId };
            Assert.All(reserved, id => Assert.False(m.Cashier.GetRewardEntryById(id).AvailableToPlayer));

            s.Time += 30 * Minute;
            s.Run(new CheckSoloCluesCommand(solo, m.Cashier, m.Player, m.CaseContainerDynamic.Ref));
            Assert.Contains(old, solo.MissionSets);

            s.Time += 31 * Minute;
            s.Run(new CheckSoloCluesCommand(solo, m.Cashier, m.Player, m.CaseContainerDynamic.Ref));
            Assert.DoesNotContain(old, solo.MissionSets);
            Assert.All(reserved, id => Assert.Null(m.Cashier.GetRewardEntryById(id)));
            Assert.Equal(2, solo.MissionSets.Count);
            Assert.All(solo.MissionSets, set => Assert.True(set.ExpirationTime > s.Time));
        }

        // --- helpers ------------------------------------------------------------------------------

        private static long GrantXp(ModelSession s, int amount)
        {
            return s.Model.Cashier.AddRewardEntry(new RewardEntry
            {
                AvailableToPlayer = true,
                RewardItems = new List<RewardItem> { new RewardItem { RewardType = ItemType.PlayerXp, RewardId = "PlayerXp", RewardAmount = amount } }
            }).Id;
        }

        private static void Consume(ModelSession s, long rewardEntryId)
        {
            PegasusModel m = s.Model;
            s.Run(new ConsumeRewardCommand(m.Cashier, rewardEntryId, m.CharacterInventoryDynamic.Ref, m.XpItemInventoryDynamic.Ref,
                m.MemoryInventoryDynamic.Ref, m.EvolutionMaterialsDynamic.Ref, m.CaseContainerDynamic.Ref, m.Player, m.SoftSubscriptionsModelDynamic.Ref));
        }

        private static ShopItemModel Buy(ModelSession s, string productId)
        {
            PegasusModel m = s.Model;
            s.Run(new RefreshShopCommand(m.ShopModelDynamic.Ref));
            s.Run(new BuyShopItemCommand(m, m.ShopModelDynamic.Ref, m.Cashier, productId));
            return m.ShopModelDynamic.Ref.GetItemById(productId);
        }

        private static string Rewards(ModelSession s, ShopItemModel item)
        {
            return string.Join(";", item.RewardEntryIds
                .SelectMany(id => s.Model.Cashier.GetRewardEntryById(id).RewardItems)
                .Select(i => i.RewardType + ":" + i.RewardId + ":" + i.RewardAmount));
        }

        private static void Upgrade(ModelSession s, MemoryModel memory)
        {
            PegasusModel m = s.Model;
            s.Run(new UpgradeMemoryCommand(memory, m.Cashier, m.CharacterInventoryDynamic.Ref, m.MemoryInventoryDynamic.Ref));
        }

        private static void Collect(ModelSession s, TimedMissionProgress mission)
        {
            PegasusModel m = s.Model;
            s.Run(new CollectTimedMissionCommand(mission.RefId, m.TimedMissionsDynamic.Ref, m.CharacterInventoryDynamic.Ref, m.Cashier, m.Player));
        }
    }
}
