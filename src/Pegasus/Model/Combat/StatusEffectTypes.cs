/*
 * Delegates that apply a status effect with a FixedPoint chance, or apply damage, within a skill
 * context.
 */
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;

namespace Pegasus.Model.Combat
{
    public delegate void StatusEffectApplier(ISkillContext context, Brivatec.Sdk.Math.FixedPoint applyChance, StatusEffect effect);
    public delegate void StatusEffectDamageApplier(ISkillContext context, Damage damage);
}
