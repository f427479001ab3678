/*
 * Defines a serializable combat skill that holds a list of effects and runs them as a step-by-step
 * enumerator. Apply records the last skill used at depth zero, optionally fires the user's
 * OnUseSkill skills, and then handles each effect in turn. For each effect it gathers candidates
 * from the user, target and team flags, filters them by death, stealth and a condition expression,
 * trims the list by MaxTargetCount after a shuffle or a stable sort, and applies the effect to
 * each chosen target in a child scope. The TriggerHit and TakeDamage callbacks climb to the marked
 * scope and record per-unit bit masks there, which later drive the damage-taken reactions. Every
 * nested step yields null, so callers must pump MoveNext until it ends.
 */
using System;
using System.Collections.Generic;
using Brivatec;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;

namespace Pegasus.Model.Combat
{
	[Serializable]
	public class Skill : ISkill
	{
		/// <summary>
		/// Apply throws once the context's ApplyDepth reaches this. Each EnterScope adds one, so
		/// skills applied from inside other skills' Apply stop after a few levels of scopes.
		/// </summary>
		const int MaxApplyDepth = 6;

		/// <summary>
		/// Set just before StableSort and reset to null right after, so _evaluateSortExpression can
		/// only rely on it during that call.
		/// </summary>
		ISkillContext _sortContext;

		public Skill()
		{
			Effects = new List<SkillEffect>();
		}

		public int Id { get; internal set; }
		public int ReplaceId { get; internal set; }
		public int ReplaceReferenceCount { get; internal set; }
		public SkillTriggerType Trigger { get; internal set; }
		public FixedPoint EnergyCost { get; internal set; }
		public SkillSequence Sequence { get; internal set; }
		public List<SkillEffect> Effects { get; internal set; }
		public PrimaryTargets PrimaryTarget { get; internal set; }

		/// <summary>
		/// True only when every flag in targets is set. For example, with PrimaryTarget A|B, asking
		/// for A|C gives A, which is not A|C, so the result is false; asking for None is always
		/// true.
		/// </summary>
		public bool HasPrimaryTargets(PrimaryTargets targets)
		{
			return (PrimaryTarget & targets) == (targets);
		}

		public bool HasAnyOfPrimaryTargets(PrimaryTargets targets)
		{
			return (PrimaryTarget & targets) != PrimaryTargets.None;
		}

		/// <summary>
		/// Compares against the modified FinalValue plus extraEnergy, so callers can check whether
		/// a pending energy gain would make the skill affordable; ApplyEnergyCost passes zero.
		/// </summary>
		public bool CanApplyEnergyCost(CharacterStats user, FixedPoint extraEnergy)
		{
			return EnergyCost <= (user.Energy.FinalValue + extraEnergy);
		}

		public bool ApplyEnergyCost(CharacterStats user)
		{
			if (CanApplyEnergyCost(user, 0))
			{
				// Subtracts from the base Value although the check used FinalValue, and clamps the
				// result between MinValue and MaxEnergy.FinalValue.
				user.Energy.Value = FixedPoint.Clamp(user.Energy.Value - EnergyCost, user.Energy.MinValue, user.MaxEnergy.FinalValue);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Comparison used by StableSort: it puts a in the User slot and b in the Target slot of
		/// _sortContext with null teams, and the expression's value truncated to int becomes the
		/// result.
		/// </summary>
		int _evaluateSortExpression(CharacterStats a, CharacterStats b)
		{
			_sortContext.Update(a, null, b, null, null);
			var validateResult = _sortContext.SortExpression.Evaluate(_sortContext);
			return (int)validateResult.Value;
		}

		static long GetUnitMask(CharacterStats target, List<CharacterStats> targetTeam)
		{
			// Sets one bit per unit at team index times 16 plus list position; team 1, position 2
			// gives bit 18 (0x40000). IndexOf returns -1 for a unit not in the list, which then
			// gets no bit of its own.
			long bitIndex = ((long)target.TeamIndex.FinalValue) * 16;
			long teamPosition = targetTeam.IndexOf(target);
			return 1L << (int)(bitIndex + teamPosition);
		}

		static long GetDamageMask(CharacterStats target, List<CharacterStats> targetTeam, CharacterStats source, List<CharacterStats> sourceTeam)
		{
			// Target in the low 32 bits, source shifted into the high 32; team 1 pos 2 hit by team
			// 0 pos 3 gives 0x0000000800040000.
			return GetUnitMask(target, targetTeam) | (GetUnitMask(source, sourceTeam) << 32);
		}

		/// <summary>
		/// Scans each effect's ApplyStatusEffects and returns true on the first match; a skill with
		/// no effects gives false.
		/// </summary>
		static bool SkillHasEffect(ISkill skill, StatusEffect effect)
		{
			var statusEffectCount = skill.Effects.Count;
			for (var i = 0; i < statusEffectCount; ++i)
			{
				var skillEffect = skill.Effects[i];
				if (skillEffect.ApplyStatusEffects.Contains(effect))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Climbs Parent links to the nearest scope with Mark set, or to the root if none is
		/// marked, and checks that scope's CurrentSkill. It is passed to the CharacterStats
		/// reactions as a predicate.
		/// </summary>
		static bool ContextSkillHasEffect(ISkillContext context, StatusEffect effect)
		{
			var parentContext = context;
			while (parentContext != null && !parentContext.Mark && parentContext.Parent != null)
			{
				parentContext = parentContext.Parent;
			}
			return parentContext != null && SkillHasEffect(parentContext.CurrentSkill, effect);
		}

		System.Collections.IEnumerator TriggerHit(ISkillContext currentContext, FixedPoint applyChance, StatusEffect currentEffect)
		{
			var targetMask = GetUnitMask(currentContext.Target, currentContext.TargetTeam);

			// Climbs to the marked scope that Apply created, so hits from different effects of one
			// skill share one mask.
			var effectContext = currentContext;
			while (!effectContext.Mark && effectContext.Parent != null)
			{
				effectContext = effectContext.Parent;
			}

			// Reactions fire at most once per target per marked scope. For example, a second
			// effect hitting team 1 position 2 finds bit 18 already set and skips them.
			if ((effectContext.TargetsHit & targetMask) == 0L)
			{
				effectContext.TargetsHit |= targetMask;

				var applyOp = CharacterStats.ApplyOnBeingHit(currentContext, ContextSkillHasEffect);
				while (applyOp.MoveNext())
					yield return null;
			}
		}

		/// <summary>
		/// Damage callback: records the target-and-source pair on the marked scope and adds the
		/// current context to its References, which Apply later walks to run damage-taken
		/// reactions.
		/// </summary>
		System.Collections.IEnumerator TakeDamage(ISkillContext currentContext, FixedPoint applyChance, StatusEffect currentEffect, Damage damage)
		{
			var effectContext = currentContext;
			var currenyContextRootParentFinder = 0;
			// The climb is capped at 100 steps, and reaching the cap throws with the skill id.
			while (currenyContextRootParentFinder < 100 && !effectContext.Mark && effectContext.Parent != null)
			{
				currenyContextRootParentFinder++;
				effectContext = effectContext.Parent;
			}

			if (currenyContextRootParentFinder >= 100)
			{
				throw new Exception(string.Format("Skill.TakeDamage hang currentContext.CurrentSkill.Id = '{0}'", currentContext.CurrentSkill.Id));
			}
			var damageMask = GetDamageMask(currentContext.Target, currentContext.TargetTeam, currentContext.User, currentContext.UserTeam);

			// Zero damage still counts: it goes into TargetsNotDamaged, which the OnAllDamageTaken
			// pass in Apply reads.
			if (!damage.IsZero())
			{
				effectContext.TargetsDamaged |= damageMask;
			}
			else
			{
				effectContext.TargetsNotDamaged |= damageMask;
			}

			// Kept so Apply can read each recorded context's Target and TargetTeam after all
			// effects finish.
			effectContext.References.Add(currentContext);
			yield break;
		}

		/// <summary>
		/// The depth check throws rather than returning, so the exception passes out through every
		/// enclosing MoveNext.
		/// </summary>
		public System.Collections.IEnumerator Apply(ISkillContext context, bool triggerUseSkill)
		{

			if (context.ApplyDepth >= MaxApplyDepth)
			{
				throw new System.Exception(string.Format("Maximum skill apply depth exceeded, skipping skill effect. (UserId: {0} TargetId: {1}, SkillId: {2})", context.User.CharacterId, context.Target.CharacterId, Id));
			}
			
			var user = context.User;
			var target = context.Target;
			var userTeam = context.UserTeam;
			var userTeamCount = userTeam.Count;
			var targetTeam = context.TargetTeam;
			// TargetTeam and NonTargetTeam may be null, and their counts become zero. Effects
			// flagged TargetTeam still read targetTeam.Count directly, so they need a non-null
			// team.
			var targetTeamCount = targetTeam != null ? targetTeam.Count : 0;
			var nonTargetTeam = context.NonTargetTeam;
			var nonTargetTeamCount = nonTargetTeam != null ? nonTargetTeam.Count : 0;
			var skillsCount = user.Skills.Count;

			var applyTargets = context.ApplyTargets;

			if (context.ApplyDepth == 0)
			{
				// Update the last-used skill ID for this character.
				user.LastSkillId.Value = Id;
			}

			if (triggerUseSkill)
			{
				// Runs on this same context at the same depth, before any effect. If this skill
				// itself has the OnUseSkill trigger, it is included.
				for (var skillIndex = 0; skillIndex < skillsCount; skillIndex++)
				{
					var skill = user.Skills[skillIndex].CurrentSkill;
					if (skill.Trigger == SkillTriggerType.OnUseSkill)
					{
						var applyOp = context.ApplySkill(skill, false); // don't trigger OnUse skill again for the on use skill
						while (applyOp.MoveNext()) yield return null;
					}
				}
			}

			// Grab the number of alive targets on each team (and of those how many are stealthed)
			var userTeamTargetCount = userTeamCount;
			// A stealthed unit is shielded only while its team has at least one living,
			// non-stealthed unit; the <= 0 checks below use these counts.
			for (var teamIndex = 0; teamIndex < userTeamCount; teamIndex++)
			{
				if (!userTeam[teamIndex].IsAlive || userTeam[teamIndex].HasStealth)
				{
					userTeamTargetCount--;
				}
			}
			var targetTeamTargetCount = targetTeamCount;
			for (var teamIndex = 0; teamIndex < targetTeamCount; teamIndex++)
			{
				if (!targetTeam[teamIndex].IsAlive || targetTeam[teamIndex].HasStealth)
				{
					targetTeamTargetCount--;
				}
			}
			var nonTargetTeamTargetCount = nonTargetTeamCount;
			for (var teamIndex = 0; teamIndex < nonTargetTeamCount; teamIndex++)
			{
				if (!nonTargetTeam[teamIndex].IsAlive || nonTargetTeam[teamIndex].HasStealth)
				{
					nonTargetTeamTargetCount--;
				}
			}

			// Grab the context for applying battle effects
			var effectsApplyContext = context.EnterScope();

			effectsApplyContext.CurrentSkill = this;
			// Mark makes this the scope that TriggerHit, TakeDamage and ContextSkillHasEffect
			// climb to, so all hit and damage masks for this skill collect here.
			effectsApplyContext.Mark = true;
			effectsApplyContext.EnableRetain(); // retain all references made by subsequenct apply calls

			var effectsCount = Effects.Count;
			for (var effectIndex = 0; effectIndex < effectsCount; effectIndex++)
			{
				var effect = Effects[effectIndex];

				// Determine the list of targets
				applyTargets.Clear();

				// User target
				if ((effect.Target & EffectTargets.User) != EffectTargets.None)
				{
					// With the Dead flag, dead units are accepted; otherwise only living ones are.
					if ((effect.Target & EffectTargets.Dead) != EffectTargets.None || user.IsAlive)
					{
						// Each candidate gets its own short-lived scope so that the Condition
						// expression sees it as Target.
						var checkContext = context.EnterScope(user, userTeam, user, userTeam, nonTargetTeam);
						// The Stealth flag accepts stealthed units. When none of the team is
						// targetable, stealth is ignored, so a lone stealthed survivor can still
						// be chosen.
						if ((effect.Target & EffectTargets.Stealth) != EffectTargets.None || userTeamTargetCount <= 0 || !user.HasStealth)
						{
							if (SkillExpression.EvaluateBoolean(effect.Condition, true, checkContext))
							{
								applyTargets.Add(user);
							}
						}
						context.LeaveScope(checkContext);
					}
				}

				// Target
				if ((effect.Target & EffectTargets.Target) != EffectTargets.None)
				{
					if ((effect.Target & EffectTargets.Dead) != EffectTargets.None || target.IsAlive)
					{
						var checkContext = context.EnterScope(user, userTeam, target, targetTeam, nonTargetTeam);
						if ((effect.Target & EffectTargets.Stealth) != EffectTargets.None || targetTeamTargetCount <= 0 || !target.HasStealth)
						{
							if (SkillExpression.EvaluateBoolean(effect.Condition, true, checkContext))
							{
								applyTargets.Add(target);
							}
						}
						context.LeaveScope(checkContext);
					}
				}

				// Non-target team
				if ((effect.Target & EffectTargets.NonTargetTeam) != EffectTargets.None)
				{
					for (var targetIndex = 0; targetIndex < nonTargetTeamCount; ++targetIndex)
					{
						var applyTarget = nonTargetTeam[targetIndex];
						// The user is left out here and can enter only through the User flag.
						if (applyTarget != user)
						{
							if ((effect.Target & EffectTargets.Dead) != EffectTargets.None || applyTarget.IsAlive)
							{
								// The candidate's own team is passed as its team and targetTeam as
								// its non-target team, swapping the two for the condition check.
								var checkContext = context.EnterScope(user, userTeam, applyTarget, nonTargetTeam, targetTeam);
								if ((effect.Target & EffectTargets.Stealth) != EffectTargets.None || nonTargetTeamTargetCount <= 0 || !applyTarget.HasStealth)
								{
									if (SkillExpression.EvaluateBoolean(effect.Condition, true, checkContext))
									{
										applyTargets.Add(applyTarget);
									}
								}
								context.LeaveScope(checkContext);
							}
						}
					}
				}

				// Target team
				if ((effect.Target & EffectTargets.TargetTeam) != EffectTargets.None)
				{
					var targetTeamSize = targetTeam.Count;
					for (var targetIndex = 0; targetIndex < targetTeamSize; ++targetIndex)
					{
						var applyTarget = targetTeam[targetIndex];
						// Target and user are excluded because they enter only through the Target
						// and User flags.
						if (applyTarget != target && applyTarget != user)
						{
							if ((effect.Target & EffectTargets.Dead) != EffectTargets.None || applyTarget.IsAlive)
							{
								var checkContext = context.EnterScope(user, userTeam, applyTarget, targetTeam, nonTargetTeam);
								if ((effect.Target & EffectTargets.Stealth) != EffectTargets.None || targetTeamTargetCount <= 0 || !applyTarget.HasStealth)
								{
									if (SkillExpression.EvaluateBoolean(effect.Condition, true, checkContext))
									{
										applyTargets.Add(applyTarget);
									}
								}
								context.LeaveScope(checkContext);
							}
						}
					}
				}

				// Truncate and sort apply targets
				if (applyTargets.Count > 0)
				{
					FixedPoint baseApplyChance = 1;
					var targetsCount = applyTargets.Count;
					// For example, 5 candidates with MaxTargetCount 2 give applyCount 2; a
					// MaxTargetCount of zero or less applies to none.
					var applyCount = targetsCount <= effect.MaxTargetCount ? targetsCount : effect.MaxTargetCount;

					if ((effect.Target & EffectTargets.Random) != EffectTargets.None)
					{
						// Shuffle randomly, or spread the apply chance over all targets in a read-only context
						if (!context.IsReadOnly)
						{
							for (var shuffleIndex = 0; shuffleIndex < targetsCount; shuffleIndex++)
							{
								// Draws targetsCount numbers from the context's generator, so the
								// order follows its sequence.
								var swapIndex = context.RandomInt() % targetsCount;
								if (swapIndex != shuffleIndex)
								{
									var swapTarget = applyTargets[swapIndex];
									applyTargets[swapIndex] = applyTargets[shuffleIndex];
									applyTargets[shuffleIndex] = swapTarget;
								}
							}
						}
						else
						{
							// For example, 2 of 5 gives a chance of 0.4, passed to all 5 targets
							// instead of picking 2.
							baseApplyChance = (FixedPoint)applyCount / (FixedPoint)targetsCount;
							applyCount = targetsCount;
						}
					}
					else if (effect.TargetSortExpression != null)
					{
						// Sort the apply targets
						_sortContext = context.EnterScope(); // use a new context for sorting
						_sortContext.SortExpression = effect.TargetSortExpression;
						// Candidates with equal values keep their gathering order: User, Target,
						// non-target team, then target team.
						applyTargets.StableSort(_evaluateSortExpression);
						context.LeaveScope(_sortContext);
						_sortContext = null;
					}

					for (int targetIndex = 0; targetIndex < applyCount; ++targetIndex)
					{
						var applyTarget = applyTargets[targetIndex];
						// A target on the user's own team gets userTeam as its team and targetTeam
						// as its non-target team.
						var targetIsOwnTeam = userTeam.Contains(applyTarget);
						var applyTargetTeam = targetIsOwnTeam ? userTeam : targetTeam;
						var applyNonTargetTeam = targetIsOwnTeam ? targetTeam : nonTargetTeam;

						// Entered under the marked scope so TriggerHit and TakeDamage can reach it
						// by climbing Parent.
						var applyContext = effectsApplyContext.EnterScope(user, userTeam, applyTarget, applyTargetTeam, applyNonTargetTeam);
						var applyOp = applyContext.ApplySkillEffect(effect, baseApplyChance, TriggerHit, TakeDamage);

						while (applyOp.MoveNext())
							yield return null;

						effectsApplyContext.LeaveScope(applyContext);
					}

					// Cast proxy skill on each user team member
					if (effect.ProxySkill != null)
					{
						var proxyContext = context.EnterScope();

						// proxyIndex walks every user-team member, while targetIndex advances only
						// when a proxy fires and wraps at targetsCount. With 3 targets and 4
						// firing allies, the targets are 0, 1, 2, 0. One scope is reused through
						// Update.
						for (int proxyIndex = 0, targetIndex = 0; proxyIndex < userTeamCount; ++proxyIndex)
						{
							bool targetIsOwnTeam = userTeam.Contains(applyTargets[targetIndex]);
							var applyTargetTeam = targetIsOwnTeam ? userTeam : targetTeam;
							var applyNonTargetTeam = targetIsOwnTeam ? targetTeam : nonTargetTeam;

							proxyContext.Update(userTeam[proxyIndex], userTeam, applyTargets[targetIndex], applyTargetTeam, applyNonTargetTeam);
							// The user itself and dead allies never cast; ProxyCondition is
							// evaluated with the ally as User.
							if (userTeam[proxyIndex] != user && userTeam[proxyIndex].IsAlive && SkillExpression.EvaluateBoolean(effect.ProxyCondition, true, proxyContext))
							{
								// Apply proxy skill
								var applyOp = proxyContext.ApplySkill(effect.ProxySkill, true);
								while (applyOp.MoveNext()) yield return null;

								// Lock-step with targets
								targetIndex++;
								targetIndex %= targetsCount;
							}
						}

						context.LeaveScope(proxyContext);
					}
				}
			}

			// Trigger damage-taken reactions for the targets of this skill

			var damageCount = effectsApplyContext.References.Count;

			// There is one reference per damage callback, so a target hit twice fires
			// OnDamageTaken twice.
			long damagedTargets = effectsApplyContext.TargetsDamaged;

			for (var effectIndex = 0; effectIndex < damageCount; effectIndex++)
			{
				var damageContext = effectsApplyContext.References[effectIndex];
				var targetMask = GetUnitMask(damageContext.Target, damageContext.TargetTeam);

				// Only the target half of the mask is tested, so any reference to a target damaged
				// by this skill fires, even if that particular hit dealt zero.
				if ((damagedTargets & targetMask) != 0L)
				{
					var applyOp = CharacterStats.ApplyOnDamageTaken(damageContext, ContextSkillHasEffect);
					while (applyOp.MoveNext())
						yield return null;
				}
			}

			// This second pass also covers zero-damage hits and starts only after every
			// OnDamageTaken reaction has finished.
			var allTargets = damagedTargets | effectsApplyContext.TargetsNotDamaged;

			for (var effectIndex = 0; effectIndex < damageCount; effectIndex++)
			{
				var damageContext = effectsApplyContext.References[effectIndex];
				var targetMask = GetUnitMask(damageContext.Target, damageContext.TargetTeam);

				if ((allTargets & targetMask) != 0L)
				{
					var applyOp = CharacterStats.ApplyOnAllDamageTaken(damageContext, ContextSkillHasEffect);
					while (applyOp.MoveNext())
						yield return null;
				}
			}

			// Clears _retainParent on this scope only; scopes already entered from it keep their
			// copied value.
			effectsApplyContext.ReleaseRetained(); // stop retaining references
			context.ApplyTargets.Clear();
		}

		/// <summary>
		/// Copies the scalar fields and builds a fresh SkillEffect for each source effect via
		/// CopyFrom, replacing this skill's current effects.
		/// </summary>
		internal void CopyFrom(Skill source)
		{
			Id = source.Id;
			ReplaceId = source.ReplaceId;
			Trigger = source.Trigger;
			EnergyCost = source.EnergyCost;
			Sequence = source.Sequence;
			PrimaryTarget = source.PrimaryTarget;

			Effects.Clear();
			var effectsCount = source.Effects.Count;
			for (var effectIndex = 0; effectIndex < effectsCount; effectIndex++)
			{
				var effect = new SkillEffect();
				effect.CopyFrom(source.Effects[effectIndex]);
				Effects.Add(effect);
			}
		}

		/// <summary>
		/// Determines whether this instance can apply any effect the specified context.
		/// </summary>
		public bool CanApplyAnyEffect(ISkillContext context)
		{
			// A dead user always gives false. Otherwise the result is true at the first effect
			// whose CanApply accepts the context, and false when there are no effects.
			var user = context.User;
			if (user.IsAlive)
			{
				var effectsCount = Effects.Count;
				for (var i = 0; i < effectsCount; ++i)
				{
					var effect = Effects[i];
					if (effect.CanApply(context))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the largest MaxTargetCount value out of all the skill's effects.
		/// </summary>
		public int GetMaxTargetCount()
		{
			var count = Effects.Count;
			// Starting at zero means a skill with no effects, or only non-positive counts, returns
			// 0.
			var maxTargetCount = 0;
			for (var i = 0; i < count; i++)
			{
				var effect = Effects[i];
				if (effect.MaxTargetCount > maxTargetCount)
				{
					maxTargetCount = effect.MaxTargetCount;
				}
			}

			return maxTargetCount;
		}
	}
}
