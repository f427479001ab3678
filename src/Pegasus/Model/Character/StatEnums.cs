/*
 * Names the stats and the parts of a stat that can be addressed. StatField selects which part of a
 * stat is meant. StatName gives each stat a fixed, serializable number, from None at 0 up to
 * HealOverTime at 55. Because the numbers are explicit, renaming a member keeps its value, but
 * renumbering changes what an existing value refers to.
 */
using Brivatec.Sdk;
using System;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Parts of one stat, from FinalValue at 0 through Value, Bonus and Multiplier to the MinValue
    /// and MaxValue bounds at 4 and 5.
    /// </summary>
    public enum StatField
    {
        FinalValue = 0,
        Value = 1,
        Bonus = 2,
        Multiplier = 3,
        MinValue = 4,
        MaxValue = 5,
    }

    // n.b. mirrors GED stat names
    [Serializable]
    public enum StatName
    {
        None = 0,
        Health = 1,
        MaxHealth = 2,
        Energy = 3,
        MaxEnergy = 4,
        EnergyGainPerTurn = 5,
        Role = 6,
        Defence = 7,
        Attack = 8,
        Speed = 9,
        MentalPower = 10,
        MentalDefence = 11,
        CriticalChance = 12,
        CriticalDamage = 13,
        PhysicalEffectsResist = 14,
        MentalEffectResist = 15,
        MemoryAmount = 16,
        DisabledDuration = 17,
        StealthDuration = 18,
        ConfusedDuration = 19,
        TauntDuration = 20,
        DisablerDuration = 21,
        CurrencyGainModifier = 22,
        SkillDurationModifier = 23,
        PhysicalDamageModifier = 24,
        MentalDamageModifier = 25,
        HealingPowerModifier = 26,
        PhysicalReflectModifier = 27,
        MentalReflectModifier = 28,
        PhysicalDisableResistModifier = 29,
        MentalDisableResistModifier = 30,
        PhysicalDamageReduction = 31,
        MentalDamageReduction = 32,
        CharacterClass = 33,
        CharacterType = 34,
        TimedMissionTime = 35,
        TimedMissionReward = 36,
        ItemDropChance = 37,
        CharacterId = 38,
        TurnCount = 39,
        LastSkillId = 40,
        MemoryStatEffectModifier = 41,
        CriticalDefenceChance = 42,
        CriticalDefenceFactor = 43,
        InitialEnergy = 44,
        TeamIndex = 45,
        DefenceBase = 46,
        DefenceMultiplier = 47,
        InitiativeRange = 48,
        TauntCount = 49,
        DisableCount = 50,
        StunResistance = 51,
        ConfuseResistance = 52,
        BleedResistance = 53,
        DamageOverTime = 54,
        HealOverTime = 55,
        Count = 56, // this is a pseudo name for the count of stats, should not be used or loaded
        /// <summary>
        /// End aliases Count, so both equal 56, and a range bounded by End stops before
        /// BothDefences at 57.
        /// </summary>
        End = Count,

        // Compound stats
        BothDefences = 57,
    }
}
