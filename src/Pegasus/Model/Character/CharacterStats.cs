/*
 * Holds one combatant's stat values, skill list and active status effects, and runs the stat and
 * status-effect rules used in combat. Stat changes go through Apply and Unapply, which keep a
 * stack of deltas for non-permanent entries so they can be reversed. Status effects are grouped
 * into ActiveStatusEffect records whose instances share an Id or StackingId. These are applied by
 * IEnumerator methods that callers step with MoveNext, often inside a reversed skill context so
 * the target's own reactions run. Both effect lists are pooled: only the first count entries are
 * live, and the rest are reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brivatec.Sdk.Math;
using Newtonsoft.Json;
using Pegasus.Model.Combat;

namespace Pegasus.Model.Character
{
	[Serializable]
	public class CharacterStats
	{
		/// <summary>
		/// Filters over status-effect definitions; the trigger helpers below use them to choose
		/// which until-hit or until-damage effects to remove.
		/// </summary>
		public delegate bool StatusEffectFilter(ISkillContext context, StatusEffect effect);

		private delegate bool SkillFilter(ISkill skill);

		public delegate void TakeDamageCallback(CharacterStats stats, Damage amount);

		public delegate void StatChangedCallback(CharacterStats stats, StatName name, StatField field, FixedPoint oldValue);

		public delegate void ModifySkillCallback(CharacterStats stats, ISkill newSkill);

		// Add something to CopyFrom if you add a new field and want it to be copied.
		public SkillSequence PreferredSequence = SkillSequence.Melee;

		/// <summary>
		/// Not serialized. CopyFrom copies it by building new SkillEntry objects that share the
		/// ISkill references.
		/// </summary>
		[NonSerialized]
		public readonly List<SkillEntry> Skills = new List<SkillEntry>();

		public StatValue Health = new StatValue {Value = 100};
		public StatValue MaxHealth = new StatValue {Value = 100};
		public StatValue Energy = new StatValue {Value = 0};
		public StatValue MaxEnergy = new StatValue {Value = 5};
		public StatValue EnergyGainPerTurn = new StatValue {Value = 1};
		public StatValue Role = new StatValue {Value = 0, MinValue = 0, MaxValue = FixedPoint.MaxValue};
		public StatValue Defence = new StatValue();
		public StatValue Attack = new StatValue();
		/// <summary>
		/// Initiative maps Speed's range of 1 to 6000 onto InitiativeRange.
		/// </summary>
		public StatValue Speed = new StatValue {Value = 1000, MinValue = 1, MaxValue = 6000};
		public StatValue MentalPower = new StatValue();
		public StatValue MentalDefence = new StatValue();
		public StatValue CriticalChance = new StatValue {Value = 0.1f, MinValue = 0};
		public StatValue CriticalDamage = new StatValue {Value = 1.5f, MinValue = 0};
		public StatValue PhysicalEffectsResist = new StatValue {Value = 0, MinValue = 0};
		public StatValue MentalEffectResist = new StatValue {Value = 0, MinValue = 0};
		public StatValue MemoryAmount = new StatValue {Value = 0, MinValue = 0};
		public StatValue DisabledDuration = new StatValue {Value = 0, MinValue = 0};
		public StatValue StealthDuration = new StatValue {Value = 0, MinValue = 0};
		public StatValue ConfusedDuration = new StatValue {Value = 0, MinValue = 0};
		public StatValue TauntDuration = new StatValue {Value = 0, MinValue = 0};
		public StatValue DisablerDuration = new StatValue {Value = 0, MinValue = 0};
		public StatValue CurrencyGainModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue MemoryEffectModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue SkillDurationModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue PhysicalDamageModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue MentalDamageModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue HealingPowerModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue PhysicalReflectModifier = new StatValue {Value = 0, MinValue = 0};
		public StatValue MentalReflectModifier = new StatValue {Value = 0, MinValue = 0};
		public StatValue PhysicalDisableResistModifier = new StatValue {Value = 0, MinValue = 0};
		public StatValue MentalDisableResistModifier = new StatValue {Value = 0, MinValue = 0};
		public StatValue PhysicalDamageReduction = new StatValue {Value = 0, MinValue = 0};
		public StatValue MentalDamageReduction = new StatValue {Value = 0, MinValue = 0};
		public StatValue CharacterClass = new StatValue {Value = 0, MinValue = 0};
		public StatValue CharacterType = new StatValue {Value = 0, MinValue = 0};
		public StatValue TimedMissionTime = new StatValue {Value = 1, MinValue = 0};
		public StatValue TimedMissionReward = new StatValue {Value = 1, MinValue = 0};
		public StatValue ItemDropChance = new StatValue {Value = 1, MinValue = 0};
		public StatValue CharacterId = new StatValue {Value = 0, MinValue = 0};
		public StatValue TurnCount = new StatValue {Value = 0, MinValue = 0};
		public StatValue LastSkillId = new StatValue {Value = 0, MinValue = 0};
		public StatValue MemoryStatEffectModifier = new StatValue {Value = 1, MinValue = 0};
		public StatValue CriticalDefenceChance = new StatValue {Value = 0.1f, MinValue = 0};
		public StatValue CriticalDefenceFactor = new StatValue {Value = 1.5f, MinValue = 0};
		public StatValue InitialEnergy = new StatValue {Value = 0, MinValue = 0};
		public StatValue TeamIndex = new StatValue {Value = 0, MinValue = 0};
		public StatValue DefenceBase = new StatValue {Value = 0, MinValue = 0};
		public StatValue DefenceMultiplier = new StatValue {Value = 0, MinValue = 0};
		public StatValue InitiativeRange = new StatValue {Value = 2, MinValue = 2, MaxValue = 12};
		public StatValue TauntCount = new StatValue {Value = 0, MinValue = 0};
		public StatValue DisableCount = new StatValue {Value = 0, MinValue = 0};
		/// <summary>
		/// These three resistances are limited to -1 to 1 and are subtracted from apply chances in
		/// ActiveStatusEffect.ApplyEffect, so a negative value raises the chance.
		/// </summary>
		public StatValue StunResistance = new StatValue {Value = 0, MinValue = -1, MaxValue = 1};
		public StatValue ConfuseResistance = new StatValue {Value = 0, MinValue = -1, MaxValue = 1};
		public StatValue BleedResistance = new StatValue {Value = 0, MinValue = -1, MaxValue = 1};
		public StatValue DamageOverTime = new StatValue {Value = 0, MinValue = 0};
		public StatValue HealOverTime = new StatValue {Value = 0, MinValue = 0};
		/// <summary>
		/// Every copy made through CopyFrom shares this by reference. The content-based constructor
		/// fills it; the JSON constructor leaves it to the deserializer.
		/// </summary>
		public List<CharacterAlignment> AlignmentBonus;

		/// <summary>
		/// Number of live groups at the front of _activeStatusEffects; entries past it are kept for
		/// reuse by ApplyEffect.
		/// </summary>
		private int _activeStatusEffectsCount;

		private readonly List<ActiveStatusEffect> _activeStatusEffects = new List<ActiveStatusEffect>();
		/// <summary>
		/// Scratch value returned by GetModifiedValue; each call overwrites it.
		/// </summary>
		private StatValue _modifiedValue = new StatValue();
		/// <summary>
		/// _statsCount is the number of live SavedStat records in _statsStack. _dispelCategories is
		/// a bit mask that RefreshDispel rebuilds from the active effects.
		/// </summary>
		private int _statsCount, _dispelCategories;
		private List<SavedStat> _statsStack = new List<SavedStat>();
		/// <summary>
		/// Re-entry guards for the trigger helpers. Each counter is raised while its handler runs,
		/// so effects or skills fired from inside that handler cannot start the same step again for
		/// this character.
		/// </summary>
		public int OnBeingHitDepth;
		public int OnDamageTakenDepth;
		public int OnHittingEnemyDepth;
		public int OnDamageDealtDepth;
		public int ApplyOnAllDamageDealtDepth;
		public int OnApplyUntilAllDamageTakenDepth;
		/// <summary>
		/// Listener lists called synchronously by ApplyDamage, Apply, Unapply, AddSkill,
		/// ReplaceSkill and RemoveSkill. CopyFrom does not copy them.
		/// </summary>
		public readonly List<TakeDamageCallback> OnTakeDamage = new List<TakeDamageCallback>();
		public readonly List<StatChangedCallback> OnApplyStat = new List<StatChangedCallback>();
		public readonly List<StatChangedCallback> OnUnapplyStat = new List<StatChangedCallback>();
		public readonly List<ModifySkillCallback> OnAddOrReplaceSkill = new List<ModifySkillCallback>();
		public readonly List<ModifySkillCallback> OnRemoveSkill = new List<ModifySkillCallback>();

		public CharacterStats(Brivatec.Sdk.IContentManager contentManager)
		{
			this.AlignmentBonus = contentManager.GetContent<CharacterAlignmentList>("BinaryGed/CharacterAlignmentList");
		}
		
		public CharacterStats(CharacterStats source)
		{
			CopyFrom(source);
		}

		[JsonConstructor]
		public CharacterStats()
		{
		}

		/// <summary>
		/// Maps Speed linearly from its range onto InitiativeRange. With the defaults, Speed 1000
		/// gives 2 + 10 * 999 / 5999, about 3.67 before the int cast, and Speed 6000 gives 12.
		/// </summary>
		public int Initiative => (int)(InitiativeRange.MinValue + (InitiativeRange.MaxValue - InitiativeRange.MinValue) * (Speed.FinalValue - Speed.MinValue) / (Speed.MaxValue - Speed.MinValue));
		
		public bool IsAlive => (int)Health.FinalValue > 0;

		public bool HasStealth => (int)StealthDuration.FinalValue > 0;

		public bool IsDisabled => (int)DisabledDuration.FinalValue > 0;

		public bool IsDisabler => (int)DisablerDuration.FinalValue > 0;

		public bool IsTaunted => (int)TauntDuration.FinalValue > 0;

		/// <summary>
		/// Maps a StatName to its field and returns null for names with no case here, so callers
		/// that index without checking can throw on those names.
		/// </summary>
		public StatValue this[StatName name]
		{
			get
			{
				switch (name)
				{
					case StatName.Health: return Health;
					case StatName.MaxHealth: return MaxHealth;
					case StatName.Energy: return Energy;
					case StatName.MaxEnergy: return MaxEnergy;
					case StatName.EnergyGainPerTurn: return EnergyGainPerTurn;
					case StatName.Role: return Role;
					case StatName.Defence: return Defence;
					case StatName.Attack: return Attack;
					case StatName.Speed: return Speed;
					case StatName.MentalPower: return MentalPower;
					case StatName.MentalDefence: return MentalDefence;
					case StatName.CriticalChance: return CriticalChance;
					case StatName.CriticalDamage: return CriticalDamage;
					case StatName.PhysicalEffectsResist: return PhysicalEffectsResist;
					case StatName.MentalEffectResist: return MentalEffectResist;
					case StatName.MemoryAmount: return MemoryAmount;
					case StatName.DisabledDuration: return DisabledDuration;
					case StatName.StealthDuration: return StealthDuration;
					case StatName.ConfusedDuration: return ConfusedDuration;
					case StatName.TauntDuration: return TauntDuration;
					case StatName.DisablerDuration: return DisablerDuration;
					case StatName.CurrencyGainModifier: return CurrencyGainModifier;
					case StatName.SkillDurationModifier: return SkillDurationModifier;
					case StatName.PhysicalDamageModifier: return PhysicalDamageModifier;
					case StatName.MentalDamageModifier: return MentalDamageModifier;
					case StatName.HealingPowerModifier: return HealingPowerModifier;
					case StatName.PhysicalReflectModifier: return PhysicalReflectModifier;
					case StatName.MentalReflectModifier: return MentalReflectModifier;
					case StatName.PhysicalDisableResistModifier: return PhysicalDisableResistModifier;
					case StatName.MentalDisableResistModifier: return MentalDisableResistModifier;
					case StatName.PhysicalDamageReduction: return PhysicalDamageReduction;
					case StatName.MentalDamageReduction: return MentalDamageReduction;
					case StatName.CharacterClass: return CharacterClass;
					case StatName.CharacterType: return CharacterType;
					case StatName.TimedMissionTime: return TimedMissionTime;
					case StatName.TimedMissionReward: return TimedMissionReward;
					case StatName.ItemDropChance: return ItemDropChance;
					case StatName.CharacterId: return CharacterId;
					case StatName.TurnCount: return TurnCount;
					case StatName.LastSkillId: return LastSkillId;
					case StatName.MemoryStatEffectModifier: return MemoryStatEffectModifier;
					case StatName.CriticalDefenceChance: return CriticalDefenceChance;
					case StatName.CriticalDefenceFactor: return CriticalDefenceFactor;
					case StatName.InitialEnergy: return InitialEnergy;
					case StatName.TeamIndex: return TeamIndex;
					case StatName.DefenceBase: return DefenceBase;
					case StatName.DefenceMultiplier: return DefenceMultiplier;
					case StatName.InitiativeRange: return InitiativeRange;
					case StatName.TauntCount: return TauntCount;
					case StatName.DisableCount: return DisableCount;
					case StatName.StunResistance: return StunResistance;
					case StatName.ConfuseResistance: return ConfuseResistance;
					case StatName.BleedResistance: return BleedResistance;
					case StatName.DamageOverTime: return DamageOverTime;
					case StatName.HealOverTime: return HealOverTime;
					default: return null;
				}
			}
		}

		public string GetCharacterIdAsString(Brivatec.Sdk.IContentManager content)
		{
			return CharacterIdToString((int)this[StatName.CharacterId].Value, content);
		}

		/// <summary>
		/// Formats the number to at least four digits (7 becomes "0007") and returns the last id in
		/// the characters table that starts with it, or null when none does.
		/// </summary>
		public static string CharacterIdToString(int id, Brivatec.Sdk.IContentManager content)
		{
			string character_id = id.ToString("0000");
			CharactersList chara_list = content.GetContent<CharactersList>("BinaryGed/CharactersList");

			for (int i = chara_list.Count - 1; i >= 0; i--)
			{
				if (chara_list[i].Id.StartsWith(character_id))
				{
					return chara_list[i].Id;
				}
			}

			return null;
		}

		/// <summary>
		/// Reverses CharacterIdToString by reading the first four characters as a number, so
		/// "0012x" gives 12. Null or empty input and a non-numeric prefix give 0; an id shorter
		/// than four characters makes Substring throw.
		/// </summary>
		public static int CharacterIdToFixedPoint(string id)
		{
			int e = 0;

			if (string.IsNullOrEmpty(id))
			{
				return e;
			}

			int.TryParse(id.Substring(0, 4), out e);

			return e;
		}


		/// <summary>
		/// Uses the same scheme as CharacterIdToString, but matches the four digits at the end of
		/// the skill id.
		/// </summary>
		public static string SkillIdToString(int id, Brivatec.Sdk.IContentManager content)
		{
			string skill_id = id.ToString("0000");
			SkillsList skill_list = content.GetContent<SkillsList>("BinaryGed/SkillsList");

			for (int i = skill_list.Count - 1; i >= 0; i--)
			{
				if (skill_list[i].Id.EndsWith(skill_id))
				{
					return skill_list[i].Id;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads the last four characters as a number. It gives 0 in the same cases, and throws on
		/// ids shorter than four characters, as CharacterIdToFixedPoint does.
		/// </summary>
		public static int SkillIdToInt(string id, Brivatec.Sdk.IContentManager content)
		{
			int e = 0;

			if (string.IsNullOrEmpty(id))
			{
				return e;
			}

			int.TryParse(id.Substring(id.Length - 4, 4), out e);

			return e;
		}

		public int ActiveStatusEffectsCount => _activeStatusEffectsCount;

		public List<ActiveStatusEffect> ActiveStatusEffects => _activeStatusEffects;

		/// <summary>
		/// A limit of zero or less counts as reached, so such effects never stack. Otherwise the
		/// limit is reached only when a matching group exists and already holds that many
		/// instances: a limit of 3 with three instances gives true.
		/// </summary>
		public bool StackingLimitReached(StatusEffect effect)
		{
			if (effect.StackingLimit <= 0)
				return true;

			int index = FindActiveEffect(effect);
			return index != -1 && _activeStatusEffects[index].EffectsCount >= effect.StackingLimit;
		}

		/// <summary>
		/// Builds an independent copy. Skill entries and stat values are copied field by field and
		/// live status groups are rebuilt, while ISkill objects, effect sources and AlignmentBonus
		/// stay shared. The saved-stat stack and listener lists are not copied, so Unapply on the
		/// copy finds no record for entries applied to the source.
		/// </summary>
		public void CopyFrom(CharacterStats source)
		{
			Skills.Clear();
			for (int i = source.Skills.Count, j = 0; j < i; ++j)
			{
				var src = source.Skills[j];
				var dst = new SkillEntry {Skill = src.Skill};
				for (int k = src.ReplacingSkills.Count, l = 0; l < k; ++l)
					dst.ReplacingSkills.Add(src.ReplacingSkills[l]);
				Skills.Add(dst);
			}

			// Walks every StatName from 0 up to End and skips names the indexer maps to null,
			// which relies on StatName values being contiguous.
			for (int i = 0, n = (int)StatName.End; i < n; ++i)
			{
				var dst = this[(StatName) i];
				if (dst != null)
					dst.CopyFrom(source[(StatName) i]);
			}

			_activeStatusEffectsCount = source._activeStatusEffectsCount;
			_activeStatusEffects.Clear();
			// Only live groups are copied, so the copy's pool starts with no spare entries.
			for (int i = 0; i < _activeStatusEffectsCount; ++i)
			{
				var effect = new ActiveStatusEffect();
				effect.CopyFrom(source._activeStatusEffects[i]);
				_activeStatusEffects.Add(effect);
			}

			this.AlignmentBonus = source.AlignmentBonus;

			this.CharacterId.CopyFrom(source.CharacterId);
			this.LastSkillId.CopyFrom(source.LastSkillId);
		}

		/// <summary>
		/// Computes the new value for one field without storing it. Add kinds give old + Value (10
		/// + 5 = 15), Set kinds give Value, and expression kinds evaluate the entry's expression.
		/// Permanent and non-permanent variants compute the same way and differ only in how Apply
		/// records them. Any other operator falls back to Value.
		/// </summary>
		internal static FixedPoint PerformOp(CharacterStats stats, StatListEntry entry, FixedPoint oldValue)
		{
			switch (entry.Op)
			{
				case StatOperator.Add:
				case StatOperator.AddPermanent:
					return oldValue + entry.Value;
				case StatOperator.Set:
				case StatOperator.SetPermanent:
					return entry.Value;
				case StatOperator.Expression:
				case StatOperator.ExpressionPermanent:
					{
						// HACK: setting the value to evaluate against is less than ideal, but the alternatives are worse
						FixedPoint prev = stats[entry.Name][entry.Field];
						// The expression reads the stat through the context, so the field briefly
						// holds oldValue, the value being modified, and is restored before
						// returning.
						stats[entry.Name][entry.Field] = oldValue;

						// The context is allocated for this one evaluation and released straight
						// after it.
						var context = SkillContext.Allocate(null, stats, null, stats, null, null, false);
						FixedPoint result = entry.Expression.Evaluate(context);
						SkillContext.Release(context);
						
						stats[entry.Name][entry.Field] = prev;
						return result;
					}
				case StatOperator.AddExpression:
				case StatOperator.AddExpressionPermanent:
					{
						// HACK: setting the value to evaluate against is less than ideal, but the alternatives are worse
						FixedPoint prev = stats[entry.Name][entry.Field];
						stats[entry.Name][entry.Field] = oldValue;

						var context = SkillContext.Allocate(null, stats, null, stats, null, null, false);
						// Works like Expression, except the evaluated result is added to oldValue
						// instead of replacing it.
						FixedPoint result = oldValue + entry.Expression.Evaluate(context);
						SkillContext.Release(context);

						stats[entry.Name][entry.Field] = prev;
						return result;
					}
				default:
					return entry.Value;
			}
		}

		/// <summary>
		/// Previews an entry without changing this object: the computed field is written into a
		/// scratch copy of the stat. The returned object is reused, so read it before the next
		/// call.
		/// </summary>
		public StatValue GetModifiedValue(StatListEntry entry)
		{
			_modifiedValue.CopyFrom(this[entry.Name]);
			_modifiedValue[entry.Field] = PerformOp(this, entry, this[entry.Name][entry.Field]);
			return _modifiedValue;
		}

		internal static bool IsPermanent(StatOperator op)
		{
			switch (op)
			{
				case StatOperator.AddPermanent:
				case StatOperator.ExpressionPermanent:
				case StatOperator.SetPermanent:
				case StatOperator.AddExpressionPermanent:
					return true;
				default:
					return false;
			}
		}

		internal static bool IsExpression(StatOperator op)
		{
			switch (op)
			{
				case StatOperator.Expression:
				case StatOperator.ExpressionPermanent:
				case StatOperator.AddExpression:
				case StatOperator.AddExpressionPermanent:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Non-permanent entries record newValue - oldValue, so Unapply can later subtract exactly
		/// that delta even if other changes happened in between. Example: Attack 10 with Add 5
		/// saves 5; a later permanent Set to 20 followed by Unapply leaves 15. This overload does
		/// not clamp, but Apply(StatList) does.
		/// </summary>
		public void Apply(StatListEntry entry)
		{
			var stat = this[entry.Name];
			FixedPoint oldValue = stat[entry.Field];
			FixedPoint newValue = PerformOp(this, entry, oldValue);
			if (!IsPermanent(entry.Op))
			{
				// SavedStat objects past _statsCount are reused, and the list grows only when
				// every one is live.
				if (_statsCount >= _statsStack.Count)
					_statsStack.Add(new SavedStat());

				var savedStat = _statsStack[_statsCount++];
				savedStat.Entry = entry;
				savedStat.Value = newValue - oldValue;
			}

			stat[entry.Field] = newValue;
			for (int i = OnApplyStat.Count, j = 0; j < i; ++j)
				OnApplyStat[j](this, entry.Name, entry.Field, oldValue);
		}

		/// <summary>
		/// Finds the record by reference, so the same StatListEntry instance that was applied must
		/// be passed. An entry applied twice needs two calls. An entry with no record changes
		/// nothing and fires no listener.
		/// </summary>
		public void Unapply(StatListEntry entry)
		{
			if (IsPermanent(entry.Op))
				return;

			for (int i = 0; i < _statsCount; ++i)
				if ((object)_statsStack[i].Entry == (object)entry)
				{
					// Swap with the last used value, to keep the stack used continous.
					SavedStat savedStat = _statsStack[i];
					_statsStack[i] = _statsStack[--_statsCount];
					_statsStack[_statsCount] = savedStat;

					var stat = this[entry.Name];
					FixedPoint oldValue = stat[entry.Field];
					// Subtracting the saved delta, instead of restoring the old value, leaves
					// other applied entries on the same field intact.
					stat[entry.Field] -= savedStat.Value;

					for (int j = OnUnapplyStat.Count, k = 0; k < j; ++k)
						OnUnapplyStat[k](this, entry.Name, entry.Field, oldValue);

					return;
				}
		}

		/// <summary>
		/// Keeps Health between 0 and the final MaxHealth, and Energy between 0 and the final
		/// MaxEnergy. For example, Health 130 with MaxHealth 100 becomes 100.
		/// </summary>
		private void ClampFields()
		{
			Health.Value = FixedPoint.Clamp(Health.Value, 0, MaxHealth.FinalValue);
			Energy.Value = FixedPoint.Clamp(Energy.Value, 0, MaxEnergy.FinalValue);
		}

		public void Apply(StatList stats)
		{
			foreach (var entry in stats.Entries)
				Apply(entry);
			ClampFields();
		}

		/// <summary>
		/// Unlike Apply(StatList), no clamping follows.
		/// </summary>
		public void Unapply(StatList stats)
		{
			foreach (var entry in stats.Entries)
				Unapply(entry);
		}

		/// <summary>
		/// Without a source, reports whether any live group's combined stats hold a non-empty entry
		/// for the stat, checking only the first entry with that name in each group. With a source,
		/// reports whether any instance in a group that touches the stat came from that source
		/// while the source is alive.
		/// </summary>
		public bool HasEffectOn(StatName statName, CharacterStats source = null)
		{
			for (int j = 0; j < _activeStatusEffectsCount; ++j)
			{
				var status = _activeStatusEffects[j];
				if (!status.CombinedStats.Contains(statName))
					continue;

				if (source == null)
				{
					foreach (var entry in status.CombinedStats.Entries)
					{
						if (entry.Name == statName)
							return !entry.IsEmpty();
					}
					return false;
				}

				for (int e = 0; e < status.EffectsCount; ++e)
				{
					var effect = status.Effects[e];
					if (source == null || effect.Source == source && effect.Source.IsAlive)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Blocks categories that overlap the dispel mask. A mask of 0b0100 against categories
		/// 0b0110 gives a non-zero AND, so the effect is refused.
		/// </summary>
		public bool CanApplyCategories(int categories)
		{
			return (categories & _dispelCategories) == 0;
		}

		/// <summary>
		/// Swaps the group with the last live one before unapplying it. The caller's index then
		/// holds a different group and must not be advanced. The removed group stays in the list
		/// for reuse.
		/// </summary>
		protected void RemoveEffect(int index, bool handleTriggers, ISkillContext context)
		{
			var entry = _activeStatusEffects[index];
			_activeStatusEffects[index] = _activeStatusEffects[--_activeStatusEffectsCount];
			_activeStatusEffects[_activeStatusEffectsCount] = entry;
			entry.UnapplyAll(context, handleTriggers);
		}

		/// <summary>
		/// Rebuilds the mask as the OR of the DispelCategories of every live instance.
		/// </summary>
		protected void RefreshDispel()
		{
			_dispelCategories = 0;
			for (int i = 0; i < _activeStatusEffectsCount; i++)
			{
				var status = _activeStatusEffects[i];
				for (int j = 0; j < status.EffectsCount; j++)
				{
					_dispelCategories |= status.Effects[j].StatusEffect.DispelCategories;
				}
			}
		}

		/// <summary>
		/// Removes instances whose categories match from each group and, in writable contexts,
		/// drops groups left empty. It then rebuilds the dispel mask from the effects that remain.
		/// </summary>
		public void ApplyDispel(ISkillContext context, int categories)
		{
			if (!context.IsReadOnly)
				_dispelCategories |= categories;

			// The index advances only when nothing was removed, because RemoveEffect moves an
			// unchecked group into slot i.
			for (int i = 0; i < _activeStatusEffectsCount;)
			{
				var entry = _activeStatusEffects[i];
				entry.ApplyDispel(categories, context);
				if (entry.EffectsCount <= 0)
				{
					RemoveEffect(i, false, context);
				}
				else
					i++;
			}

			RefreshDispel();
		}

		public void UnapplyDispel(int categories)
		{
			RefreshDispel();
		}

		/// <summary>
		/// Always works on the context's User, so callers pass a reversed context to act on the
		/// original target.
		/// </summary>
		private static void UnapplyMatchingStatusEffects(ISkillContext context, ActiveStatusEffect.EffectFilter filter)
		{
			for (int i = 0; i < context.User._activeStatusEffectsCount;)
			{
				var entry = context.User._activeStatusEffects[i];
				entry.UnapplyMatching(context, filter);
				if (entry.EffectsCount <= 0)
				{
					context.User.RemoveEffect(i, false, context);
				}
				else
					i++;
			}
		}

		/// <summary>
		/// Reads the skill count once, so skills added while this runs are not visited. Each
		/// matching skill pays its energy cost before it is applied, and each step of the nested
		/// apply is passed up as one yield.
		/// </summary>
		private static IEnumerator ApplyMatchingSkills(ISkillContext context, SkillFilter filter)
		{
			int numSkills = context.User.Skills.Count;
			for (int i = 0; i < numSkills; ++i)
			{
				var skill = context.User.Skills[i].CurrentSkill;
				if (!filter(skill))
					continue;

				skill.ApplyEnergyCost(context.User);
				var applyOp = context.ApplySkill(skill, true);
				while (applyOp.MoveNext())
					yield return null;
			}
		}

		/// <summary>
		/// Runs the hit reactions of both sides. A reversed scope makes the target the user, so its
		/// OnBeingHit skills fire and its ApplyUntilHit effects accepted by effectFilter are
		/// removed. The attacker's ApplyUntilHittingEnemy effects are removed next. The depth
		/// counters stop a reaction that causes another hit from re-entering the same step for that
		/// character.
		/// </summary>
		public static IEnumerator ApplyOnBeingHit(ISkillContext context, StatusEffectFilter effectFilter)
		{
			// When a unit targets itself the non-target team stays the same. Otherwise the
			// reversed scope uses the original target team, which is now the user's own team, as
			// its non-target team.
			List<CharacterStats> reverseNonTargetTeam = context.Target == context.User ? context.NonTargetTeam : context.TargetTeam;
			ISkillContext reverseContext = context.EnterScope(context.Target, context.TargetTeam, context.User, context.UserTeam, reverseNonTargetTeam);

			if (reverseContext.User.OnBeingHitDepth <= 0)
			{
				reverseContext.User.OnBeingHitDepth++;
				IEnumerator applyOp = ApplyMatchingSkills(reverseContext, skill => skill.Trigger == SkillTriggerType.OnBeingHit);
				while (applyOp.MoveNext())
					yield return null;

				UnapplyMatchingStatusEffects(reverseContext, ((applyContext, effect) => 
					effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilHit
					&& effectFilter(applyContext, effect.StatusEffect)));
				reverseContext.User.OnBeingHitDepth--;
			}

			if (context.User.OnHittingEnemyDepth <= 0)
			{
				context.User.OnHittingEnemyDepth++;
				UnapplyMatchingStatusEffects(context, ((applyContext, effect) =>
				   effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilHittingEnemy
				   && effectFilter(applyContext, effect.StatusEffect)));
				context.User.OnHittingEnemyDepth--;
			}

			context.LeaveScope(reverseContext);
		}

		/// <summary>
		/// Removes the attacker's ApplyUntilAllDamageDealt effects, then, in a reversed scope, the
		/// target's ApplyUntilAllDamageTaken effects; no skills fire. It yields once at the end, so
		/// a caller's MoveNext loop sees one step.
		/// </summary>
		public static IEnumerator ApplyOnAllDamageTaken(ISkillContext context, StatusEffectFilter effectFilter)
		{
			if (context.User.ApplyOnAllDamageDealtDepth <= 0)
			{
				context.User.ApplyOnAllDamageDealtDepth++;
				UnapplyMatchingStatusEffects(context, ((applyContext, effect) =>
					effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilAllDamageDealt
					&& effectFilter(applyContext, effect.StatusEffect)));
				context.User.ApplyOnAllDamageDealtDepth--;
			}

			List<CharacterStats> reverseNonTargetTeam = context.Target == context.User 
				? context.NonTargetTeam : context.TargetTeam;
			ISkillContext reverseContext = context.EnterScope(context.Target, context.TargetTeam, context.User,
				context.UserTeam, reverseNonTargetTeam);
			if (reverseContext.User.OnApplyUntilAllDamageTakenDepth <= 0)
			{
				reverseContext.User.OnApplyUntilAllDamageTakenDepth++;
				UnapplyMatchingStatusEffects(reverseContext, ((applyContext, effect) =>
					effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilAllDamageTaken
					&& effectFilter(applyContext, effect.StatusEffect)));
				reverseContext.User.OnApplyUntilAllDamageTakenDepth--;
			}
			context.LeaveScope(reverseContext);
			yield return null;
		}

		/// <summary>
		/// The attacker's ApplyUntilDamageDealt effects are removed first. Then, in a reversed
		/// scope, the target's ApplyUntilDamageTaken effects are removed before its OnDamageTaken
		/// skills fire, so those skills run without them.
		/// </summary>
		public static IEnumerator ApplyOnDamageTaken(ISkillContext context, StatusEffectFilter effectFilter)
		{
			if (context.User.OnDamageDealtDepth <= 0)
			{
				context.User.OnDamageDealtDepth++;
				UnapplyMatchingStatusEffects(context, ((applyContext, effect) =>
					effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilDamageDealt
					&& effectFilter(applyContext, effect.StatusEffect)));
				context.User.OnDamageDealtDepth--;
			}

			List<CharacterStats> reverseNonTargetTeam = context.Target == context.User ? context.NonTargetTeam : context.TargetTeam;
			ISkillContext reverseContext = context.EnterScope(context.Target, context.TargetTeam, context.User, context.UserTeam, reverseNonTargetTeam);

			if (reverseContext.User.OnDamageTakenDepth <= 0)
			{
				reverseContext.User.OnDamageTakenDepth++;
				UnapplyMatchingStatusEffects(reverseContext, ((applyContext, effect) =>
				   effect.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyUntilDamageTaken
				   && effectFilter(applyContext, effect.StatusEffect)));

				IEnumerator applyOp = ApplyMatchingSkills(reverseContext, skill => skill.Trigger == SkillTriggerType.OnDamageTaken);
				while (applyOp.MoveNext())
				{
					yield return null;
				}

				reverseContext.User.OnDamageTakenDepth--;
			}

			context.LeaveScope(reverseContext);
		}

		/// <summary>
		/// Each damage component is cast to int before summing, so Physical 12, Mental 5 and Direct
		/// 3 take 20 health. A negative Direct from proportional healing lowers the sum, and
		/// ClampFields keeps Health at or below MaxHealth. Read-only contexts skip the health
		/// change but still notify OnTakeDamage listeners unless preview is set.
		/// </summary>
		public static void ApplyDamage(ISkillContext context, Damage damage, bool preview = false)
		{
			int sum = (int)damage.Physical + (int)damage.Mental + (int)damage.Direct;
			if (!context.IsReadOnly)
			{
				context.Target.Health.Value -= sum;
				context.Target.ClampFields();
			}

			if (!preview)
			{
				for (int i = context.Target.OnTakeDamage.Count, j = 0; j < i; ++j)
					context.Target.OnTakeDamage[j].Invoke(context.Target, damage);
			}
		}

		/// <summary>
		/// Matches groups by Id when StackingId is 0 and by StackingId otherwise, so different
		/// effects that share a StackingId stack into one group. A limit of zero or less always
		/// gives -1.
		/// </summary>
		private int FindActiveEffect(StatusEffect effect)
		{
			if (effect.StackingLimit <= 0)
				return -1;

			if (effect.StackingId == 0)
			{
				for (int i = 0; i < _activeStatusEffectsCount; i++)
				{
					var status = _activeStatusEffects[i];
					if (status.Id == effect.Id)
							return i;
					}

				return -1;
			}

			for (int i = 0; i < _activeStatusEffectsCount; i++)
			{
				var status = _activeStatusEffects[i];
				if (status.StackingId == effect.StackingId)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Stops when a condition is set and evaluates false. Each status effect not blocked by the
		/// target's dispel mask is applied with the product of both chances, for example 0.8 * 0.5
		/// = 0.4, and with a duration of -1 when the skill effect has none.
		/// </summary>
		public static IEnumerator ApplySkillEffect(ISkillContext context, SkillEffect effect, FixedPoint baseApplyChance, ISkillContextHitDelegate onTriggerHit,
			ISkillContextDamageDelegate onDamageApplied)
		{
			if (effect.Condition != null && !SkillExpression.EvaluateBoolean(effect.Condition, true, context))
				yield break;

			foreach (var statusEffect in effect.ApplyStatusEffects)
			{
				if (!context.Target.CanApplyCategories(statusEffect.Categories))
					continue;

				var applyOp = ActiveStatusEffect.ApplyEffect(context, baseApplyChance * effect.ApplyChance, statusEffect,
					effect.HasDuration ? effect.DurationInTurns : -1, onTriggerHit, onDamageApplied);
				while (applyOp.MoveNext())
					yield return null;
			}

			// A reversed scope then removes every ApplyNoDuration effect on the target, so such
			// effects do not outlast this call.
			var reverseNonTargetTeam = context.Target == context.User ? context.NonTargetTeam : context.TargetTeam;
			var reverseContext = context.EnterScope(context.Target, context.TargetTeam, context.User, context.UserTeam, reverseNonTargetTeam);
			UnapplyMatchingStatusEffects(reverseContext, (c, e) => (e.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyNoDuration));
			context.LeaveScope(reverseContext);
		}

		/// <summary>
		/// Ticks every live group at the start of a turn; with ownTurn false, only the every-turn
		/// effects tick down.
		/// </summary>
		internal void UpdateUnitTurnStart(ISkillContext context, bool ownTurn = true)
		{
			for(int i = 0; i < _activeStatusEffectsCount; ++i)
			{
				var effect = _activeStatusEffects[i];
				effect.UpdateUnitTurnStart(context, ownTurn);
			}
		}

		internal void UpdateUnitTurnEnd(ISkillContext context)
		{
			for (int i = 0; i < _activeStatusEffectsCount; ++i)
			{
				var effect = _activeStatusEffects[i];
				effect.UpdateUnitTurnEnd(context);
			}

			// Remove finished status effects
			for (int i = 0; i < _activeStatusEffectsCount;)
			{
				var effect = _activeStatusEffects[i];
				// Groups whose CombinedDuration is exactly 0 are removed with triggers. The swap
				// in RemoveEffect means i advances only past groups that are kept.
				if (effect.CombinedDuration == 0.0f)
					RemoveEffect(i, true, context);
				else
					++i;
			}
		}

		/// <summary>
		/// Pushes the replacement onto the first entry whose current skill has this id. When none
		/// matches, nothing changes and no listener fires.
		/// </summary>
		internal void ReplaceSkill(int id, ISkill skill)
		{
			for (int i = 0, n = Skills.Count; i < n; ++i)
			{
				var entry = Skills[i];
				if (entry.CurrentSkill.Id == id)
				{
					entry.ReplacingSkills.Add(skill);

					for (int j = 0, o = OnAddOrReplaceSkill.Count; j < o; ++j)
						OnAddOrReplaceSkill[j](this, skill);

					break;
				}
			}
		}

		internal void AddSkill(ISkill skill)
		{
			var entry = new SkillEntry();
			entry.Skill = skill;
			Skills.Add(entry);

			for (int i = 0, n = OnAddOrReplaceSkill.Count; i < n; ++i)
				OnAddOrReplaceSkill[i](this, skill);
		}

		/// <summary>
		/// Matches the current skill by reference. A replaced entry pops its latest replacement,
		/// restoring the one below; an entry with no replacements is removed. OnRemoveSkill
		/// listeners fire even when no entry matched.
		/// </summary>
		internal void RemoveSkill(ISkill skill)
		{
			for (int i = 0, n = Skills.Count; i < n; ++i)
			{
				var entry = Skills[i];
				if (entry.CurrentSkill == skill)
				{
					if (entry.ReplacingSkills.Count > 0)
						entry.ReplacingSkills.RemoveAt(entry.ReplacingSkills.Count - 1);
					else
						Skills.RemoveAt(i);
					break;
				}
			}

			for (int i = 0, n = OnRemoveSkill.Count; i < n; ++i)
				OnRemoveSkill[i](this, skill);
		}

		/// <summary>
		/// A base skill plus a stack of replacements. CurrentSkill is the top of the stack, or the
		/// base skill when the stack is empty.
		/// </summary>
		public class SkillEntry
		{
			public ISkill Skill;
			public readonly List<ISkill> ReplacingSkills = new List<ISkill>();

			internal SkillEntry()
			{
			}

			public ISkill CurrentSkill => ReplacingSkills.Count <= 0 ? Skill : ReplacingSkills[ReplacingSkills.Count - 1];

			internal void CopyFrom(SkillEntry source)
			{
				Skill = source.Skill;
				ReplacingSkills.Clear();
				ReplacingSkills.AddRange(source.ReplacingSkills);
			}
		}

		/// <summary>
		/// One group of stacked instances sharing an Id or StackingId. Effects is pooled, with the
		/// first EffectsCount entries live. CombinedStats and CombinedDamage are running totals
		/// kept in step by add, replace and remove. EffectsIndex is the round-robin cursor for
		/// Replace stacking.
		/// </summary>
		[Serializable]
		public class ActiveStatusEffect
		{
			public delegate bool EffectFilter(ISkillContext context, EffectInstance effect);

			public bool HasDuration;
			public string Id;
			public int StackingId;
			public int EffectsCount;
			public int EffectsIndex;
			public FixedPoint CombinedDuration;
			public readonly List<EffectInstance> Effects = new List<EffectInstance>();
			public Damage CombinedDamage = new Damage();
			public StatList CombinedStats = new StatList();

			/// <summary>
			/// Scratch damage shared by AddEffect, InsertEffect, ReplaceEffect, RemoveEffect and
			/// UpdateUnitTurnStart; each use overwrites it.
			/// </summary>
			private Damage _adjustedDamage = new Damage();

			/// <summary>
			/// RemainingDuration is -1 for instances without a duration. TotalDamage and TotalStats
			/// hold totals taken from the definition and are compared by KeepHighestValues
			/// stacking. Damage, set by AddEffect and InsertEffect, holds the amount after the
			/// attacker's adjustment but before defence.
			/// </summary>
			public class EffectInstance
			{
				public FixedPoint RemainingDuration;
				public StatusEffect StatusEffect;
				[NonSerialized]
				public CharacterStats Source;
				[NonSerialized]
				public List<CharacterStats> SourceTeam;
				[NonSerialized]
				public List<CharacterStats> TargetTeam;
				public Damage Damage = new Damage();

				public FixedPoint TotalDamage = 0;

				public FixedPoint TotalStats = 0;

				public EffectInstance()
				{
				}

				public void CopyFrom(EffectInstance source)
				{
					RemainingDuration = source.RemainingDuration;
					StatusEffect = source.StatusEffect;
					Damage.CopyFrom(source.Damage);
					TotalDamage = source.TotalDamage;
					TotalStats = source.TotalStats;
					Source = source.Source;
					SourceTeam = source.SourceTeam;
					TargetTeam = source.TargetTeam;
				}
			}

			public ActiveStatusEffect()
			{
			}

			/// <summary>
			/// Copies every pooled instance, live or not, then the counts and totals.
			/// </summary>
			public void CopyFrom(ActiveStatusEffect source)
			{
				this.HasDuration = source.HasDuration;
				this.Id = source.Id;
				this.StackingId = source.StackingId;

				Effects.Clear();
				for (int i = source.Effects.Count, j = 0; j < i; ++j)
				{
					var effect = new EffectInstance();
					effect.CopyFrom(source.Effects[j]);
					Effects.Add(effect);
				}

				this.EffectsCount = source.EffectsCount;
				this.EffectsIndex = source.EffectsIndex;
				this.CombinedDuration = source.CombinedDuration;
				this.CombinedDamage.CopyFrom(source.CombinedDamage);
				this.CombinedStats.CopyFrom(source.CombinedStats);
			}

			/// <summary>
			/// Each matching resistance lowers a chance that is strictly between 0 and 1. Chance
			/// 0.6 with BleedResistance 0.2 becomes 0.4, and with -0.3 becomes 0.9. The checks run
			/// in order on the updated chance, so one that drops it to 0 or below skips the rest.
			/// </summary>
			public static IEnumerator ApplyEffect(ISkillContext context, FixedPoint applyChance, StatusEffect effect, int durationInTurns, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
			{
				Damage _directAdjustedDamage = new Damage();

				if (effect.Stats.Contains(StatName.DamageOverTime) && applyChance > 0 && applyChance < 1)
				{
					applyChance -= context.Target.BleedResistance.Value;
				}

				if (effect.Stats.Contains(StatName.ConfusedDuration) && applyChance > 0 && applyChance < 1)
				{
					applyChance -= context.Target.ConfuseResistance.Value;
				}

				if (effect.Stats.Contains(StatName.DisabledDuration) && applyChance > 0 && applyChance < 1)
				{
					applyChance -= context.Target.StunResistance.Value;
				}


				// Direct effects resolve at once and are never stored in a group.
				if (effect.Trigger == StatusEffect.TriggerType.ApplyDirect)
				{
					// A miss is reported as ApplyStatusEffect with chance 0. Read-only contexts
					// and chances of 1 or more never miss.
					if (!context.IsReadOnly && applyChance < 1 && context.Random() > applyChance)
					{
						context.ApplyStatusEffect(0, effect);
						yield return null;
						yield break;
					}

					_directAdjustedDamage.CopyFrom(effect.Damage);
					_directAdjustedDamage.ApplyAttack(context.Random(), context.User, context.Target);

					if (effect.ProportionalHeal != 0)
					{
						// Proportional healing becomes negative direct damage: MaxHealth 200 with
						// ProportionalHeal 0.1 lowers Direct by 20.
						_directAdjustedDamage.Direct -= context.Target.MaxHealth.FinalValue * effect.ProportionalHeal;
					}

					var triggerOp = onTriggerHit(context, applyChance, effect);
					while (triggerOp.MoveNext())
						yield return null;

					context.ApplyStatusEffect(applyChance, effect);

					// When there is damage, defence is applied just before it is dealt, after the
					// hit callback and the effect report.
					if (!_directAdjustedDamage.IsZero())
					{
						_directAdjustedDamage.ApplyDefence(context.Random(), context.Target);
						var damageApplyOp = context.ApplyDamage(_directAdjustedDamage);
						while (damageApplyOp.MoveNext())
							yield return null;

						var applyOp = onDamageApplied(context, applyChance, effect, _directAdjustedDamage);
						while (applyOp.MoveNext())
							yield return null;
					}

					yield return null;
					yield break;
				}

				// Non-direct effects with no stacking room are never stored.
				if (effect.StackingLimit <= 0)
					yield break;

				var rand = context.Random();
				if (!context.IsReadOnly && applyChance < 1 && rand > applyChance)
				{
					context.ApplyStatusEffect(0, effect);
					yield return null;
					yield break;
				}

				// Reuses a pooled group past the live count and resets its instance count; the old
				// EffectInstance objects stay in its pool.
				int index = context.Target.FindActiveEffect(effect);
				if (index == -1)
				{
					if (context.Target._activeStatusEffectsCount >= context.Target._activeStatusEffects.Count)
						context.Target._activeStatusEffects.Add(new ActiveStatusEffect());
					index = context.Target._activeStatusEffectsCount++;
					var newEffect = context.Target._activeStatusEffects[index];
					newEffect.EffectsCount = 0;
					newEffect.Id = effect.Id;
					newEffect.StackingId = effect.StackingId;
				}

				var effectsitem = context.Target._activeStatusEffects[index];
				
				switch (effect.StackingMode)
				{
					// Once the limit is reached, further applications are ignored.
					case StatusEffect.StackingModes.None:
					{
							if (effectsitem.EffectsCount < effect.StackingLimit)
							{
								IEnumerator addOp = effectsitem.AddEffect(context, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
								while (addOp.MoveNext())
								{
									yield return null;
								}
								effectsitem.EffectsIndex = effectsitem.EffectsCount;
							}
							yield return null;
							yield break;
					}
					case StatusEffect.StackingModes.Replace:
					{
						if (effectsitem.EffectsCount >= effect.StackingLimit)
						{
							// Full groups overwrite their instances round-robin: with limit 3 and
							// EffectsIndex 3, the modulo picks 0, then 1 on the next application.
							effectsitem.EffectsIndex %= effectsitem.EffectsCount;
							IEnumerator replaceOp = effectsitem.ReplaceEffect(context, effectsitem.EffectsIndex, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
							while (replaceOp.MoveNext())
							{
								yield return null;
							}
							effectsitem.EffectsIndex++;
						}
						else
						{
							IEnumerator addOp = effectsitem.AddEffect(context, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
							while (addOp.MoveNext())
							{
								yield return null;
							}
							effectsitem.EffectsIndex = effectsitem.EffectsCount;
						}

						yield return null;
							yield break;
					}
					case StatusEffect.StackingModes.KeepLongestDurations:
					{
						for (int i = 0; i < effectsitem.EffectsCount; ++i)
						{
							// Finds the first instance with less remaining duration than the new
							// one. That instance is replaced when the group is full; otherwise the
							// new instance is inserted before it. If no instance is shorter, the
							// new one is added at the end.
							if (durationInTurns > effectsitem.Effects[i].RemainingDuration)
							{
								if (effectsitem.EffectsCount >= effect.StackingLimit)
								{
									IEnumerator replaceOp = effectsitem.ReplaceEffect(context, i, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
									while (replaceOp.MoveNext())
									{
										yield return null;
									}

								}
								else
								{
									IEnumerator insertOp = effectsitem.InsertEffect(context, i, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
									while (insertOp.MoveNext())
									{
										yield return null;
									}
								}

								yield return null;
								yield break;
							}
						}

						{
							IEnumerator addOp = effectsitem.AddEffect(context, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
							while (addOp.MoveNext())
							{
								yield return null;
							}
						}

						effectsitem.EffectsIndex = effectsitem.EffectsCount;
						break;
					}
					case StatusEffect.StackingModes.KeepHighestValues:
					{
						// Compares the new definition's absolute damage and stat totals with each
						// instance's stored totals. The first instance beaten on either total is
						// replaced, or has the new one inserted before it, as in
						// KeepLongestDurations.
						var effectDamage = effect.Damage.AbsoluteTotal;
						var effectStats = effect.Stats.GetAbsoluteTotal(context.Target);
						for (int i = 0; i < effectsitem.EffectsCount; ++i)
						{
							var entry = effectsitem.Effects[i];
							if (effectDamage > entry.TotalDamage || effectStats > entry.TotalStats)
							{
								if (effectsitem.EffectsCount >= effect.StackingLimit)
								{
									IEnumerator replaceOp = effectsitem.ReplaceEffect(context, i, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
									while (replaceOp.MoveNext())
									{
										yield return null;
									}

								}
								else
								{
									IEnumerator insertOp = effectsitem.InsertEffect(context, i, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
									while (insertOp.MoveNext())
									{
										yield return null;
									}
								}

								yield return null;
								yield break;
							}
						}

						{
							IEnumerator addOp = effectsitem.AddEffect(context, effect, durationInTurns, applyChance, onTriggerHit, onDamageApplied);
							while (addOp.MoveNext())
							{
								yield return null;
							}
						}

						effectsitem.EffectsIndex = effectsitem.EffectsCount;
						break;
					}
				}
			}

			public void UnapplyEffect(ISkillContext context, int index, bool handleTriggers)
			{
				if (index < 0 || index >= EffectsCount)
				{
					throw new Exception("Index out of range.");
				}

				RemoveEffect(context, index, handleTriggers);
			}

			/// <summary>
			/// Always removes index 0, because each removal moves the last live instance there.
			/// </summary>
			public void UnapplyAll(ISkillContext context, bool handleTriggers)
			{
				for (; EffectsCount > 0;)
				{
					RemoveEffect(context, 0, handleTriggers);
				}
			}

			/// <summary>
			/// In writable contexts a removal moves the last live instance into slot i, so i stays
			/// to check it. Read-only removals change nothing, so i advances to avoid testing the
			/// same instance again.
			/// </summary>
			public void UnapplyMatching(ISkillContext context, EffectFilter filter)
			{
				for (int i = 0; i < EffectsCount;)
				{
					if (filter(context, Effects[i]))
					{
						RemoveEffect(context, i, false);
						if (context.IsReadOnly)
							i++;
					}
					else
					{
						i++;
					}
				}
			}

			/// <summary>
			/// Removes instances whose categories overlap the dispel bits, using the same index
			/// rule as UnapplyMatching.
			/// </summary>
			public void ApplyDispel(int categories, ISkillContext context)
			{
				for (int i = 0; i < EffectsCount;)
				{
					if ((Effects[i].StatusEffect.Categories & categories) != 0)
					{
						RemoveEffect(context, i, false);
						if (context.IsReadOnly)
							i++;
					}
					else
					{
						i++;
					}
				}
			}

			/// <summary>
			/// Positive durations drop by one on the unit's own turn, or on every turn for
			/// ApplyOncePerEveryTurn. CombinedDuration becomes the largest remaining value.
			/// </summary>
			public void UpdateUnitTurnStart(ISkillContext context, bool ownTurn)
			{
				CombinedDuration = -1;
				for (int i = 0; i < EffectsCount; ++i)
				{
					var instance = Effects[i];
					if (ownTurn || instance.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyOncePerEveryTurn)
					{
						if (instance.RemainingDuration > 0)
							instance.RemainingDuration -= 1;
					}
					CombinedDuration = FixedPoint.Max(CombinedDuration, instance.RemainingDuration);
					// The condition groups as (ownTurn && ApplyOncePerTurn) ||
					// ApplyOncePerEveryTurn. Firing re-reports the effect, adds its stats to
					// CombinedStats again, and deals the stored damage after fresh defence, in a
					// scope where the instance's source is the user.
					if (ownTurn && instance.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyOncePerTurn || instance.StatusEffect.Trigger == StatusEffect.TriggerType.ApplyOncePerEveryTurn)
					{
						context.ApplyStatusEffect(1, instance.StatusEffect);
						if (!context.IsReadOnly)
							CombinedStats.Add(instance.StatusEffect.Stats);
						_adjustedDamage.CopyFrom(instance.Damage);
						_adjustedDamage.ApplyDefence(context.Random(), context.Target);
						var applyContext = context.EnterScope(instance.Source, instance.SourceTeam, context.Target, context.TargetTeam, context.NonTargetTeam);
						var damageOp = applyContext.ApplyDamage(_adjustedDamage);
						// The damage coroutine is run to completion here without yielding, because
						// this method is not a coroutine.
						while (damageOp.MoveNext())
						{ }
						context.LeaveScope(applyContext);
					}
				}
			}

			/// <summary>
			/// Removes instances at exactly 0 with triggers and keeps positive and negative ones.
			/// CombinedDuration becomes the largest positive duration, or -1. Durations 2, 0 and -1
			/// leave two instances and a CombinedDuration of 2.
			/// </summary>
			public void UpdateUnitTurnEnd(ISkillContext context)
			{
				CombinedDuration = -1;
				for (int i = 0; i < EffectsCount;)
				{
					var effect = Effects[i];
					if (effect.RemainingDuration > 0)
					{
						CombinedDuration = FixedPoint.Max(CombinedDuration, effect.RemainingDuration);
						++i;
					}
					else if (effect.RemainingDuration == 0)
					{
						RemoveEffect(context, i, true);
					}
					else
					{
						++i;
					}
				}
			}

			/// <summary>
			/// Takes the largest duration among all live instances, negatives included, or -1 when
			/// none are live.
			/// </summary>
			protected void RecalculateCombinedDuration()
			{
				CombinedDuration = -1;
				for (int i = 0; i < EffectsCount; ++i)
				{
					var effect = Effects[i];
					CombinedDuration = FixedPoint.Max(CombinedDuration, effect.RemainingDuration);
				}
			}

			/// <summary>
			/// Takes the instance out of the running totals, runs its removal trigger, then swaps
			/// it past the live count.
			/// </summary>
			protected void RemoveEffect(ISkillContext context, int index, bool handleTriggers)
			{
				if (index < 0 || index >= EffectsCount)
					throw new Exception("Effect index out of range in UnapplyEffect");

				var effect = Effects[index];
				if (!context.IsReadOnly)
				{
					CombinedDamage.Subtract(effect.Damage);
					CombinedStats.Subtract(effect.StatusEffect.Stats);
				}

				switch (effect.StatusEffect.Trigger)
				{
					case StatusEffect.TriggerType.None:
					case StatusEffect.TriggerType.ApplyDirect:
						break;
					// Expiry effects fire on removal: the effect is reported with chance 1, and
					// its stored damage is dealt after fresh defence.
					case StatusEffect.TriggerType.ApplyOnExpire:
						context.ApplyStatusEffect(1, effect.StatusEffect);
						_adjustedDamage.CopyFrom(effect.Damage);
						_adjustedDamage.ApplyDefence(context.Random(), context.Target);
						var damageOp = context.ApplyDamage(_adjustedDamage);
						while (damageOp.MoveNext())
						{ }
						break;
					default:
						context.UnapplyStatusEffect(effect.StatusEffect);
						break;
				}

				if (!context.IsReadOnly)
				{
					// Swapping keeps the live instances contiguous, and clearing the references
					// stops the pooled instance from holding onto combatants.
					Effects[index] = Effects[--EffectsCount];
					Effects[EffectsCount] = effect;
					effect.StatusEffect = null;
			
					effect.Source = null;
					effect.SourceTeam = null;
					effect.TargetTeam = null;
					RecalculateCombinedDuration();
				}
			}

			/// <summary>
			/// Overwrites an instance in place after unapplying its old status effect, updating its
			/// source, teams, definition, duration and totals.
			/// </summary>
			protected IEnumerator ReplaceEffect(ISkillContext context, int index, StatusEffect statusEffect, FixedPoint durationInTurns, FixedPoint applyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
			{
				if (index < 0 || index >= EffectsCount)
					throw new Exception("Effect index out of range in UnapplyEffect");

				var effect = Effects[index];
				context.UnapplyStatusEffect(effect.StatusEffect);
				if (!context.IsReadOnly)
				{
					CombinedDamage.Subtract(effect.Damage);
					CombinedStats.Subtract(effect.StatusEffect.Stats);

					effect.Source = context.User;
					effect.SourceTeam = context.UserTeam;
					effect.TargetTeam = context.TargetTeam;
					effect.StatusEffect = statusEffect;
					effect.RemainingDuration = durationInTurns;
					effect.TotalDamage = effect.StatusEffect.Damage.AbsoluteTotal;
					effect.TotalStats = effect.StatusEffect.Stats.GetAbsoluteTotal(context.Target);
				}

				// For trigger types other than None and ApplyOnExpire, the method runs only the
				// hit callback and returns. The stat add and ApplyStatusEffect below are therefore
				// reached only by those two types.
				if (statusEffect.Trigger != StatusEffect.TriggerType.None && statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire)
				{
					IEnumerator triggerOp = onTriggerHit(context, applyChance, statusEffect);
					while (triggerOp.MoveNext())
						yield return null;
					yield return null;
					yield break;
				}

				if (!context.IsReadOnly)
					CombinedStats.Add(statusEffect.Stats);

				context.ApplyStatusEffect(applyChance, statusEffect);

				if (statusEffect.Trigger != StatusEffect.TriggerType.None && 
					statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire && 
					!_adjustedDamage.IsZero())
				{
					_adjustedDamage.ApplyDefence(context.Random(), context.Target);
					IEnumerator damageApplyOp = context.ApplyDamage(_adjustedDamage);
					while (damageApplyOp.MoveNext())
						yield return null;
					IEnumerator applyOp = onDamageApplied(context, applyChance, statusEffect, _adjustedDamage);
					while (applyOp.MoveNext())
						yield return null;
					yield return null;
					yield break;
				}

				if (!context.IsReadOnly)
					RecalculateCombinedDuration();
			}

			/// <summary>
			/// Damage is adjusted for the attacker before it is stored, so the instance keeps
			/// damage from before defence and later ticks apply defence fresh.
			/// </summary>
			protected IEnumerator AddEffect(ISkillContext context, StatusEffect statusEffect, FixedPoint durationInTurns, FixedPoint applyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
			{
				_adjustedDamage.CopyFrom(statusEffect.Damage);
				_adjustedDamage.ApplyAttack(context.Random(), context.User, context.Target);

				if (statusEffect.ProportionalHeal != 0)
				{
					_adjustedDamage.Direct -= context.Target.MaxHealth.FinalValue * statusEffect.ProportionalHeal;
				}

				if (!context.IsReadOnly)
				{
					// Takes the next pooled instance and grows the pool only when every instance
					// is live.
					if (EffectsCount >= Effects.Count)
						Effects.Add(new EffectInstance());
					var effect = Effects[EffectsCount++];
					effect.Source = context.User;
					effect.SourceTeam = context.UserTeam;
					effect.TargetTeam = context.TargetTeam;
					effect.Damage.CopyFrom(_adjustedDamage);
					effect.StatusEffect = statusEffect;
					effect.RemainingDuration = durationInTurns;
					effect.TotalDamage = effect.StatusEffect.Damage.AbsoluteTotal;
					effect.TotalStats = effect.StatusEffect.Stats.GetAbsoluteTotal(context.Target);
				}
				if (statusEffect.Trigger != StatusEffect.TriggerType.None && statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire)
				{
					IEnumerator triggerOp = onTriggerHit(context, applyChance, statusEffect);
					while (triggerOp.MoveNext())
						yield return null;
				}

				context.ApplyStatusEffect(applyChance, statusEffect);
				if (!context.IsReadOnly)
					CombinedStats.Add(statusEffect.Stats);
				// ApplyOncePerEveryTurn effects deal no damage here, because they deal it at turn
				// starts; ApplyOnExpire effects deal theirs on removal.
				if (statusEffect.Trigger != StatusEffect.TriggerType.None && 
					statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire && 
					statusEffect.Trigger != StatusEffect.TriggerType.ApplyOncePerEveryTurn && 
					!_adjustedDamage.IsZero())
				{
					_adjustedDamage.ApplyDefence(context.Random(), context.Target);
					IEnumerator damageApplyOp = context.ApplyDamage(_adjustedDamage);
					while (damageApplyOp.MoveNext())
						yield return null;
					IEnumerator applyOp = onDamageApplied(context, applyChance, statusEffect, _adjustedDamage);
					while (applyOp.MoveNext())
						yield return null;
				}

				if (!context.IsReadOnly)
					RecalculateCombinedDuration();
			}

			/// <summary>
			/// Places a new instance at index by shifting the later live instances up one, so the
			/// spare pooled object ends up at index. Example: live [A, B, C] with spare D,
			/// inserting at 1 gives [A, D, B, C], with D filled from the new effect.
			/// </summary>
			protected IEnumerator InsertEffect(ISkillContext context, int index, StatusEffect statusEffect, FixedPoint durationInTurns, FixedPoint applyChance, ISkillContextHitDelegate onTriggerHit, ISkillContextDamageDelegate onDamageApplied)
			{
				_adjustedDamage.CopyFrom(statusEffect.Damage);
				_adjustedDamage.ApplyAttack(context.Random(), context.User, context.Target);

				if (statusEffect.ProportionalHeal != 0)
				{
					_adjustedDamage.Direct -= context.Target.MaxHealth.FinalValue * statusEffect.ProportionalHeal;
				}

				if (!context.IsReadOnly)
				{
					if (EffectsCount >= Effects.Count)
						Effects.Add(new EffectInstance());

					var effect = Effects[EffectsCount];
					++EffectsCount;
					for (int i = EffectsCount - 1; i > index; --i)
						Effects[i] = Effects[i - 1];
					effect.Source = context.User;
					effect.SourceTeam = context.UserTeam;
					effect.TargetTeam = context.TargetTeam;
					effect.Damage.CopyFrom(_adjustedDamage);
					effect.StatusEffect = statusEffect;
					effect.RemainingDuration = durationInTurns;
					effect.TotalDamage = effect.StatusEffect.Damage.AbsoluteTotal;
					effect.TotalStats = effect.StatusEffect.Stats.GetAbsoluteTotal(context.Target);
					Effects[index] = effect;
				}
				if (statusEffect.Trigger != StatusEffect.TriggerType.None && statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire)
				{
					IEnumerator triggerOp = onTriggerHit(context, applyChance, statusEffect);
					while (triggerOp.MoveNext())
						yield return null;
				}

				context.ApplyStatusEffect(applyChance, statusEffect);
				if (!context.IsReadOnly)
					CombinedStats.Add(statusEffect.Stats);
				if (statusEffect.Trigger != StatusEffect.TriggerType.None && 
					statusEffect.Trigger != StatusEffect.TriggerType.ApplyOnExpire && 
					!_adjustedDamage.IsZero())
				{
					_adjustedDamage.ApplyDefence(context.Random(), context.Target);
					IEnumerator damageApplyOp = context.ApplyDamage(_adjustedDamage);
					while (damageApplyOp.MoveNext())
						yield return null;
					IEnumerator applyOp = onDamageApplied(context, applyChance, statusEffect, _adjustedDamage);
					while (applyOp.MoveNext())
						yield return null;
				}

				if (!context.IsReadOnly)
					RecalculateCombinedDuration();
			}
		}

		/// <summary>
		/// Delta that Apply records for one non-permanent entry; Unapply finds it again by
		/// reference.
		/// </summary>
		private class SavedStat
		{
			public StatListEntry Entry;
			public FixedPoint Value;
		}
	}
}
