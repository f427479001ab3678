/*
 * Wraps another ISkillContext and forwards nearly all members to it, while recording every damage
 * applied per target in HitTargets, split by critical attack and critical defence. Contexts come
 * from a static pool: Allocate hands out the next free instance, EnterScope wraps the inner
 * context's new scope in another pooled wrapper that shares the same HitTargets map, and
 * LeaveScope closes the inner scope and returns the wrapper with Release. Skill effects run to
 * completion at once and then raise the static SkillEffectPending flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using UnityEngine;

namespace Pegasus.Combat
{
    public class CombatAttackContext : ISkillContext
    {
        /// <summary>
        /// Holds four Damage values for one target, one for each combination of the two critical
        /// flags, into which matching damage is added; all four are tagged with the sequence passed
        /// to the constructor.
        /// </summary>
        public class HitDamage
        {
            public Damage DamageNaNd = new Damage();
            public Damage DamageCaNd = new Damage
            {
                IsCriticalAttack = true
            };
            public Damage DamageNaCd = new Damage
            {
                IsCriticalDefence = true
            };
            public Damage DamageCaCd = new Damage
            {
                IsCriticalAttack = true,
                IsCriticalDefence = true
            };

            public HitDamage(SkillSequence sequence)
            {
                DamageNaNd.Sequence = sequence;
                DamageCaNd.Sequence = sequence;
                DamageNaCd.Sequence = sequence;
                DamageCaCd.Sequence = sequence;
            }

            /// <summary>
            /// Picks the value whose flags match; for example, a critical attack without critical
            /// defence returns DamageCaNd.
            /// </summary>
            public Damage GetDamage(bool isCriticalAttack, bool isCriticalDefence)
            {
                if (!isCriticalAttack)
                {
                    return isCriticalDefence ? DamageNaCd : DamageNaNd;
                }
                return isCriticalDefence ? DamageCaCd : DamageCaNd;
            }
        }

        private ISkillContext _context;
        /// <summary>
        /// Keyed by the target at the time damage was applied; shared by reference across every
        /// scope entered from the same root context.
        /// </summary>
        public Dictionary<CharacterStats, HitDamage> HitTargets;

        /// <summary>
        /// This is set to true when a skill effect has been applied.
        /// It is not reset here; whoever checks it needs to reset it.
        /// </summary>
        public static bool SkillEffectPending = false;

        public CharacterStats User { get { return _context.User; } }
        public CharacterStats Target { get { return _context.Target; } }
        public List<CharacterStats> UserTeam { get { return _context.UserTeam; } }
        public List<CharacterStats> TargetTeam { get { return _context.TargetTeam; } }
        public List<CharacterStats> NonTargetTeam { get { return _context.NonTargetTeam; } }
        public bool IsReadOnly { get { return _context.IsReadOnly; } }
        public ISkillExpression SortExpression
        {
            get
            {
                return _context.SortExpression;
            }
            set
            {
                _context.SortExpression = value;
            }
        }
        public int ApplyDepth { get { return _context.ApplyDepth; } }
        public List<CharacterStats> ApplyTargets { get { return _context.ApplyTargets; } }
        public long TargetsHit { get { return _context.TargetsHit; } set { _context.TargetsHit = value; } }
        public long TargetsDamaged { get { return _context.TargetsDamaged; } set { _context.TargetsDamaged = value; } }
        public long TargetsNotDamaged { get { return _context.TargetsNotDamaged; } set { _context.TargetsNotDamaged = value; } }
        public bool Mark { get { return _context.Mark; } set { _context.Mark = value; } }

        //Fields used when used at executing context.
        public ISkillContext Parent { get { return _context.Parent; } set { _context.Parent = value; } }
        public ISkill CurrentSkill { get { return _context.CurrentSkill; } set { _context.CurrentSkill = value; } }
        public List<ISkillContext> References { get { return _context.References; } }

        /// <summary>
        /// Entries before s_poolCount are handed out and the rest are free; each instance stores
        /// its own slot in _poolIndex so Release can find it without searching. The pool only
        /// grows.
        /// </summary>
        private static List<CombatAttackContext> s_pool = new List<CombatAttackContext>();
        private static int s_poolCount = 0;

        protected static CombatAttackContext Allocate()
        {
            if (s_poolCount >= s_pool.Count)
            {
                s_pool.Add(new CombatAttackContext() { _poolIndex = s_pool.Count});
            }
            CombatAttackContext instance = s_pool[s_poolCount++];
            return instance;
        }

        public static void Release(CombatAttackContext context)
        {
            // Swaps the released context with the last in-use entry and shrinks the in-use count,
            // keeping in-use entries contiguous. For example, with A, B and C all in use,
            // releasing A moves C to slot 0 and A to slot 2, and the count drops to 2.
            CombatAttackContext last = s_pool[--s_poolCount];
            s_pool[context._poolIndex] = last;
            last._poolIndex = context._poolIndex;
            last = context;
            s_pool[s_poolCount] = last;
            last._poolIndex = s_poolCount;
        }

        private int _poolIndex;

        public bool EnableRetain()
        {
            return _context.EnableRetain();
        }

        public void ReleaseRetained()
        {
            _context.ReleaseRetained();
        }


        public static CombatAttackContext Allocate(ISkillContext context)
        {
            CombatAttackContext result = Allocate();
            result._context = context;
            // A fresh map for a root context; nested scopes reuse it instead.
            result.HitTargets = new Dictionary<CharacterStats, HitDamage>();
            return result;
        }

        protected static CombatAttackContext Allocate(ISkillContext context, Dictionary<CharacterStats, HitDamage> hitTargets)
        {
            CombatAttackContext result = Allocate();
            result._context = context;
            result.HitTargets = hitTargets;
            return result;
        }

        public void Update(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
        {
            _context.Update(user, userTeam, target, targetTeam, nonTargetTeam);
        }

        public FixedPoint Random()
        {
            return _context.Random();
        }

        public int RandomInt()
        {
            return _context.RandomInt();
        }

        public IEnumerator ApplySkill(ISkill skill, bool triggerUseSkill)
        {
            IEnumerator applySkill = _context.ApplySkill(skill, triggerUseSkill);

            // Steps the inner operation and yields null once per step, dropping whatever values it
            // yields.
            while(applySkill.MoveNext())
            {
                yield return null;
            }
        }

        public IEnumerator ApplySkillEffect(SkillEffect effect, FixedPoint baseApplyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
        {
            // The effect runs to completion inside this single call, without yielding between its
            // steps.
            IEnumerator applyOp = CharacterStats.ApplySkillEffect(this, effect, baseApplyChance, onTriggerHit, onDamageApplied);
            while(applyOp.MoveNext())
            {}
            SkillEffectPending = true;
            yield return null;
        }

        public void ApplyStatusEffect(FixedPoint applyChance, StatusEffect effect)
        {
            // No roll is made here; any positive chance applies the effect.
            if (applyChance > 0)
            {
                effect.Apply(this);
            }
        }

        public void UnapplyStatusEffect(StatusEffect effect)
        {
            effect.Unapply(this);
        }

        public IEnumerator ApplyDamage(Damage damage)
        {
            // The first damage to a target creates its four values, using that damage's sequence
            // for all of them.
            if (!HitTargets.ContainsKey(Target))
            {
                HitTargets.Add(Target, new HitDamage(damage.Sequence));
            }
    
            bool critAttack = damage.IsCriticalAttack;
            bool critDefence = damage.IsCriticalDefence;
            
            // Each damage is added to the value matching its own critical flags before being
            // forwarded to the wrapped context.
            HitTargets[Target].GetDamage(critAttack, critDefence).Add(damage);
            
            IEnumerator applyOp = _context.ApplyDamage(damage);
            while (applyOp.MoveNext())
            {
                yield return null;
            }
        }

        public ISkillContext EnterScope()
        {
            // Passing HitTargets makes damage from the nested scope land in the same per-target
            // totals.
            return Allocate(_context.EnterScope(), HitTargets);
        }

        public ISkillContext EnterScope(CharacterStats user, List<CharacterStats> userTeam, CharacterStats target, List<CharacterStats> targetTeam, List<CharacterStats> nonTargetTeam)
        {
            return Allocate(_context.EnterScope(user, userTeam, target, targetTeam, nonTargetTeam), HitTargets);
        }

        public void LeaveScope(ISkillContext scope)
        {
            // The scope must be a wrapper produced by EnterScope; a scope of any other type makes
            // the cast throw. Its inner context is closed first, then the wrapper goes back to the
            // pool.
            CombatAttackContext scopeCombatAttackContext = (CombatAttackContext)scope;
            _context.LeaveScope(scopeCombatAttackContext._context);
            Release(scopeCombatAttackContext);
        }
    }
}
