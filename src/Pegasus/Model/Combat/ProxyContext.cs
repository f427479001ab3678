/*
 * Gives skills a scoped context during a fight. The random source, the skill invoker and the
 * status and damage appliers stay fixed across a tree of contexts, while user, target and team
 * lists can be updated per scope. EnterScope creates a child one level deeper that shares those
 * fixed values and the retain root. LeaveScope releases that child and clears its target and
 * reference lists unless the tree is retained. Skill and effect application is wrapped in
 * enumerators that advance the inner work one step per MoveNext, so callers can spread it across
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Pegasus.Model.Character;
using Brivatec.Sdk.Math;
using SkillInvoker = System.Func<Pegasus.Model.Character.ISkillContext, Pegasus.Model.Combat.ISkill, bool, System.Collections.IEnumerator>;

namespace Pegasus.Model.Combat
{
	// This context is in a tree structure and can't be arbitrarily created or destroyed by skills
	public class ProxyContext : ISkillContext
	{
		// Constant values through a context tree
		private RandomGenerator _randomGenerator;
		private SkillInvoker _skillInvoker;
		private StatusEffectApplier _statusApplier;
		private StatusEffectDamageApplier _damageApplier;
		/// <summary>
		/// Null when not retained. The context that called EnableRetain points to itself, and
		/// children created after that copy the root, so Release leaves their lists intact.
		/// </summary>
		private ProxyContext _retainParent;

		// Contextual values
		public CharacterStats User { get; private set; }
		public CharacterStats Target { get; private set; }
		public List<CharacterStats> UserTeam { get; private set; }
		public List<CharacterStats> TargetTeam { get; private set; }
		public List<CharacterStats> NonTargetTeam { get; private set; }

		public bool IsReadOnly { get; private set; }

		public ISkillExpression SortExpression { get; set; }

		// Temporary values, can change between effect applications
		public int ApplyDepth { get; private set; }
		public List<CharacterStats> ApplyTargets { get; private set; }
		public long TargetsHit { get; set; }
		public long TargetsDamaged { get; set; }
		public long TargetsNotDamaged { get; set; }
		public bool Mark { get; set; }

		public ISkillContext Parent { get; set; }
		public ISkill CurrentSkill { get; set; }

		// References to other contexts (held by effects)
		public List<ISkillContext> References { get; private set; }

		/// <summary>
		/// Base allocator shared by the public overloads; it sets no delegates or contextual
		/// values, so its result is usable only after an overload fills them.
		/// </summary>
		protected static ProxyContext Allocate()
		{
			var context = new ProxyContext
			{
				ApplyDepth = 0,
				TargetsHit = 0,
				TargetsDamaged = 0,
				Mark = false,
				ApplyTargets = new List<CharacterStats>(),
				References = new List<ISkillContext>(),
				Parent = null
			};

			context._retainParent = null;

			return context;
		}

		/// <summary>
		/// Clearing is skipped for any context in a retained tree, so its ApplyTargets and
		/// References survive LeaveScope until the tree is released.
		/// </summary>
		public static void Release(ProxyContext context)
		{
			if (context._retainParent == null)
			{
				context.ApplyTargets.Clear();
				context.References.Clear();
			}
		}

		// Retain will keep a context and its children around until ReleaseRetained is called, but keep its contextual values updatable
		public bool EnableRetain()
		{
			// Returns false if this context is already retained, whether directly or through a
			// root inherited from its parent.
			if (this._retainParent != null)
				return false;

			this._retainParent = this;
			return true;
		}

		public void ReleaseRetained()
		{
			// Only the retaining root may release, and only after its References list has been
			// emptied; these checks run in debug builds only.
			Debug.Assert(this._retainParent == this);
			Debug.Assert(this.References.Count == 0);

			this._retainParent = null;
		}

		// Initial creation of a persistent context
		public static ProxyContext Allocate(RandomGenerator random, SkillInvoker skillInvoker, StatusEffectApplier statusApplier, StatusEffectDamageApplier damageApplier, bool isReadOnly)
		{
			var context = Allocate();

			context._randomGenerator = random;
			context._skillInvoker = skillInvoker;
			context._statusApplier = statusApplier;
			context._damageApplier = damageApplier;
			context.IsReadOnly = isReadOnly;

			return context;
		}

		public static ProxyContext Allocate(RandomGenerator random, SkillInvoker skillInvoker, StatusEffectApplier statusApplier, StatusEffectDamageApplier damageApplier, CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam, bool isReadOnly)
		{
			var context = Allocate(random, skillInvoker, statusApplier, damageApplier, isReadOnly);

			context.Update(user, userTeam, target, targetTeam, nonTargetTeam);

			return context;
		}

		public FixedPoint Random()
		{
			// Both random methods draw from the same generator, so each call advances the shared
			// sequence for the whole tree; here the raw integer becomes the FixedPoint's
			// underlying value.
			return new FixedPoint { Value = _randomGenerator() };
		}

		public int RandomInt()
		{
			return _randomGenerator();
		}

		public IEnumerator ApplyDamage(Damage damage)
		{
			_damageApplier(this, damage);
			// The damage is applied on the first MoveNext, before the single yield.
			yield return null;
		}

		public ISkillContext EnterScope()
		{
			ProxyContext context = Allocate(_randomGenerator, _skillInvoker, _statusApplier, _damageApplier, IsReadOnly);

			// Depth counts nesting from the root: the root is 0, its child 1, a grandchild 2. This
			// overload leaves User, Target and the team lists unset.
			context.ApplyDepth = this.ApplyDepth + 1;
			context._retainParent = _retainParent;
			context.Parent = this;

			return context;
		}

		public ISkillContext EnterScope(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
		{
			ProxyContext context = Allocate(_randomGenerator, _skillInvoker, _statusApplier, _damageApplier, user, userTeam, target, targetTeam, nonTargetTeam, IsReadOnly);

			context.ApplyDepth = this.ApplyDepth + 1;
			context._retainParent = _retainParent;
			context.Parent = this;

			return context;
		}

		public void LeaveScope(ISkillContext scope)
		{
			// The scope must be a ProxyContext; any other ISkillContext becomes null here.
			Release(scope as ProxyContext);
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
			// Each inner step becomes one yield of null, so values yielded by the invoker are
			// dropped and only the number of steps passes through.
			IEnumerator applyOp = _skillInvoker(this, skill, triggerUseSkill);
			while (applyOp.MoveNext())
			{
				yield return null;
			}
		}

		public IEnumerator ApplySkillEffect(SkillEffect effect, FixedPoint baseApplyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
		{
			// Skill effects are driven the same way, one outer step per inner step, with this
			// context passed as the effect's context.
			IEnumerator applyOp = CharacterStats.ApplySkillEffect(this, effect, baseApplyChance, onTriggerHit, onDamageApplied);
			while (applyOp.MoveNext())
			{
				yield return null;
			}
		}

		public void ApplyStatusEffect(FixedPoint applyChance, StatusEffect effect)
		{
			_statusApplier(this, applyChance, effect);
		}

		public void UnapplyStatusEffect(StatusEffect effect)
		{
			effect.Unapply(this);
		}
	}
}
