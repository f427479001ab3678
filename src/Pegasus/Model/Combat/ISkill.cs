using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pegasus.Model.Combat
{
    /// <summary>
    /// Suggested call order: check CanApplyEnergyCost before ApplyEnergyCost deducts energy, and
    /// use CanApplyAnyEffect to avoid a wasted use. Apply returns an enumerator that must be
    /// stepped through for its effects to run, and GetMaxTargetCount gives only an upper bound on
    /// targets.
    /// </summary>
    public interface ISkill
    {
        /// <summary>
        /// Mandatory definition of the skill identifier
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Optional replace ID, in the event that this skill replaces another skill in memory processing
        /// </summary>
        int ReplaceId { get; }

        /// <summary>
        /// The trigger type of the skill, most skills are triggered on use
        /// </summary>
        SkillTriggerType Trigger { get; }

        /// <summary>
        /// The skill sequence of the skill, a sequence basically determins wether a skill will
        /// be allowed to activate for a given position in a players combo bar
        /// </summary>
        SkillSequence Sequence { get; }

        /// <summary>
        /// The energy cost of the skill, this is the amount of energy that will be deducted from a character when the skill is started
        /// </summary>
        FixedPoint EnergyCost { get; }

        /// <summary>
        /// The target expression of the skill, this expressiona represents the "Primary" target expression of the skill
        /// </summary>
        PrimaryTargets PrimaryTarget { get; }

        /// <summary>
        /// Enumerable list of effects that the skill has, these effects will be applied to the targets of the skill
        /// </summary>
        List<SkillEffect> Effects { get; }

        /// <summary>
        /// Checks if the primary target list passed in has a semantic overlap with the current skills primary targets
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        bool HasPrimaryTargets(PrimaryTargets targets);

        /// <summary>
        /// Checks if the primary target list passed in has any overlap with the current skills primary targets
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        bool HasAnyOfPrimaryTargets(PrimaryTargets targets);

        /// <summary>
        /// Applies the skill energy cost to the character, this will deduct the energy cost from the character's energy pool
        /// </summary>
        bool ApplyEnergyCost(CharacterStats user);

        /// <summary>
        /// Runtime invocation method of the skill, this will apply the skill effects to the targets
        /// 
        /// @note The default skill invokes its effects sequentially, but it should be noted that this can be overriden for a skill that has a different
        /// invocation pattern (e.g. a skill that has a delay before applying its effects)
        /// </summary>
        /// <param name="context"></param>
        /// <param name="triggerUseSkill"></param>
        /// <returns></returns>
        IEnumerator Apply(ISkillContext context, bool triggerUseSkill = true);

        /// <summary>
        /// Gets the maximum number of targets that the skill can hit by the current skil's eventual evaluation.
        /// This is useful for retrieving the maxium potential search space of targets for a skill, which can then be reduced
        /// to comat conditions
        /// </summary>
        /// <returns></returns>
        int GetMaxTargetCount();

        /// <summary>
        /// Checks if the character has enough energy to cast the skill
        /// </summary>
        /// <param name="stats"></param>
        /// <param name="extraEnergy">use for skill's that have additional energy costs per skill, but dont want extra ged data to make it so</param>
        /// <returns></returns>
        bool CanApplyEnergyCost(CharacterStats stats, FixedPoint extraEnergy);

        /// <summary>
        /// Checks if the current skill can be successfully applied frunt and is not immediately invalid/wasted
        /// </summary>
        /// <param name="context">The context of the skill container</param>
        /// <returns>If the  skill can appplied to the cotext given</returns>
        bool CanApplyAnyEffect(ISkillContext context);
    }

    /// <summary>
    /// Takes the context and the skill together, so the way a skill is invoked can be substituted.
    /// </summary>
    public delegate IEnumerator SkillInvoker(ISkillContext context, ISkill skill, bool triggerUseSkill);

    /// <summary>
    /// None (0) is the default, so an unset trigger is distinct from Use (1), the usual trigger.
    /// </summary>
    [Serializable]
    public enum SkillTriggerType
    {
        None = 0,
        Use = 1,
        OnBeingHit = 2,
        OnDamageTaken = 3,
        OnBeginCombat = 4,
        OnEndCombat = 5,
        OnBeginWave = 6,
        OnEndWave = 7,
        OnApplyMemories = 8,
        OnUseSkill = 9,
    }
}
