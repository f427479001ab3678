namespace Pegasus.Model
{
    /// <summary>
    /// The Field column of SkillEffectsList: which part of a stat an effect writes. The values
    /// match Character.StatField, which SkillModel casts the same column to.
    /// </summary>
    public enum SkillsField
    {
        FinalValue = 0,
        Value = 1,
        Bonus = 2,
        Multiplier = 3,
        MinValue = 4,
        MaxValue = 5,
    }
}
