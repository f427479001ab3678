using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Combat;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// A character's combat stats and skills, built from its content rows: the Characters base
    /// stats scaled by the CharacterCurve row for its level and rarity, bounded by StatLimits, plus
    /// its memories' stats. Both are rebuilt from content when needed and are not saved.
    /// </summary>
    public class CharacterStatsModel : Brivatec.Sdk.Model
    {
        [NonSerialized]
        public CharacterStats Stats;

        [NonSerialized]
        public List<SkillModel> Skills = new List<SkillModel>();

        public void Init(int level, int rarity, string characterId, IContentManager contentManager,
            CharacterMemoryContainerModel memoryContainer)
        {
            Stats = new CharacterStats(contentManager);
            UpdateStats(level, rarity, characterId, contentManager, memoryContainer);
        }

        /// <summary>
        /// Fills the existing Stats for this character, level and rarity and loads its skills.
        /// </summary>
        public void UpdateStats(int level, int rarity, string characterId, IContentManager contentManager,
            CharacterMemoryContainerModel memoryContainer)
        {
            Characters character = contentManager.GetContent<CharactersList>("BinaryGed/CharactersList")
                .Find(c => c.Id == characterId);
            if (character == null)
            {
                throw new Exception("Character not found in CharactersList, id: " + characterId);
            }

            // Without a curve row for this level and rarity the base stats are used unscaled.
            CharacterCurve curve = contentManager.GetContent<CharacterCurveList>("BinaryGed/CharacterCurveList")
                .Find(c => c.Level == level && c.Rarity == rarity);

            Stats.MaxHealth.Value = Scale(character.Health, curve == null ? 1 : curve.Health);
            Stats.Attack.Value = Scale(character.Attack, curve == null ? 1 : curve.Attack);
            Stats.Defence.Value = Scale(character.Defence, curve == null ? 1 : curve.Defence);
            Stats.MentalPower.Value = Scale(character.MentalPower, curve == null ? 1 : curve.MentalPower);
            Stats.MentalDefence.Value = Scale(character.MentalDefence, curve == null ? 1 : curve.MentalDefence);
            Stats.Speed.Value = Scale(character.Speed, curve == null ? 1 : curve.Speed);
            Stats.CriticalChance.Value = Scale(character.CriticalChance, curve == null ? 1 : curve.CriticalChance);
            Stats.CriticalDamage.Value = Scale(character.CriticalDamage, curve == null ? 1 : curve.CriticalDamage);
            Stats.MaxEnergy.Value = Scale(character.Energy, curve == null ? 1 : curve.Energy);
            Stats.InitialEnergy.Value = Scale(character.InitialEnergy, curve == null ? 1 : curve.InitialEnergy);
            Stats.CriticalDefenceChance.Value = Scale(character.CriticalDefenceChance, curve == null ? 1 : curve.CriticalDefenceChance);
            Stats.CriticalDefenceFactor.Value = Scale(character.CriticalDefenceFactor, curve == null ? 1 : curve.CriticalDefenceFactor);
            Stats.PreferredSequence = (SkillSequence) character.PreferredSequence;
            Stats.CharacterId.Value = CharacterStats.CharacterIdToFixedPoint(character.Id);
            Stats.CharacterClass.Value = character.ClassId;
            Stats.CharacterType.Value = character.TypeId;

            ApplyStatLimits(contentManager);

            if (memoryContainer != null && memoryContainer.MemorySlots != null)
            {
                Stats.Apply(memoryContainer.GetMemoryStats(contentManager));
            }

            // A unit enters combat at full health and with its initial energy.
            Stats.Health.Value = Stats.MaxHealth.FinalValue;
            Stats.Energy.Value = Stats.InitialEnergy.FinalValue;

            Skills.Clear();
            Stats.Skills.Clear();
            string[] skillIds = character.GetSkills();
            for (int i = 0; i < skillIds.Length; i++)
            {
                if (string.IsNullOrEmpty(skillIds[i]))
                {
                    continue;
                }

                SkillModel skill = new SkillModel();
                skill.Init(skillIds[i], contentManager, level, rarity);
                Skills.Add(skill);
                Stats.AddSkill(skill.Skill);
            }
        }

        /// <summary>
        /// Stats for a stand-in unit with no content row: the CharacterStats defaults, the given
        /// class and no skills.
        /// </summary>
        public void UpdateDummyStats(int level, int rarity, string characterId, IContentManager contentManager,
            CharacterMemoryContainerModel memoryContainer, int classId)
        {
            Stats.CharacterClass.Value = classId;
            ApplyStatLimits(contentManager);
            Skills.Clear();
            Stats.Skills.Clear();
        }

        /// <summary>
        /// Each StatLimits row whose Id names a stat sets that stat's MinValue and MaxValue.
        /// </summary>
        private void ApplyStatLimits(IContentManager contentManager)
        {
            StatLimitsList limits = contentManager.GetContent<StatLimitsList>("BinaryGed/StatLimitsList");
            for (int i = 0; i < limits.Count; i++)
            {
                StatName name;
                if (!Enum.TryParse(limits[i].Id, out name))
                {
                    continue;
                }

                StatValue stat = Stats[name];
                if (stat != null)
                {
                    stat.MinValue = limits[i].MinValue;
                    stat.MaxValue = limits[i].MaxValue;
                }
            }
        }

        private static FixedPoint Scale(float baseValue, float curveValue)
        {
            return (FixedPoint) baseValue * (FixedPoint) curveValue;
        }
    }
}
