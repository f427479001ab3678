using Brivatec.Sdk.Math;
using Newtonsoft.Json;
using Pegasus.Model.Combat;
using System.Collections.Generic;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Describes an effect that a skill has on its target. An effect may be a status effect or a direct action.
    /// </summary>
    [System.Serializable]
    public class SkillEffect
    {
        /// <summary>
        /// Proxy skill
        /// </summary>
        public ISkill ProxySkill;

        /// <summary>
        /// Proxy condition is applied to the proxy skill
        /// </summary>
        public ISkillExpression ProxyCondition;

        /// <summary>
        /// Targets for this effect
        /// </summary>
        public EffectTargets Target = EffectTargets.Target;

        /// <summary>
        /// Maximum targets of this effect that will be selected
        /// </summary>
        public int MaxTargetCount = int.MaxValue;

        /// <summary>
        /// Expression used to order the available targets
        /// </summary>
        public ISkillExpression TargetSortExpression;

        /// <summary>
        /// Determines if this effect has a duration
        /// </summary>
        public bool HasDuration = true;

        /// <summary>
        /// Duration in turns of this effect, zero or less lasts forever, unless replaced.
        /// </summary>
        public int DurationInTurns;

        /// <summary>
        /// Expressions evaluated to check if this effect is applicable to the target.
        /// </summary>
        public ISkillExpression Condition;

        /// <summary>
        /// Chance (0-1) that the effect is applied.
        /// </summary>
        public FixedPoint ApplyChance = 1;

        /// <summary>
        /// States that will be applied to the skill's target.
        /// </summary>
        public List<StatusEffect> ApplyStatusEffects = new List<StatusEffect>();

        /// <summary>
        /// Determines if this skill effect has all of the specified targets
        /// </summary>
        public bool HasTargets(EffectTargets targets)
        {
            // True only when every requested flag is set; passing zero always returns true.
            return (Target & targets) == targets;
        }

        /// <summary>
        /// Determines if this skill effect has any of the specified targets in the enum flags
        /// </summary>
        public bool HasAnyOfTargets(EffectTargets targets)
        {
            // True when at least one requested flag is set; passing zero always returns false.
            return (Target & targets) != 0;
        }

        /// <summary>
        /// Copies the serializable fields from one skill effect to another.
        /// </summary>
        internal void CopyFrom(SkillEffect source)
        {
            // Proxy skill, conditions and sort expression are shared by reference, while status
            // effects below are deep copied.
            this.ProxySkill = source.ProxySkill;
            this.ProxyCondition = source.ProxyCondition;

            this.Target = source.Target;
            this.MaxTargetCount = source.MaxTargetCount;
            this.TargetSortExpression = source.TargetSortExpression;

            this.HasDuration = source.HasDuration;
            this.DurationInTurns = source.DurationInTurns;
            this.Condition = source.Condition;
            this.ApplyChance = source.ApplyChance;

            // Clearing first keeps copies from accumulating when the same instance is filled more
            // than once.
            this.ApplyStatusEffects.Clear();
            var applyStatusEffectsCount = source.ApplyStatusEffects.Count;
            for (var i = 0; i < applyStatusEffectsCount; ++i)
            {
                var newStatusEffect = new StatusEffect();
                newStatusEffect.CopyFrom(source.ApplyStatusEffects[i]);
                this.ApplyStatusEffects.Add(newStatusEffect);
            }
        }

        /// <summary>
        /// Determines if this skill effect can be applied to the target
        /// </summary>
        public bool CanApply(ISkillContext context)
        {
            // Targeting the dead also lets dead team members count when scanning for taunt and
            // non-stealthed alternatives.
            bool willTargetDead = (Target & EffectTargets.Dead) != 0;

            // cannot potentially apply to a dead target unless we're targeting the dead
            if (!context.Target.IsAlive && !willTargetDead)
            {
                return false;
            }

            // check if we're looking for taunt
            bool lookForTaunt = false;
            // Taunt is only honoured against the opposing team; skills on allies ignore it.
            if (context.TargetTeam != context.UserTeam)
            {
                // Any taunting member that is alive, or dead when dead targets are allowed, forces
                // the choice onto taunting members.
                foreach (var i in context.TargetTeam)
                { 
                    if (i.IsAlive || willTargetDead)
                    {
                        if (i.HasEffectOn(StatName.TauntDuration))
                        {
                            lookForTaunt = true;
                        }
                    }
                }
            }

            // check distraction conditions to do with taunt and stealth
            int targetCount = context.TargetTeam.Count;
            // Taunt takes priority over stealth: when taunt is in play, stealth is not checked at
            // all.
            if (lookForTaunt)
            {
                if (!context.Target.HasEffectOn(StatName.TauntDuration))
                {
                    return false;
                }
            }
            else
            {
                bool canTargetStealth = HasTargets(EffectTargets.Stealth);
                // A stealthed target is only refused when another visible, valid member could be
                // chosen instead, so a team of all stealthed members stays targetable.
                if (context.Target.HasStealth && !canTargetStealth)
                {
                    bool livingTargetExists = false;
                    if(context.TargetTeam != null)
                    {
                        for (int i = 0; i < targetCount; ++i)
                        {
                            CharacterStats target = context.TargetTeam[i];
                            if(target != context.Target)
                            {
                                if(target.IsAlive || willTargetDead)
                                {
                                    if (!target.HasStealth)
                                    {
                                        livingTargetExists = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if(livingTargetExists)
                    {
                        return false;
                    }
                }
            }

            // Positional rules pass first; a missing Condition counts as true.
            return SkillExpression.EvaluateBoolean(Condition, true, context);
        }
    }
}
