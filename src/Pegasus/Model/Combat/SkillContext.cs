/*
 * Carries one step of skill application: the user, the target, their teams, a shared random
 * generator and a read-only flag, plus hit and damage masks and recorded references. EnterScope
 * creates a child one level deeper with Parent set and the retain owner copied, so Skill.Apply can
 * climb the chain to its marked scope. LeaveScope hands the child to Release, which empties its
 * lists only when no retain owner is set. The apply methods forward to Skill.Apply and
 * CharacterStats, passing each step back up.
 */
using Brivatec;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Pegasus.Model.Combat
{
	public class SkillContext : ISkillContext
	{
		/// <summary>
		/// Shared by every scope entered from this one, so all draws follow one sequence.
		/// </summary>
		RandomGenerator _randomGenerator;
		/// <summary>
		/// Non-null once this scope or an ancestor has called EnableRetain before the child was
		/// entered. Release then leaves ApplyTargets and References intact.
		/// </summary>
		SkillContext _retainParent;
	
		public CharacterStats User { get; private set; }
		public CharacterStats Target { get; private set; }
		public List<CharacterStats> UserTeam { get; private set; }
		public List<CharacterStats> TargetTeam { get; private set; }
		public List<CharacterStats> NonTargetTeam { get; private set; }
		public bool IsReadOnly { get; private set; }
		public ISkillExpression SortExpression { get; set; }
		public int ApplyDepth { get; private set; }
		public List<CharacterStats> ApplyTargets { get; private set; }
		public long TargetsHit { get; set; }
		public long TargetsDamaged { get; set; }
		public long TargetsNotDamaged { get; set; }
		public bool Mark { get; set; }
		public ISkillContext Parent { get; set; }
		public ISkill CurrentSkill { get; set; }
		public List<ISkillContext> References { get; private set; }

		protected static SkillContext Allocate()
		{
			var result = new SkillContext()
			{
				ApplyTargets = new List<CharacterStats>(),
				References = new List<ISkillContext>(),
				Parent = null,
				ApplyDepth = 0,
				TargetsHit = 0,
				TargetsDamaged = 0,
				Mark = false
			};
			result.Parent = result._retainParent = null;
			return result;
		}

		public static void Release(SkillContext context)
		{
			if (context._retainParent == null)
			{
				context.ApplyTargets.Clear();
				context.References.Clear();
			}
		}

		/// <summary>
		/// Only the first caller in a chain becomes the retain owner. It returns false when an
		/// owner is already set or was inherited.
		/// </summary>
		public bool EnableRetain()
		{
			if (_retainParent == null)
			{
				_retainParent = this;
				return true;
			}
			return false;
		}

		public void ReleaseRetained()
		{
			_retainParent = null;
		}

		public static SkillContext Allocate(RandomGenerator random, bool isReadOnly)
		{
			var result = Allocate();
			result._randomGenerator = random;
			result.IsReadOnly = isReadOnly;
			return result;
		}

		public static SkillContext Allocate(RandomGenerator random, CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam, bool isReadOnly)
		{
			var result = Allocate(random, isReadOnly);
			result.Update(user, userTeam, target, targetTeam, nonTargetTeam);
			return result;
		}

		public static SkillContext Allocate(SkillContext parent, CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
		{
			// The new context inherits the generator and read-only mode but starts at depth zero
			// with no Parent.
			return Allocate(parent._randomGenerator, user, userTeam, target, targetTeam, nonTargetTeam, parent.IsReadOnly);
		}

		public FixedPoint Random()
		{
			var result = new FixedPoint();
			// Stores the generator's integer directly as the FixedPoint's underlying Value.
			result.Value = _randomGenerator();
			return result;
		}

		public int RandomInt()
		{
			return _randomGenerator();
		}

		public System.Collections.IEnumerator ApplyDamage(Damage damage)
		{
			// Applies the whole damage at once, then yields a single step.
			CharacterStats.ApplyDamage(this, damage, false);
			yield return null;
		}

		public ISkillContext EnterScope()
		{
			var result = Allocate(_randomGenerator, IsReadOnly);
			// Depth grows by one per scope, and Skill.Apply compares it against its limit.
			result.ApplyDepth = ApplyDepth + 1;
			result._retainParent = _retainParent;
			result.Parent = this;
			return result;
		}

		public ISkillContext EnterScope(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
		{
			var result = Allocate(_randomGenerator, user, userTeam, target, targetTeam, nonTargetTeam, IsReadOnly);
			result.ApplyDepth = ApplyDepth + 1;
			result._retainParent = _retainParent;
			result.Parent = this;
			return result;
		}

		public void LeaveScope(ISkillContext scope)
		{
			Release((SkillContext)scope);
		}

		public void Update(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
		{
			User = user;
			UserTeam = userTeam;
			Target = target;
			TargetTeam = targetTeam;
			NonTargetTeam = nonTargetTeam;
		}

		public IEnumerator ApplySkill(ISkill skill, bool triggerUseSkill)
		{
			var applyOp = skill.Apply(this, triggerUseSkill);
			while (applyOp.MoveNext()) yield return null;
		}

		public IEnumerator ApplySkillEffect(SkillEffect effect, FixedPoint baseApplyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
		{
			var applyOp = CharacterStats.ApplySkillEffect(this, effect, baseApplyChance, onTriggerHit, onDamageApplied);
			while (applyOp.MoveNext()) yield return null;
		}

		public void ApplyStatusEffect(FixedPoint applyChance, StatusEffect effect)
		{
			// A chance of zero or less skips the effect. Any positive chance applies it, with no
			// random roll here.
			if (applyChance > 0)
			{
				effect.Apply(this);
			}
		}

		public void UnapplyStatusEffect(StatusEffect effect)
		{
			effect.Unapply(this);
		}
	}
}
