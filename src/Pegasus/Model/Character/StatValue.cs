using System;
using System.Collections.Generic;
 using Brivatec.Sdk;
 using Brivatec.Sdk.Math;
 using UnityEngine;

 namespace Pegasus.Model.Character
{
    [Serializable]
    public class StatValue
    {
        public FixedPoint Value = 0;
        public FixedPoint Bonus = 0;
        public FixedPoint Multiplier = 1;
        public FixedPoint MinValue = 0;
        public FixedPoint MaxValue = FixedPoint.MaxValue;

        /// <summary>
        /// Computed on every read as (Value + Bonus) × Multiplier, clamped to MinValue..MaxValue.
        /// For example, (10 + 2) × 1.5 = 18.
        /// </summary>
        public FixedPoint FinalValue
        {
            get { return CalculateFinalValue(Value, Bonus, Multiplier, MinValue, MaxValue); }
        }

        /// <summary>
        /// Lets a StatValue be used directly as its clamped final value.
        /// </summary>
        public static implicit operator FixedPoint(StatValue v)
        {
            return v.FinalValue;
        }

        public override string ToString()
        {
            return string.Format("{0} = ({1} + {2}) * {3}", FinalValue, Value, Bonus, Multiplier);
        }

        public void CopyFrom(StatValue source)
        {
            Value = source.Value;
            Bonus = source.Bonus;
            Multiplier = source.Multiplier;
            MinValue = source.MinValue;
            MaxValue = source.MaxValue;
        }

        public static FixedPoint CalculateFinalValue(FixedPoint statValue, FixedPoint statBonus, FixedPoint statMultiplier,
            FixedPoint statMinValue, FixedPoint statMaxValue)
        {
            return FixedPoint.Clamp((statValue + statBonus) * statMultiplier, statMinValue, statMaxValue);
        }

        public FixedPoint this[StatField field]
        {
            get
            {
                switch (field)
                {
                    case StatField.FinalValue:
                        return FinalValue;
                    case StatField.Value:
                        return Value;
                    case StatField.Bonus:
                        return Bonus;
                    case StatField.Multiplier:
                        return Multiplier;
                    case StatField.MinValue:
                        return MinValue;
                    case StatField.MaxValue:
                        return MaxValue;
                    default:
                        throw new InvalidOperationException("Attempt to read a nonexistent field: " + field);
                }
            }
            set
            {
                switch (field)
                {
                    case StatField.FinalValue:
                        // FinalValue is derived, so writing it throws instead of being ignored.
                        throw new InvalidOperationException("Attempt to write to read only field: FinalValue");
                    case StatField.Value:
                        Value = value;
                        return;
                    case StatField.Bonus:
                        Bonus = value;
                        return;
                    case StatField.Multiplier:
                        Multiplier = value;
                        return;
                    case StatField.MinValue:
                        MinValue = value;
                        return;
                    case StatField.MaxValue:
                        MaxValue = value;
                        return;
                    default:
                        throw new InvalidOperationException("Attempt to write to a non existent field: " + field);
                }
            }
        }
    }

    [Serializable]
    public class StatListEntry
    {
        public StatName Name;
        public ISkillExpression Expression;
        public StatOperator Op = StatOperator.Add;
        public StatField Field = StatField.Bonus;
        public FixedPoint Value = 0;

        public void CopyFrom(StatListEntry source)
        {
            Name = source.Name;
            Op = source.Op;
            Field = source.Field;
            Value = source.Value;
            Expression = source.Expression;
        }

        /// <summary>
        /// Expression is compared by reference.
        /// </summary>
        public bool Equals(StatListEntry other)
        {
            if (other == null)
            {
                return false;
            }
            return Name == other.Name &&
                   Op == other.Op &&
                   Field == other.Field &&
                   Value == other.Value &&
                   Expression == other.Expression;
        }

        public bool IsPermanent()
        {
            switch (Op)
            {
                case StatOperator.AddPermanent:
                case StatOperator.SetPermanent:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Set operators are never empty, because setting to 0 still has an effect. Other operators
        /// are empty only when their value is 0.
        /// </summary>
        public bool IsEmpty()
        {
            switch (Op)
            {
                case StatOperator.Set:
                case StatOperator.SetPermanent:
                    return false;
                default:
                    return Value == 0;
            }
        }
    }

    [Serializable]
    public class StatList
    {
        public List<StatListEntry> Entries = new List<StatListEntry>();

        public bool Contains(StatName statName)
        {
            int count = Entries.Count;

            for (int i = 0; i < count; i++)
            {
                if (Entries[i].Name == statName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns only the first entry with this name. Later entries with the same name are
        /// ignored.
        /// </summary>
        public StatListEntry Find(StatName statName)
        {
            int count = Entries.Count;

            for (int i = 0; i < count; i++)
            {
                if (Entries[i].Name == statName)
                {
                    return Entries[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Makes new entries, so later in-place value changes do not reach the source. Expressions
        /// are still shared.
        /// </summary>
        public void CopyFrom(StatList source)
        {
            Entries.Clear();

            var numLists = source.Entries.Count;
            for (int i = 0; i < numLists; i++)
            {
                var newEntry = new StatListEntry();
                newEntry.CopyFrom(source.Entries[i]);
                Entries.Add(newEntry);
            }
        }

        /// <summary>
        /// Non-expression entries with the same name, operator and field merge by summing.
        /// Expression entries, and anything with no match, are appended as copies.
        /// </summary>
        public void Add(StatList source)
        {
            int otherCount = source.Entries.Count;

            for (int i = 0; i < otherCount; i++)
            {
                StatListEntry source_entry = source.Entries[i];

                int currentCount = Entries.Count;
                bool updated = false;
                if (false == CharacterStats.IsExpression(source_entry.Op))
                {
                    for (int j = 0; j < currentCount; j++)
                    {
                        StatListEntry current_entry = Entries[j];
                        if (false == CharacterStats.IsExpression(current_entry.Op))
                        {
                            if (current_entry.Name == source_entry.Name &&
                                current_entry.Op == source_entry.Op &&
                                current_entry.Field == source_entry.Field)
                            {
                                current_entry.Value += source_entry.Value;
                                updated = true;
                                break;
                            }
                        }
                    }
                }

                if (false == updated)
                {
                    var copyStat = new StatListEntry();
                    copyStat.CopyFrom(source_entry);
                    Entries.Add(copyStat);
                }
            }
        }

        /// <summary>
        /// When there is no match, the negation is appended, so adding a list and then subtracting
        /// it leaves zero-valued or negated entries behind rather than removing them.
        /// </summary>
        public void Subtract(StatList source)
        {
            int otherCount = source.Entries.Count;

            for (int i = 0; i < otherCount; i++)
            {
                StatListEntry source_entry = source.Entries[i];

                int currentCount = Entries.Count;
                bool updated = false;
                if (false == CharacterStats.IsExpression(source_entry.Op))
                {
                    for (int j = 0; j < currentCount; j++)
                    {
                        StatListEntry current_entry = Entries[j];
                        if (false == CharacterStats.IsExpression(current_entry.Op))
                        {
                            if (current_entry.Name == source_entry.Name &&
                                current_entry.Op == source_entry.Op &&
                                current_entry.Field == source_entry.Field)
                            {
                                current_entry.Value -= source_entry.Value;
                                updated = true;
                                break;
                            }
                        }
                    }
                }

                if (false == updated)
                {
                    var copyStat = new StatListEntry();
                    copyStat.CopyFrom(source_entry);
                    if (CharacterStats.IsExpression(source_entry.Op))
                    {
                        copyStat.CopyFrom(source_entry);
                        copyStat.Expression = SkillExpression.CreateNegate(copyStat.Expression);
                        Entries.Add(copyStat);
                    }
                    else
                    {
                        copyStat.Value = -copyStat.Value;
                        Entries.Add(copyStat);
                    }
                }
            }
        }

        /// <summary>
        /// Adds up the magnitude of each entry's effect on the target, so opposite effects do not
        /// cancel.
        /// </summary>
        public FixedPoint GetAbsoluteTotal(CharacterStats target)
        {
            FixedPoint result = 0;
            int count = Entries.Count;
            for (int i = 0; i < count; i++)
            {
                StatListEntry entry = Entries[i];
                result += FixedPoint.Abs(target.GetModifiedValue(entry).FinalValue);
            }
            return result;
        }
    }
}
