using Brivatec.Sdk.Math;
using Newtonsoft.Json;
using Pegasus.Model.Combat;
using System.Collections.Generic;
using System.Linq;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Describes how a status effects a character.
    /// </summary>
    [System.Serializable]
    public class StatusEffect
    {
        public enum TriggerType
        {
            None,

            /// <summary>
            /// Trigger is active until duration is complete.
            /// </summary>
            ApplyForDuration,

            /// <summary>
            /// Trigger is active until duration is complete, and happens once per turn of the target.
            /// </summary>
            ApplyOncePerTurn,

            /// <summary>
            /// Trigger is activated on expiration of its duration.
            /// </summary>
            ApplyOnExpire,

            /// <summary>
            /// Trigger is active while the target of the effect has not taken damage deign an amount equal to any damage taken.
            /// </summary>
            ApplyUntilDamageTaken,

            /// <summary>
            /// Trigger is active while the target has not been hit once.
            /// </summary>
            ApplyUntilHit,

            /// <summary>
            /// Trigger is active while the target has not hit once.
            /// </summary>
            ApplyUntilHittingEnemy,

            /// <summary>
            /// Trigger is active while the target has not done damage once deign an amount equal to any damage taken.
            /// </summary>
            ApplyUntilDamageDealt,

            /// <summary>
            /// Trigger is active until it is manually deactivated.
            /// </summary>
            ApplyNoDuration,

            /// <summary>
            /// Condition is applied directly to the stat amounts and cannot be removed
            /// </summary>
            ApplyDirect,

            /// <summary>
            /// Trigger is active while the target of the effect has not taken damage deign an amount equal to all damage taken.
            /// </summary>
            ApplyUntilAllDamageTaken,

            /// <summary>
            ///  Trigger is active while the target of the effect has not dealt damage deign an amount equal to all damage dealt.
            /// </summary>
            ApplyUntilAllDamageDealt,

            /// <summary>
            /// Trigger is active until duration is complete, and happens once each turn of the target until all other active triggers of this type are depleted. While more than one trigger of this type is available, matchs should choose
            /// the next trigger to activate.
            /// </summary>
            ApplyOncePerEveryTurn
        }

        public enum StackingModes
        {
            /// <summary>
            /// This status effect should not have a Stacking Limit or Stacking Mode.
            /// </summary> 
            None,
            /// <summary>
            /// There can be only one effect based upon the StackingId. New application of the effect will replace any previous effects/duration.
            /// </summary> 
            Replace,
            /// <summary>
            /// New effect can be applied only when its duration is longest, if then, the old one is canceled.
            /// </summary> 
            KeepLongestDurations,
            /// <summary>
            /// New effect can be applied only when it's value (Proportional/Flat maximum) is highest, if then, the old one is canceled.
            /// </summary> 
            KeepHighestValues

        }

        public string Id;
        public string IconId;
        // This effect is a part of these categories
        public int Categories;
        public int DispelCategories;
        public int StackingLimit = int.MaxValue;
        public int StackingId;
        /// <summary>
        /// This enum determines how this status effect's duration is chosen when the mate already has this effect.
        /// </summary> 
        public StackingModes StackingMode = StackingModes.Replace;
        /// <summary>
        /// Determines when this effect is applied.
        /// </summary>
        public TriggerType Trigger = TriggerType.ApplyForDuration;

        // Damage
        public Damage Damage = new Damage();

        // Heal
        public FixedPoint ProportionalHeal;

        /// <summary>
		/// A set of stats which will be applied to the target.
		/// </summary>
        public StatList Stats = new StatList();

        public readonly List<Skill> Skills = new List<Skill>();

        /// <summary>
        /// Stats and skills are changed only outside read-only contexts, but the dispel is applied
        /// in both.
        /// </summary>
        public void Apply(ISkillContext context)
        {
            if (!context.IsReadOnly)
            {
                context.Target.Apply(Stats);
            }

            context.Target.ApplyDispel(context, DispelCategories);

            if (!context.IsReadOnly)
            {
                var count = Skills.Count;
                for (var i = 0; i < count; ++i)
                {
                    var skill = Skills[i];
                    // A positive ReplaceId swaps out an existing skill; zero or less adds the
                    // skill alongside others.
                    if (skill.ReplaceId > 0)
                    {
                        context.Target.ReplaceSkill(skill.ReplaceId, skill);
                    }
                    else
                    {
                        context.Target.AddSkill(skill);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing in a read-only context, including the dispel, unlike Apply.
        /// </summary>
        public void Unapply(ISkillContext context)
        {
            if (context.IsReadOnly)
            {
                return;
            }

            // Skills are removed last-first, the reverse of the order Apply added them.
            var count = Skills.Count - 1;
            for (var i = 0; i <= count; ++i)
            {
                context.Target.RemoveSkill(Skills[count - i]);
            }

            // Stats are removed after skills, reversing Apply, which adds stats before skills.
            context.Target.Unapply(Stats);
            context.Target.UnapplyDispel(DispelCategories);
        }

        /// <summary>
        /// Copies the serializable fields from one status effect to another.
        /// </summary>
        internal void CopyFrom(StatusEffect source)
        {
            this.Id = source.Id;
            this.IconId = source.IconId;
            this.Categories = source.Categories;
            this.DispelCategories = source.DispelCategories;
            this.StackingLimit = source.StackingLimit;
            this.StackingId = source.StackingId;
            this.StackingMode = source.StackingMode;
            this.Trigger = source.Trigger;

            // Damage and Stats are copied into the existing instances, so these objects are never
            // replaced.
            this.Damage.CopyFrom(source.Damage);
            
            this.ProportionalHeal = source.ProportionalHeal;

            this.Stats.CopyFrom(source.Stats);

            // Skills are deep copied so edits on the copy do not reach the source's skills.
            this.Skills.Clear();
            var skillsCount = source.Skills.Count;
            for (var i = 0; i < skillsCount; ++i)
            {
                var newSkill = new Skill();
                newSkill.CopyFrom(source.Skills[i]);
                this.Skills.Add(newSkill);
            }
        }
    }
}
