/*
 * Represents one owned character: its content id, visual id, progression, installed memories and
 * combat stats, with the last three exposed as child models through GetModels. Init checks the
 * content id against the characters table and replaces it when it is unknown, then passes level
 * and rarity to the progression model and switches the memory container to advanced slots. Power
 * rating is a weighted sum of stats using weights from the first config row, plus a per-skill term
 * and a term for non-combat memory effects. Stats are built lazily through UpdateStats when they
 * are missing. CompareTo gives a fixed order for sorted character lists.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Math;

namespace Pegasus.Model.Character
{
    public class CharacterModel : Brivatec.Sdk.Model, IInventoryItem, IAnalyzable, IComparable<CharacterModel>
    {
        /// <summary>
        /// Seeded from the command context's time in Init, where it picks a fallback character id.
        /// </summary>
        public RandomModel Random;

        public string Id;
        public string VisualId;
        public bool IsReserved;

        public CharacterProgressionModel Progression;
        public CharacterMemoryContainerModel MemoryContainer;
        public CharacterStatsModel StatsModel;

        // Scrap reward is item id for scrap item
        public string ScrapReward;
        public int ScrapRewardAmount;

        public CharacterModel() : base()
        {
        }

        public void Init(ModelCommandContext context, string id, int level, int rarity,
            CharacterProgressionModel progression, CharacterMemoryContainerModel memoryContainer,
            CharacterStatsModel stats)
        {
            Random = new RandomModel((int) context.Time);
            Id = id;
            CharactersList contentList = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            // An id missing from the characters table is replaced by the id of a randomly chosen
            // row, so later content lookups by Id refer to a listed character.
            if (contentList.FindIndex(item => item.Id == Id) < 0)
            {
                Id = contentList[Random.Next(contentList.Count)].Id;
            }

            Characters charContent = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList")
                .Find(item => item.Id == Id);
            // Characters without their own visual id reuse their content id.
            VisualId = string.IsNullOrEmpty(charContent.VisualId) ? Id : charContent.VisualId;
            Progression = progression;
            Progression.Init(level, rarity);
            MemoryContainer = memoryContainer;
            // Characters created here always use the six-slot advanced memory layout.
            MemoryContainer.Init(true);
            StatsModel = stats;

            SetScrapReward(context);
        }

        public void SetScrapReward(ModelCommandContext context)
        {
        }

        /// <summary>
        /// Raises rarity by one and restarts at level 1 with no XP.
        /// CharacterProgressionModel.PromoteCharacter, by contrast, keeps the level.
        /// </summary>
        public void EvolveCharacter(ModelCommandContext context)
        {
            Progression.Rarity++;
            Progression.Level = 1;
            Progression.CurrentLevelXP = 0;

            SetScrapReward(context);
        }

        /// <summary>
        /// Sums XP over all the fed items and passes the total to AddXp in one call, so level-ups
        /// are worked out once for the whole batch.
        /// </summary>
        public void UpgradeCharacter(List<XpItemModel> xpItemModels, int characterAlignment,
            IContentManager contentManager)
        {
            var xp = 0;
            XpItemsList xpItemsList = contentManager.GetContent<XpItemsList>("BinaryGed/XpItemsList");
            for (int i = 0; i < xpItemModels.Count; ++i)
            {
                XpItems item = xpItemsList.Find(xpItem => xpItem.Id == xpItemModels[i].Id);

                // An item with negative alignment gives its XpAwarded to any character. Otherwise
                // a match with the character's alignment gives AlignedXpAward and a mismatch gives
                // UnAlignedXpAward. Example: an item with negative alignment worth 10 plus a
                // matching item with AlignedXpAward 30 gives xp 40.
                if (item.Alignment < 0)
                {
                    xp += item.XpAwarded;
                }
                else if (characterAlignment == item.Alignment)
                {
                    xp += item.AlignedXpAward;
                }
                else
                {
                    xp += item.UnAlignedXpAward;
                }
            }

            Progression.AddXp(xp, contentManager);
        }

        public int GetAlignment(IContentManager contentManager)
        {
            CharactersList toCharacterList = contentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            // The alignment is the ClassId of the character's content row.
            return toCharacterList.Find(character => character.Id == Id).ClassId;
        }

        /// <summary>
        /// Power is the sum of the stat values multiplied by the matching PLevel weights from the
        /// first config row, plus the skill and memory terms.
        /// </summary>
        public FixedPoint GetPowerRating(IContentManager contentManager)
        {
            var configList = contentManager.GetContent<ConfigList>("BinaryGed/ConfigList");
            Config conf = configList[0];
            // Stats are built on first use, so this getter can change StatsModel as a side effect.
            if (StatsModel.Stats == null)
            {
                UpdateStats(contentManager);
            }

            FixedPoint power = StatsModel.Stats.MaxHealth.Value * (FixedPoint) conf.PLevelHealth;
            power += StatsModel.Stats.Defence.Value * (FixedPoint) conf.PLevelDefence;
            power += StatsModel.Stats.MentalDefence.Value * (FixedPoint) conf.PLevelMentalDefence;
            power += StatsModel.Stats.Attack.Value * (FixedPoint) conf.PLevelAttack;
            power += StatsModel.Stats.MentalPower.Value * (FixedPoint) conf.PLevelMentalPower;
            power += StatsModel.Stats.Speed.Value * (FixedPoint) conf.PLevelSpeed;
            // Critical damage and critical chance share one weight. With CriticalDamage 1.5,
            // CriticalChance 0.1 and PLevelCritical 20, this adds (1.5 + 0.1) * 20 = 32.
            power +=
                (StatsModel.Stats.CriticalDamage.Value + StatsModel.Stats.CriticalChance.Value) *
                (FixedPoint) conf.PLevelCritical;

            power += GetSkillPowerRating(conf);

            power += GetNonCombatMemoryPowerRating(contentManager);

            return power;
        }

        /// <summary>
        /// Adds PLevelSkill for every skill after the first. Four skills with PLevelSkill 10 give
        /// 30; zero or one skill gives 0.
        /// </summary>
        public FixedPoint GetSkillPowerRating(Config conf)
        {
            FixedPoint skillPower = 0;
            for (int i = 0; i < StatsModel.Skills.Count; i++)
            {
                if (i > 0)
                {
                    skillPower += (FixedPoint) conf.PLevelSkill;
                }
            }

            return skillPower;
        }

        /// <summary>
        /// For each installed memory, every affected stat id from its content row and each of its
        /// milestone stat ids is checked. Each stat that is both non-combat and positive adds the
        /// power-curve value for the memory's level and rarity, so a memory with three qualifying
        /// stats adds its curve value three times.
        /// </summary>
        public FixedPoint GetNonCombatMemoryPowerRating(IContentManager contentManager)
        {
            MemoriesList toMemory = contentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList");
            MemoryStatBonusesList toMemoryStat =
                contentManager.GetContent<MemoryStatBonusesList>("BinaryGed/MemoryStatBonusesList");
            MemoriesPowerCurveList toPowerCurve =
                contentManager.GetContent<MemoriesPowerCurveList>("BinaryGed/MemoriesPowerCurveList");
            FixedPoint power = 0;
            List<MemoryModel> memories = MemoryContainer.GetAllMemories();

            for (int i = 0; i < memories.Count; i++)
            {
                Memories memory = toMemory.Find(x => x.Id == memories[i].Id);
                List<string> stats = new List<string>(memory.GetAffectedStats());
                stats.AddRange(memories[i].MilestoneStatIds);
                for (int j = 0; j < stats.Count; j++)
                {
                    MemoryStatBonuses stat = toMemoryStat.Find(x => x.Id == stats[j]);

                    if (stat.IsNOTCombat && stat.PositiveEffect)
                    {
                        power += (FixedPoint) toPowerCurve
                            .Find(x => x.Level == memories[i].Level && x.Rarity == memories[i].Rarity).Value;
                    }
                }
            }

            return power;
        }

        internal void ChooseMemory(MemoryModel memory)
        {
            MemoryContainer.ChooseMemory(memory);
        }

        /// <summary>
        /// Rebuilds StatsModel from the current level, rarity, id and memories. GetPowerRating
        /// rebuilds only when Stats is null, so call this after any of those inputs change.
        /// </summary>
        public void UpdateStats(IContentManager contentManager)
        {
            StatsModel.Init(Progression.Level, Progression.Rarity, Id, contentManager, MemoryContainer);
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            // Returns the three child models to the SDK base class.
            return new Brivatec.Sdk.Model[] {Progression, MemoryContainer, StatsModel};
        }

        public override string ToString()
        {
            return $"CharacterModel, Id: {Id}, Level: {Progression.Level}, Rarity: {Progression.Rarity}";
        }

        public string GetId()
        {
            return Id;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new CharacterModelAnalytics(this);
        }

        /// <summary>
        /// Order first by rarity descending, then level (descending) and then last by the characters ref id
        /// including the ref id ensures that this compare function gives a unique value each time it is called
        /// This is useful if you subsequently feed the output of this function to a  and have ensures that this function always sorts
        /// with the same order, even if two characters have the same level, this is useful to ensure that things don't get shuffled around
        /// ex. swapping two different characters on the team might result in the player list resorting with a different character order
        /// </summary>
        /// <param name="other"> the character being compared against </param>
        /// <returns></returns>
        public int CompareTo(CharacterModel other)
        {
            // Subtracting this value from the other's puts higher values first. Rarity 4 against 2
            // gives 2 - 4 = -2, so this character sorts earlier.
            if (Progression.Rarity != other.Progression.Rarity)
            {
                return other.Progression.Rarity - Progression.Rarity;
            }
            else
            {
                if (Progression.Level != other.Progression.Level)
                {
                    return other.Progression.Level - Progression.Level;
                }
                else
                {
                    // The reversed RefId comparison breaks ties on rarity and level by descending
                    // RefId.
                    return other.RefId.CompareTo(RefId);
                }
            }
        }
    }
}
