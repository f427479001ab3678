using System;
using Brivatec.Sdk.Math;
using Pegasus.Model.Combat;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// One hit's damage in three parts. As authored in SkillEffects, Physical and Mental are
    /// factors of the user's Attack and MentalPower; ApplyAttack turns them into amounts and
    /// ApplyDefence reduces them by the target's defences. Direct is an amount that no stat
    /// changes, except that a negative Direct (a heal) is scaled by HealingPowerModifier.
    /// </summary>
    [Serializable]
    public class Damage
    {
        public FixedPoint Physical;
        public FixedPoint Mental;
        public FixedPoint Direct;
        public SkillSequence Sequence;
        public bool IsCriticalAttack;
        public bool IsCriticalDefence;

        /// <summary>
        /// Sum of the parts' sizes, so a heal counts as much as the same damage.
        /// </summary>
        public FixedPoint AbsoluteTotal
        {
            get { return FixedPoint.Abs(Physical) + FixedPoint.Abs(Mental) + FixedPoint.Abs(Direct); }
        }

        public bool IsZero()
        {
            return Physical == FixedPoint.Zero && Mental == FixedPoint.Zero && Direct == FixedPoint.Zero;
        }

        public void SetToZero()
        {
            Physical = FixedPoint.Zero;
            Mental = FixedPoint.Zero;
            Direct = FixedPoint.Zero;
        }

        public void CopyFrom(Damage source)
        {
            Physical = source.Physical;
            Mental = source.Mental;
            Direct = source.Direct;
            Sequence = source.Sequence;
            IsCriticalAttack = source.IsCriticalAttack;
            IsCriticalDefence = source.IsCriticalDefence;
        }

        public void Add(Damage other)
        {
            Physical += other.Physical;
            Mental += other.Mental;
            Direct += other.Direct;
        }

        public void Subtract(Damage other)
        {
            Physical -= other.Physical;
            Mental -= other.Mental;
            Direct -= other.Direct;
        }

        /// <summary>
        /// Scales by the user's offence: Physical by Attack and PhysicalDamageModifier, Mental by
        /// MentalPower and MentalDamageModifier. A roll (0..1) below the user's CriticalChance
        /// makes it a critical attack, multiplying both by CriticalDamage.
        /// </summary>
        public void ApplyAttack(FixedPoint rnd, CharacterStats user, CharacterStats target)
        {
            Physical = Physical * user.Attack.FinalValue * user.PhysicalDamageModifier.FinalValue;
            Mental = Mental * user.MentalPower.FinalValue * user.MentalDamageModifier.FinalValue;
            if (Direct < FixedPoint.Zero)
            {
                Direct = Direct * user.HealingPowerModifier.FinalValue;
            }

            IsCriticalAttack = HasStatDamage() && rnd < user.CriticalChance.FinalValue;
            if (IsCriticalAttack)
            {
                Physical = Physical * user.CriticalDamage.FinalValue;
                Mental = Mental * user.CriticalDamage.FinalValue;
            }
        }

        /// <summary>
        /// Reduces by the target's defence: each point of Defence (MentalDefence for Mental)
        /// takes the part to 100 / (100 + defence), then the damage reduction stat (0..1) removes
        /// its share. A roll (0..1) below the target's CriticalDefenceChance is a critical
        /// defence, dividing both by CriticalDefenceFactor.
        /// </summary>
        public void ApplyDefence(FixedPoint rnd, CharacterStats target)
        {
            Physical = Physical * DefenceFactor(target.Defence.FinalValue, target.PhysicalDamageReduction.FinalValue);
            Mental = Mental * DefenceFactor(target.MentalDefence.FinalValue, target.MentalDamageReduction.FinalValue);

            IsCriticalDefence = HasStatDamage() && rnd < target.CriticalDefenceChance.FinalValue;
            FixedPoint factor = target.CriticalDefenceFactor.FinalValue;
            if (IsCriticalDefence && factor > FixedPoint.Zero)
            {
                Physical = Physical / factor;
                Mental = Mental / factor;
            }
        }

        private bool HasStatDamage()
        {
            return Physical > FixedPoint.Zero || Mental > FixedPoint.Zero;
        }

        private static FixedPoint DefenceFactor(FixedPoint defence, FixedPoint reduction)
        {
            FixedPoint hundred = 100;
            FixedPoint factor = hundred / (hundred + FixedPoint.Max(defence, FixedPoint.Zero));
            return factor * (1 - FixedPoint.Clamp(reduction, 0, 1));
        }

        public override string ToString()
        {
            return string.Format("(Physical: {0}, Mental: {1}, Direct: {2})", Physical, Mental, Direct);
        }
    }
}
