/*
 * Scores every usable skill and target pair for an AI-controlled unit by simulating the skill on
 * copies of all team stats, then picks one pair from the ranked list. Tuning weights come from
 * content and are parsed into one AiData per AI profile, chosen through the current AI index.
 * SelectSkillAndTarget builds a proxy context whose skill, status-effect and damage callbacks
 * route into the estimate methods. Those methods add weighted changes into the shared
 * _currentScore field, and still apply the effect or damage to the copied stats so that later
 * steps see the changed values. _damageEstimateStatusEffect stores its apply chance in
 * _currentApplyChance, which _damageEstimateDamage then uses to scale damage. The final pick draws
 * against cumulative selection weights over the results sorted by score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;

namespace Pegasus.Model.Combat
{
    public class CombatAI
    {
        /// <summary>
        /// Where an axis reads its input: a fixed number stored in the axis, or a stat read from
        /// the skill user or from the target.
        /// </summary>
        private enum AxisValueType
        {
            Constant,
            UserValue,
            TargetValue,
        }
        
        /// <summary>
        /// One response curve that scales a score: the ratio of a value to a max value, clamped to
        /// 0..1, picks a point between startValue and endValue.
        /// </summary>
        private class Axis
        {
            public FixedPoint startValue;
            public FixedPoint endValue;

            public AxisValueType axisStat;
            /// <summary>
            /// Holds either the constant itself or, for user and target sources, the StatName enum
            /// value stored as a number.
            /// </summary>
            public FixedPoint statValue;

            public AxisValueType axisMaxStat;
            public FixedPoint maxStatValue;
            
            /// <summary>
            /// Parses a descriptor whose first and last characters are dropped and whose body has
            /// four slash-separated parts: start, end, value source and max source. A source
            /// starting with U or T names a user or target StatName after that letter, and anything
            /// else is parsed as a float constant. For example, a body of
            /// 0.5/1.5/UHealth/TMaxHealth reads the user's Health against the target's MaxHealth.
            /// Fewer than four parts, a bad number or an unknown stat name throws.
            /// </summary>
            public Axis(string a)
            {
                var t = a.Substring(1, a.Length - 2);

                var s = t.Split('/');
                this.startValue = (FixedPoint) float.Parse(s[0]);
                this.endValue = (FixedPoint) float.Parse(s[1]);

                if (s[2].StartsWith("U"))
                {
                    axisStat = AxisValueType.UserValue;
                    statValue = (int) (StatName) Enum.Parse(typeof(StatName), s[2].Substring(1));
                }
                else if (s[2].StartsWith("T"))
                {
                    axisStat = AxisValueType.TargetValue;
                    statValue = (int) (StatName) Enum.Parse(typeof(StatName), s[2].Substring(1));
                }
                else
                {
                    axisStat = AxisValueType.Constant;
                    statValue = (FixedPoint) float.Parse(s[2]);
                }

                
                if (s[3].StartsWith("U"))
                {
                    axisMaxStat = AxisValueType.UserValue;
                    maxStatValue = (int) (StatName) Enum.Parse(typeof(StatName), s[3].Substring(1));
                }
                else if (s[3].StartsWith("T"))
                {
                    axisMaxStat = AxisValueType.TargetValue;
                    maxStatValue = (int) (StatName) Enum.Parse(typeof(StatName), s[3].Substring(1));
                }
                else
                {
                    axisMaxStat = AxisValueType.Constant;
                    maxStatValue = (FixedPoint) float.Parse(s[3]);
                }
            }

            /// <summary>
            /// Shows each of the two sources as its type plus either the constant after a space or
            /// the stat name after a dot.
            /// </summary>
            public override string ToString()
            {
                var a = axisStat.ToString() + (axisStat == AxisValueType.Constant ? " " + statValue : "." + (StatName)(int)statValue);
                var m = axisMaxStat.ToString() + (axisMaxStat == AxisValueType.Constant ? " " + maxStatValue : "." + (StatName)(int)maxStatValue);
                
                
                return $"Range[{startValue} - {endValue}] based on {a} / {m}";
            }

            /// <summary>
            /// Returns the constant directly, otherwise the named stat of the context's user or
            /// target converted to FixedPoint.
            /// </summary>
            internal FixedPoint GetAxisValue(ISkillContext context)
            {
                if (axisStat == AxisValueType.Constant)
                    return statValue;

                var sourceCharacter = axisStat == AxisValueType.UserValue ? context.User : context.Target;
                return (FixedPoint) sourceCharacter[(StatName)(int)statValue];
            }

            /// <summary>
            /// Makes the same source choice as GetAxisValue, but a stat source yields that stat's
            /// FinalValue.
            /// </summary>
            internal FixedPoint GetAxisMaxValue(ISkillContext context)
            {
                if (axisMaxStat == AxisValueType.Constant)
                    return maxStatValue;
                
                var sourceCharacter = axisMaxStat == AxisValueType.UserValue ? context.User : context.Target;
                return sourceCharacter[(StatName)(int) maxStatValue].FinalValue;
            }
        }
        
        /// <summary>
        /// Weights for one AI profile converted from AIValues; each weight that has axes is
        /// multiplied by their responses when scored.
        /// </summary>
        private class AiData
        {
            public string Id;
            public int[] Selection;
            public FixedPoint Damage;

            public List<Axis> DamageAxis;
            
            public FixedPoint Healing;
            
            public List<Axis> HealingAxis;
            
            public FixedPoint Buff;
            public FixedPoint Debuff;
            public FixedPoint MultiplierBuff;
            public FixedPoint MultiplierDebuff;
            public FixedPoint Disable;
            public List<Axis> DisableAxis;
            public FixedPoint Taunt;
            public List<Axis> TauntAxis;
            public FixedPoint EnergySaving;
            public List<Axis> EnergySavingAxis;
             
            public AiData(AIValues values)
            {
                Id = values.Id;

                // Turns per-rank weights into running totals so that one random draw can be
                // matched against them; weights 50, 30, 20 become 50, 80, 100, and the last entry
                // bounds the draw.
                var selectionProbabilities = values.GetSelection();
                Selection = new int[selectionProbabilities.Length];
                int s = 0;
                for (int i = 0; i < selectionProbabilities.Length; i++)
                {
                    s += selectionProbabilities[i];
                    Selection[i] = s;
                }
                
                
                // Each descriptor string becomes one Axis; an empty descriptor list leaves the
                // weight unscaled, since the scoring loops multiply by nothing.
                Damage = (FixedPoint) values.Damage;
                DamageAxis = new List<Axis>();
                foreach (var axis in values.GetDamageAxis())
                {
                    DamageAxis.Add(new Axis(axis));
                }
                
                Healing = (FixedPoint) values.Healing;
                HealingAxis = new List<Axis>();
                foreach (var axis in values.GetHealingAxis())
                {
                    HealingAxis.Add(new Axis(axis));
                }
                
                Buff = (FixedPoint) values.Buff;
                Debuff = (FixedPoint) values.DeBuff;
                MultiplierBuff = (FixedPoint) values.MultiplierBuff;
                MultiplierDebuff = (FixedPoint) values.MultiplierDeBuff;
                Disable = (FixedPoint) values.Disable;
                DisableAxis = new List<Axis>();
                Taunt = (FixedPoint) values.Taunt;
                TauntAxis = new List<Axis>();
                foreach (var axis in values.GetEnergySavingAxis())
                {
                    TauntAxis.Add(new Axis(axis));
                }
                
                EnergySaving = (FixedPoint) values.EnergySaving;
                EnergySavingAxis = new List<Axis>();
                foreach (var axis in values.GetEnergySavingAxis())
                {
                    EnergySavingAxis.Add(new Axis(axis));
                }
            }

            public override string ToString()
            {
                return $"AI[{Id}]\n\t\tDamage: {Damage} with {DamageAxis.Count} axises\n\t\tHealing: {Healing} with {HealingAxis.Count} axises\n";
            }
        }

        /// <summary>
        /// Score for one skill index in attacker.Skills used on one unit index in _combat.Units,
        /// kept so that the list can be ranked.
        /// </summary>
        private class SkillUsageResult
        {
            public FixedPoint score;
            public int TargetIndex;
            public int SkillIndex;
        }
        
        

        private CombatModel _combat;
        private IContentManager _contentManager;
        private List<AiData> _aiDatas;

        /// <summary>
        /// Reused across calls and cleared at the start of SelectSkillAndTarget.
        /// </summary>
        private List<SkillUsageResult> _skillResults = new List<SkillUsageResult>();
        
        private bool _shouldOverrideAI;

        /// <summary>
        /// Index into _aiDatas for the profile used in scoring; SetCurrentAiLogic does not
        /// range-check it.
        /// </summary>
        private int _currentAi = 0;

        public int OverriddenTargetIndex = -1;
        public int OverriddenSkillIndex = -1;

        /// <summary>
        /// Scratch copies of all teams, rebuilt for each skill and target pair so that no
        /// simulation sees stats changed by another.
        /// </summary>
        private List<CombatModel.Team> teams = new List<CombatModel.Team>();

        
        /// <summary>
        /// Set by _damageEstimateStatusEffect and read by _damageEstimateDamage; _currentScore is
        /// reset for each pair and accumulated by the estimate callbacks.
        /// </summary>
        FixedPoint _currentApplyChance;
        FixedPoint _currentScore;
        
        /// <summary>
        /// Loads the AIValuesList content and parses its entries in order, so a list position is
        /// the index SetCurrentAiLogic expects.
        /// </summary>
        public CombatAI(CombatModel combat, IContentManager contentManager)
        {
            _combat = combat;
            _contentManager = contentManager;

            var values = _contentManager.GetContent<AIValuesList>("BinaryGed/AIValuesList");

            _aiDatas = new List<AiData>();
            foreach (var value in values)
            {
                var data = new AiData(value);
                _aiDatas.Add(data);
            }
        }

        public bool ShouldOverrideAI => _shouldOverrideAI;

        public void SetShouldOverrideAI(bool val) => _shouldOverrideAI = val;

        public int CurrentAi => _currentAi;

        public void SetCurrentAiLogic(int logic) => _currentAi = logic;
        
        void WriteLine(string s)
        {
        }

        /// <summary>
        /// Skill invoker handed to the proxy context: it runs the skill's own apply enumerator and
        /// yields once per step, so a nested skill advances with the enumerator that drives it.
        /// </summary>
        private IEnumerator _damageEstimateSkill(ISkillContext context, ISkill skill, bool triggerUseSkill)
        {
            var op = skill.Apply(context, triggerUseSkill);
            while (op.MoveNext())
            {
                yield return null;
            }
        }
        
        
        
        
        /// <summary>
        /// Scores a status effect against the copied target stats before applying it. For each stat
        /// entry it applies the entry's operation to a copy of the stat, takes the change in
        /// FinalValue scaled by applyChance, and divides by the old value, or by one when the old
        /// value is zero. For example, old 100, new 80 and chance 0.5 give a delta of -10 and a
        /// deltaPercent of -0.1; on an enemy's Health that adds Damage * 0.1.
        /// </summary>
        private void _damageEstimateStatusEffect(ISkillContext context, FixedPoint applyChance, StatusEffect effect)
        {
            var values = _aiDatas[_currentAi];

            // Kept so that damage from this effect can be scaled by the same chance.
            _currentApplyChance = applyChance;
            
            foreach (var se in effect.Stats.Entries)
            {
                WriteLine($"\t\tEffect {applyChance}% chance for {se.Name} {se.Field} {se.Op} {se.Value}");

                
                var oldValue = context.Target[se.Name].FinalValue;

                // Works on a copy so that the target's stat is changed only once, by effect.Apply
                // below.
                var valuesAfter = new StatValue();
                valuesAfter.CopyFrom(context.Target[se.Name]);
                valuesAfter[se.Field] = CharacterStats.PerformOp(context.Target, se, context.Target[se.Name][se.Field]);
                var newValue = valuesAfter.FinalValue;

                // Gains on allies and losses on enemies score positive, and the sign flips below
                // follow this rule.
                var ownTeam = context.Target.TeamIndex.Value == context.User.TeamIndex.Value;

                var deltaValue = (newValue - oldValue) * applyChance;
                var deltaPercent = oldValue != 0 ? deltaValue / oldValue : deltaValue / 1;

                WriteLine($"\t\t\tOwnTeam: {ownTeam} Est:{newValue} Old:{context.Target[se.Name].FinalValue} Delta: {deltaValue} DeltaP: {deltaPercent}");

                switch (se.Name)
                {
                    case StatName.Health:
                        if (ownTeam)
                        {
                            var s = values.Healing * deltaPercent;

                            _currentScore += s;

                            WriteLine("\t\t\t\tHealth += " + s);
                        }
                        else
                        {
                            var s = values.Damage * -deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tHealth += " + s);
                        }
                        break;
                    case StatName.Energy:
                        break;

                    
                    case StatName.Defence:
                    case StatName.Attack:
                    case StatName.Speed:
                    case StatName.MentalPower:
                    case StatName.MentalDefence:
                    case StatName.CriticalChance:
                    case StatName.CriticalDamage:
                    case StatName.PhysicalEffectsResist:
                    case StatName.MentalEffectResist:
                    case StatName.StunResistance:
                    case StatName.ConfuseResistance:
                    case StatName.BleedResistance:
                        if (ownTeam)
                        {
                            var s = values.Buff * deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tBuff " + se.Name + " += " + s);
                        }
                        else
                        {
                            var s = values.Debuff * -deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tDebuff " + se.Name + " += " + s);
                        }
                        break;
                    
                    // For these durations a rise is bad for the holder, so the signs are the
                    // reverse of the stat cases above.
                    case StatName.DisabledDuration:
                    case StatName.ConfusedDuration:
                        if (ownTeam)
                        {
                            var s = values.Buff * -deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tUnbuff " + se.Name + " += " + s);
                        }
                        else
                        {
                            var s = values.Debuff * deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tDebuff " + se.Name + " += " + s);
                        }
                        break;

                    // Taunt on an ally scores positive and on an enemy negative, with the same
                    // weight both ways.
                    case StatName.TauntDuration:
                        if (ownTeam)
                        {
                            var s = values.Taunt * deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tTaunt " + se.Name + " += " + s);
                        }
                        else
                        {
                            var s = values.Taunt * -deltaPercent;
                            _currentScore += s;
                            
                            WriteLine("\t\t\t\tTaunt " + se.Name + " += " + s);
                        }
                        break;

                    
                    // These stats add nothing to the score, though the effect is still applied
                    // below.
                    case StatName.PhysicalDamageModifier:
                        break;
                    case StatName.MentalDamageModifier:
                        break;
                    case StatName.HealingPowerModifier:
                        break;
                    case StatName.MemoryStatEffectModifier:
                        break;
                    case StatName.CriticalDefenceChance:
                        break;
                    case StatName.CriticalDefenceFactor:
                        break;
                    case StatName.TauntCount:
                        break;
                    case StatName.DisableCount:
                        break;
                    case StatName.DamageOverTime:
                    case StatName.HealOverTime:
                        break;
                    case StatName.StealthDuration:
                        break;
                    case StatName.DisablerDuration:
                        break;

                    case StatName.MaxHealth:
                    case StatName.MaxEnergy:
                    case StatName.EnergyGainPerTurn:
                    case StatName.Role:
                    case StatName.MemoryAmount:
                    case StatName.CurrencyGainModifier:
                    case StatName.SkillDurationModifier:
                    case StatName.PhysicalReflectModifier:
                    case StatName.MentalReflectModifier:
                    case StatName.PhysicalDisableResistModifier:
                    case StatName.MentalDisableResistModifier:
                    case StatName.PhysicalDamageReduction:
                    case StatName.MentalDamageReduction:
                    case StatName.CharacterClass:
                    case StatName.CharacterType:
                    case StatName.TimedMissionTime:
                    case StatName.TimedMissionReward:
                    case StatName.ItemDropChance:
                    case StatName.CharacterId:
                    case StatName.TurnCount:
                    case StatName.LastSkillId:
                    case StatName.InitialEnergy:
                    case StatName.TeamIndex:
                    case StatName.DefenceBase:
                    case StatName.DefenceMultiplier:
                    case StatName.InitiativeRange:
                        break;
                    
                    default:
                        break; 
                }   
            }

            
            // Applies the effect to the proxy stats so that later steps of the skill see the
            // changed values.
            effect.Apply(context);
        
        }

        /// <summary>
        /// Linear interpolation with t clamped to 0..1; a 0.5, b 1.5 and t 0.4 give 0.9, and any t
        /// above 1 gives b.
        /// </summary>
        private FixedPoint Response(FixedPoint a, FixedPoint b, FixedPoint t)
        {
            return a + (b - a)*FixedPoint.Clamp(t, 0, 1);
        }
        
        
        /// <summary>
        /// Scores a damage packet: its three parts are scaled by _currentApplyChance, summed and
        /// divided by the target's MaxHealth. Direct 10, Physical 20 and Mental 0 with chance 0.5
        /// against 300 max health give 0.05.
        /// </summary>
        private void _damageEstimateDamage(ISkillContext context, Damage damage)
        {
            var values = _aiDatas[_currentAi];

            var currentDamage = new Damage();
            currentDamage.CopyFrom(damage);
            currentDamage.Direct *= _currentApplyChance;
            currentDamage.Physical *= _currentApplyChance;
            currentDamage.Mental *= _currentApplyChance;

            FixedPoint damagePercent = (currentDamage.Direct + currentDamage.Physical + currentDamage.Mental) / (FixedPoint)context.Target[StatName.MaxHealth];
            
            
            WriteLine($"\t\tDamageEstimate: {damage} Change: {_currentApplyChance} Total: {currentDamage}");


            // Damage to another team scores with the Damage weight. On the same team the sign is
            // flipped and the Healing weight is used, so with a positive weight negative damage
            // raises the score and harming an ally lowers it.
            if (context.User.TeamIndex.Value != context.Target.TeamIndex.Value)
            {
                var s = values.Damage * damagePercent;
                
                WriteLine("\t\t\t\tDamaging, dmg = " + damagePercent + " s = " + s);

                // Each axis multiplies the score by its response to value divided by max value.
                foreach (var axis in values.DamageAxis)
                {
                    var v = axis.GetAxisValue(context);
                    var mv = axis.GetAxisMaxValue(context);
                    var r = Response(axis.startValue, axis.endValue, v / mv);
                    WriteLine("\t\t\t\t\tDamage axis: " + r +" "+ v+"/"+mv);
                    
                    s *= r;
                }

                _currentScore += s;
                WriteLine("\t\t\t\tDamage += " + s);
            }
            else
            {
                var s = values.Healing * -damagePercent;
                
                WriteLine("\t\t\t\tHealing, dmg = " + (-damagePercent) + " s = " + s);

                foreach (var axis in values.HealingAxis)
                {
                    var v = axis.GetAxisValue(context);
                    var mv = axis.GetAxisMaxValue(context);
                    var r = Response(axis.startValue, axis.endValue, v / mv);
                    WriteLine("\t\t\t\t\tHealing axis: " + r +" "+ v+"/"+mv);
                    
                    s *= r;
                }
                
                _currentScore += s;
                WriteLine("\t\t\t\tHealing += " + s);
            }
            
            // Applies the unscaled damage to the copied stats so that the simulation goes on from
            // the changed state.
            CharacterStats.ApplyDamage(context, damage);
        }
        
        /// <summary>
        /// Returns false with both indices at -1 when the attacker is dead, disabled, a disabler or
        /// has no usable skill, or when no pair could be scored.
        /// </summary>
        public bool SelectSkillAndTarget(CombatModel.Unit attacker, out int targetIndex, out int skillIndex)
        {
            WriteLine($"\nSelectSkillAndTarget for {attacker.Id}, current AI {_aiDatas[_currentAi].Id}");
            
            _skillResults.Clear();
            var values = _aiDatas[_currentAi];
            
            if (!attacker.IsAlive || attacker.Stats.IsDisabled || attacker.Stats.IsDisabler || !_combat.HasUsableSkill(attacker))
            {
                targetIndex = -1;
                skillIndex = -1;
                return false;
            }

            skillIndex = -1;
            targetIndex = -1;

            var attakerSkillsCount = attacker.Skills.Count;
            for (int i = 0; i < attakerSkillsCount; i++)
            {
                var skill = attacker.Skills[i];
                // Only skills triggered by use are candidates.
                if (skill.Trigger != SkillTriggerType.Use)
                    continue;

                var skillName = skill.Id.ToString();

                for (int j = 0; j < _combat.Units.Count; j++)
                {
                    var target = _combat.Units[j];
                    if (_combat.IsSkillUsable(attacker, target, skill))
                    {
                        WriteLine($"\tSkill {skillName} to target Team{target.Team}.{target.Id} is valid.");

                        // Deep-copies every team's stats so that the simulated skill changes
                        // copies only. Each copy's TeamIndex is set to its list position, and the
                        // attacker and target copies are found by reference.
                        teams.Clear();

                        CharacterStats attackerStats = null;
                        CharacterStats targetStats = null;

                        for (int t = 0; t < _combat.Teams.Count; t++)
                        {
                            var cpy = new CombatModel.Team();
                            cpy.Index = _combat.Teams[t].Index;
                            cpy.UnitStats = new List<CharacterStats>();
                            for (int k = 0; k < _combat.Teams[t].UnitStats.Count; k++)
                            {
                                var us = new CharacterStats();
                                us.CopyFrom(_combat.Teams[t].UnitStats[k]);
                                us.TeamIndex.Value = t;
                                cpy.UnitStats.Add(us);

                                if (_combat.Teams[t].UnitStats[k] == target.Stats)
                                {
                                    targetStats = us;
                                }
                                
                                if (_combat.Teams[t].UnitStats[k] == attacker.Stats)
                                {
                                    attackerStats = us;
                                }
                            }
                            teams.Add(cpy);
                        }

                        _currentScore = 0;
                        
                        // When the target is on the attacker's side, the next team in list order
                        // counts as the opposing team; an attacker on team 0 with two teams gets
                        // team 1. Indexing teams by Team assumes it matches the list position.
                        var opposingTeam = attacker.Team != target.Team ? teams[target.Team] : teams[(attacker.Team + 1) % teams.Count];

                        // Routes the skill, status-effect and damage callbacks into the estimate
                        // methods above, so running the skill adds to _currentScore.
                        var proxyContext = ProxyContext.Allocate(
                            new RandomGenerator(() => 65536),
                            new SkillInvoker(_damageEstimateSkill),
                            new StatusEffectApplier(_damageEstimateStatusEffect),
                            new StatusEffectDamageApplier(_damageEstimateDamage),
                            attackerStats, // SkillUser
                            teams[attacker.Team].UnitStats, // SkillUserTeam
                            targetStats,
                            teams[target.Team].UnitStats,
                            opposingTeam.UnitStats,
                            true);

                        
                        var energyCost = skill.EnergyCost;

                        // Energy term: the weight times energy gained per turn minus the skill's
                        // cost, scaled by each energy axis read from the copied stats. A gain of 2
                        // and a cost of 3 with weight 1 give -1 before the axes.
                        var s = values.EnergySaving * ((FixedPoint)attacker.Stats.EnergyGainPerTurn - skill.EnergyCost);
                        foreach (var axis in values.EnergySavingAxis)
                        {
                            s *= Response(axis.startValue, axis.endValue, axis.GetAxisValue(proxyContext) / axis.GetAxisMaxValue(proxyContext));
                        }
                        
                        WriteLine("\t\t\tEnergy score: " + s);

                        _currentScore += s;


                        // Drains the enumerator synchronously so that the skill has fully run
                        // before the score is read.
                        var op = skill.Apply(proxyContext, true);
                        while (op.MoveNext()) {}
                        
                        // Paired with Allocate above and done only after the skill has run.
                        ProxyContext.Release(proxyContext);
                
                        WriteLine("\t\tScore = " + _currentScore);
                
                        var usage = new SkillUsageResult();
                        usage.score = _currentScore;
                        usage.TargetIndex = j;
                        usage.SkillIndex = i;
                        _skillResults.Add(usage);
                    }
                }
            }

            if (_skillResults.Count > 0)
            {
                // Highest score first; the stable sort keeps skill-then-target order among ties.
                _skillResults.StableSort((a, b) => (int)(b.score - a.score));
                
                // Draws against the total of the selection weights.
                var chance = _combat.AiRandom.Next(values.Selection[values.Selection.Length-1]);
                
                                
                // Picks the first rank whose running total reaches the draw; with totals 50, 80,
                // 100 a draw of 60 picks rank 1, the second best. A rank past the results is
                // clamped to the last result.
                int s = 0;
                for (int i = 0; i < values.Selection.Length; i++)
                {
                    if (chance <= values.Selection[i])
                    {
                        s = i;
                        break;
                    }
                }

                s = Math.Min(_skillResults.Count - 1, s);
                
                skillIndex = _skillResults[s].SkillIndex;
                targetIndex = _skillResults[s].TargetIndex;
            }
            
            if (skillIndex != -1 && targetIndex != -1)
                return true;
            
            return false;
        }
    }
}
