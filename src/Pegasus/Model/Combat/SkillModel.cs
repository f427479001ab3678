/*
 * Builds a Skill object graph from content tables. LoadSkill finds a skill row, creates the Skill
 * and turns each effect row into a SkillEffect holding one StatusEffect, with stat values scaled
 * by a memory curve multiplier chosen by level and rarity. Proxy skills and status-effect skills
 * are built by recursive LoadSkill calls that share one cache, so a skill reached twice, even
 * through itself, resolves to one instance. Init gives each build a fresh cache, while a static
 * stack of ids in progress caps the nesting depth.
 */
using System;
using System.Collections.Generic;
using Pegasus.Model.Character;
using Brivatec.Sdk;
using Pegasus.Utils;
using Math = Brivatec.Sdk.Math;

namespace Pegasus.Model.Combat {
  public class SkillModel {
    public string Id { get; private set; }
    public Skill Skill { get; private set; }

    /// <summary>
    /// Stack of skill ids being built, shared by every instance; LoadSkill pushes on entry and pops
    /// on exit, whether it returns or throws.
    /// </summary>
    private static readonly List<string> s_LoadingSkills = new List<string>();

    /// <summary>
    /// Returns null for an id with no SkillsList row, the cached instance if the cache already
    /// holds the id, and otherwise a newly built skill.
    /// </summary>
    internal Skill LoadSkill(
      Dictionary<string, Skill> skillCache, 
      string id, 
      IContentManager contentManager,
      int skillLevel = 0,
      int skillRarity = 0) {
      var gedSkill = contentManager.GetContent<SkillsList>("BinaryGed/SkillsList").Find(a => a.Id == id);
      if (gedSkill == null) {
        return null;
      }

      // check for circular reference
      Skill skill;
      // The cache is filled before the effects are built, so a recursive reference to a skill
      // still under construction returns that unfinished instance here instead of recursing again.
      if (skillCache.TryGetValue(id, out skill)) {
        return skill;
      }

      s_LoadingSkills.Add(id);
      try {
      // The id is pushed before this check, so the seventeenth nested load throws, and the message
      // lists the chain ending with that id, joined by " > ".
      if (s_LoadingSkills.Count > 16) {
        var sequence = String.Empty;
        for (int i = 0; i < s_LoadingSkills.Count; ++i) {
          if (sequence.Length > 0) {
            sequence += " > ";
          }
          sequence += s_LoadingSkills[i];
        }
        throw new Exception("Maximum depth exceeded in LoadSkill (likely a skill referring to itself through skill effect). Referring skill sequence: " + sequence);
      }

      skill = new Skill();
      skillCache.Add(id, skill);

      skill.Id = CharacterStats.SkillIdToInt(gedSkill.Id, contentManager);
      skill.ReplaceId = CharacterStats.SkillIdToInt(gedSkill.ReplaceSkillId, contentManager);
      skill.Trigger = (SkillTriggerType)gedSkill.Trigger;
      skill.EnergyCost = gedSkill.EnergyCost;
      skill.Sequence = (SkillSequence)gedSkill.Sequence;
      skill.PrimaryTarget = (PrimaryTargets)gedSkill.PrimaryTarget;

      var effects = gedSkill.GetEffects();
      var effectCount = effects.Length;

      var list = contentManager.GetContent<SkillExpressionsList>("BinaryGed/SkillExpressionsList");

      for (int i = 0; i < effectCount; ++i) {
        var gedEffect = contentManager.GetContent<SkillEffectsList>("BinaryGed/SkillEffectsList").Find(a => a.Id == effects[i]);
        if (gedEffect == null) {
          throw new Exception("SkillEffect not found, skillEffectId: " + effects[i] + ", SkillId: " + id);
        }

        // With no matching row the multiplier stays 1; a row with multiplier 1.5 turns a stat
        // value of 10 into 15.
        var memCurve = contentManager.GetContent<MemoryCurvesList>("BinaryGed/MemoryCurvesList").Find(a => a.Curve == gedEffect.GrowthCurve && a.Level == skillLevel && a.Rarity == skillRarity);
        Math.FixedPoint multiplier = 1;
        if (memCurve != null) {
          multiplier = memCurve.Multiplier;
        }

        var effect = new SkillEffect();
        effect.Target = (EffectTargets)gedEffect.TargetGroups;
        // A count of zero or less means there is no target limit.
        effect.MaxTargetCount = gedEffect.MaxTargetCount > 0 ? gedEffect.MaxTargetCount : int.MaxValue;
        effect.TargetSortExpression = SkillExpression.Load(list, gedEffect.TargetSortExpression);
        // A negative duration means the effect has no duration, though the cast value is still
        // stored.
        effect.HasDuration = gedEffect.Duration >= 0;
        effect.DurationInTurns = (int)gedEffect.Duration;
        effect.ApplyChance = gedEffect.ApplyChance;
        effect.Condition = SkillExpression.Load(list, gedEffect.Condition);
        // Nested loads pass no level or rarity, so proxy and status-effect skills use the defaults
        // of 0.
        effect.ProxySkill = LoadSkill(skillCache, gedEffect.ProxySkillId, contentManager);
        effect.ProxyCondition = SkillExpression.Load(list, gedEffect.ProxyCondition);

        var statusEffect = new StatusEffect();
        statusEffect.Id = gedEffect.Id;
        statusEffect.IconId = gedEffect.IconId;
        statusEffect.Categories = gedEffect.Categories;
        statusEffect.DispelCategories = gedEffect.DispelCategories;
        statusEffect.Damage.Sequence = skill.Sequence;
        statusEffect.Damage.Physical = gedEffect.DamagePhysical;
        statusEffect.Damage.Mental = gedEffect.DamageMental;
        statusEffect.Damage.Direct = gedEffect.DamageDirect;
        statusEffect.ProportionalHeal = gedEffect.ProportionalHeal;
        statusEffect.Trigger = (StatusEffect.TriggerType)gedEffect.Trigger;
        // A stacking limit of 0 is read as unlimited.
        statusEffect.StackingLimit = gedEffect.StackingLimit != 0 ? gedEffect.StackingLimit : Int32.MaxValue;
        statusEffect.StackingId = gedEffect.StackingId;
        statusEffect.StackingMode = (StatusEffect.StackingModes)gedEffect.StackingMode;

        // StatName 0 adds no entry; stat 57 becomes two entries, stats 7 and 11, which share the
        // op, field, value and multiplier.
        if (gedEffect.StatName != 0) {
          if (gedEffect.StatName == 57 /*doubleCriticalAndIncomingCrticial*/) {
            for (int j = 0; j < 2; ++j) {
              var statListEntry = new StatListEntry();
              statListEntry.Name = (StatName)(j == 0 ? 7 /*criticalRate*/ : 11 /*criticalAvoidance*/);
              statListEntry.Op = (StatOperator)gedEffect.Op;
              statListEntry.Field = (StatField)gedEffect.Field;
              statListEntry.Value = gedEffect.Value;
              // For expression operators, Value holds an expression id. The loaded expression is
              // wrapped in a multiply by the multiplier only when the multiplier is not 1, while
              // plain values are scaled directly.
              if (CharacterStats.IsExpression(statListEntry.Op)) {
                statListEntry.Expression = SkillExpression.Load(list, (int)statListEntry.Value);
                if (multiplier != 1) {
                  statListEntry.Expression = SkillExpression.CreateMultiply(SkillExpression.CreateConstant(multiplier), statListEntry.Expression);
                }
              } else {
                statListEntry.Value *= multiplier;
              }
              statusEffect.Stats.Entries.Add(statListEntry);
            }
          } else {
            var statListEntry = new StatListEntry();
            statListEntry.Name = (StatName)gedEffect.StatName;
            statListEntry.Op = (StatOperator)gedEffect.Op;
            statListEntry.Field = (StatField)gedEffect.Field;
            statListEntry.Value = gedEffect.Value;
            if (CharacterStats.IsExpression(statListEntry.Op)) {
              statListEntry.Expression = SkillExpression.Load(list, (int)statListEntry.Value);
              if (multiplier != 1) {
                statListEntry.Expression = SkillExpression.CreateMultiply(SkillExpression.CreateConstant(multiplier), statListEntry.Expression);
              }
            } else {
              statListEntry.Value *= multiplier;
            }
            statusEffect.Stats.Entries.Add(statListEntry);
          }
        }

        // Status-effect skill ids with no SkillsList row load as null and are skipped, whereas a
        // missing effect row throws.
        var status_skills = gedEffect.GetSkills();
        var status_skillsLength = status_skills.Length;
        for (int j = 0; j < status_skillsLength; ++j) {
          var skill2 = LoadSkill(skillCache, status_skills[j], contentManager);
          if (skill2 != null) {
            statusEffect.Skills.Add(skill2);
          }
        }
        effect.ApplyStatusEffects.Add(statusEffect);

        skill.Effects.Add(effect);
      }

      } finally {
        // Pops this skill's id, whether the load finishes or throws.
        s_LoadingSkills.RemoveAt(s_LoadingSkills.Count - 1);
      }
      return skill;
    }

    internal void Init(string id, IContentManager contentManager, int skillLevel = 0, int skillRarity = 0) {
      Id = id;

      // A fresh cache per call means skill instances are shared only within this one skill's
      // graph.
      Skill = LoadSkill(new Dictionary<string, Skill>(), id, contentManager, skillLevel, skillRarity);
    }
  }
}
