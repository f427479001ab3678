using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Math;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// One memory a player owns. Its stats are the Memories row's AffectedStats plus the
    /// milestone stats it gains while upgrading; each stat's amount comes from the
    /// MemoryCurvesNew row for the stat's curve and the memory's rarity, grown by its level.
    /// </summary>
    public class MemoryModel : Brivatec.Sdk.Model, IInventoryItem, IAnalyzable
    {
        public string Id;
        public int Level;
        public int Rarity;
        public MemorySlotType Slot;
        public List<string> MilestoneStatIds = new List<string>();
        public RandomModel UpgradeRandom;

        /// <summary>
        /// The slot is drawn from the Memories row's AvailableSlots.
        /// </summary>
        public void Init(string id, int level, int rarity, ModelCommandContext context)
        {
            Id = id;
            Level = level;
            Rarity = rarity;
            MilestoneStatIds = new List<string>();
            UpgradeRandom = new RandomModel((int) context.Time);

            Memories memory = GetContent(context.ContentManager);
            Slot = (MemorySlotType) UpgradeRandom.GetRandomElement(memory.GetAvailableSlots());
        }

        /// <summary>
        /// Raises the level by one; reaching one of ConfigList's MemoryMilestoneLevels adds one
        /// random combat stat bonus the memory does not have yet.
        /// </summary>
        public void Upgrade(IContentManager contentManager)
        {
            Level++;
            Config config = contentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            if (Array.IndexOf(config.GetMemoryMilestoneLevels(), Level) < 0)
            {
                return;
            }

            List<string> owned = new List<string>(GetContent(contentManager).GetAffectedStats());
            owned.AddRange(MilestoneStatIds);
            List<MemoryStatBonuses> candidates = contentManager
                .GetContent<MemoryStatBonusesList>("BinaryGed/MemoryStatBonusesList")
                .FindAll(s => !s.SetBonus && !s.IsNOTCombat && s.PositiveEffect && !owned.Contains(s.Id));
            if (candidates.Count > 0)
            {
                MilestoneStatIds.Add(UpgradeRandom.GetRandomElement(candidates.ToArray()).Id);
            }
        }

        /// <summary>
        /// Permanent additions for each stat of this memory. Non-combat stats are left out unless
        /// includeNonCombat is set. Percentage curves add to the stat's Multiplier, the others to
        /// its Value; a stat whose PositiveEffect is off is subtracted.
        /// </summary>
        public StatList GetMemoryStats(IContentManager contentManager, bool includeNonCombat)
        {
            StatList list = new StatList();
            MemoryStatBonusesList bonuses = contentManager.GetContent<MemoryStatBonusesList>("BinaryGed/MemoryStatBonusesList");
            MemoryCurvesNewList curves = contentManager.GetContent<MemoryCurvesNewList>("BinaryGed/MemoryCurvesNewList");

            int maxLevel = contentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].MaxMemoryLevel;
            List<string> statIds = new List<string>(GetContent(contentManager).GetAffectedStats());
            statIds.AddRange(MilestoneStatIds);
            for (int i = 0; i < statIds.Count; i++)
            {
                MemoryStatBonuses stat = bonuses.Find(s => s.Id == statIds[i]);
                if (stat == null || (stat.IsNOTCombat && !includeNonCombat))
                {
                    continue;
                }

                StatName name;
                if (!Enum.TryParse(stat.StatEffect, out name) || name == StatName.None)
                {
                    continue;
                }

                MemoryCurvesNew curve = curves.Find(c => c.CurveNumber == stat.MemoryUpgradeCurve && c.Rarity == Rarity);
                if (curve == null)
                {
                    continue;
                }

                float amount = curve.StartingLevelAmount + curve.LevelGain * (Level - 1);
                if (Level >= maxLevel)
                {
                    amount += curve.BoostAtMax;
                }

                list.Entries.Add(new StatListEntry
                {
                    Name = name,
                    Op = StatOperator.AddPermanent,
                    Field = curve.Percentage ? StatField.Multiplier : StatField.Value,
                    Value = (FixedPoint) (stat.PositiveEffect ? amount : -amount)
                });
            }

            return list;
        }

        private Memories GetContent(IContentManager contentManager)
        {
            Memories memory = contentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList").Find(m => m.Id == Id);
            if (memory == null)
            {
                throw new Exception("Memory not found in MemoriesList, id: " + Id);
            }

            return memory;
        }

        public string GetId()
        {
            return Id;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new MemoryModelAnalytics(this);
        }
    }
}
