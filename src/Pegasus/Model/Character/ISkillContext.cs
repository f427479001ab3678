using Brivatec.Sdk.Math;
using Pegasus.Model.Combat;
using System.Collections;
using System.Collections.Generic;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// A ISkillContext is a data object that stores the state of a running skill,
    /// This is only needed outside the scope of a running skill to store the state of a sub skill
    /// </summary>
    /// <remarks>
    /// This interface is to make it eaiser to swap out the base skill context for one that is 
    /// for example;
    ///  
    ///  - I/O bound
    ///  - CPU bound
    ///  
    /// So that concerns replacing the entire interface wonnt be nesercary, 
    /// anywhere the the current skill context is used should just pass a ISkillContext around
    /// </remarks>
    public interface ISkillContext
    {
        CharacterStats User { get; }
        List<CharacterStats> UserTeam { get; }
        CharacterStats Target { get; }
        List<CharacterStats> TargetTeam { get; }
        List<CharacterStats> NonTargetTeam { get; }
        bool IsReadOnly { get; }
        ISkillExpression SortExpression { get; set; }

        /// <summary>
        /// Tracks the applyment depth of the current order
        /// </summary>
        int ApplyDepth { get; }

        /// <summary>
        /// The fully qaulified list of targets the current skill will apply, this can be used to and genreators
        /// </summary>
        List<CharacterStats> ApplyTargets { get; }

        /// <summary>
        /// The target hit counter, the first 7 bits will catches targets hits,  the 8th bit will be incremented if any of 
        /// the first 7 bits are incremented, this can then be checked in the context of a skill
        /// </summary>
        long TargetsHit { get; set; }

        /// <summary>
        /// the target damage counter, the first 7 bits will catches targets damaged,  the 8th bit will be incremented if any of 
        /// the first 7 bits are incremented, this can then be checked in the context of a skill
        /// </summary>
        long TargetsDamaged { get; set; }

        long TargetsNotDamaged { get; set; }

        /// <summary>
        /// Exernal marker object that can be used to "mark" targets, @see SkillExpressionBitField
        /// </summary>
        bool Mark { get; set; }

        /// <summary>
        /// Scopes chain through Parent; pass each context returned by EnterScope back to LeaveScope
        /// when that scope ends.
        /// </summary>
        ISkillContext Parent { get; set; }
        ISkill CurrentSkill { get; set; }
        List<ISkillContext> References { get; }

        /// <summary>
        /// Takes the same five bindings as the EnterScope overload, but applies them to this
        /// context.
        /// </summary>
        void Update(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam);
        FixedPoint Random();
        int RandomInt();
        /// <summary>
        /// Members returning IEnumerator are meant to be stepped through, for example as Unity
        /// coroutines; discarding the result may skip their work.
        /// </summary>
        IEnumerator ApplySkill(ISkill skill, bool triggerUseSkill);
        /// <summary>
        /// The hit and damage callbacks also return enumerators, so they too can pause across
        /// frames.
        /// </summary>
        IEnumerator ApplySkillEffect(SkillEffect effect, FixedPoint baseApplyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied);
        void ApplyStatusEffect(FixedPoint applyChance, StatusEffect effect);
        void UnapplyStatusEffect(StatusEffect effect);
        IEnumerator ApplyDamage(Damage damage);
        ISkillContext EnterScope();
        ISkillContext EnterScope(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam);
        void LeaveScope(ISkillContext scope);
        /// <summary>
        /// EnableRetain pairs with ReleaseRetained; release once the retained state is no longer
        /// needed.
        /// </summary>
        bool EnableRetain();
        void ReleaseRetained();
    }

    /// <summary>
    /// Damage callback; receives the damage alongside the apply chance and the status effect.
    /// </summary>
    public delegate IEnumerator ISkillContextDamageDelegate(ISkillContext context, FixedPoint applyChance, StatusEffect effect, Damage damage);
    public delegate IEnumerator ISkillContextHitDelegate(ISkillContext context, FixedPoint applyChance, StatusEffect effect);
}
