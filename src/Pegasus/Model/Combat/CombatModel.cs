/*
 * Runs a turn-based fight between two teams as a deterministic simulation that records every step
 * as a TurnAction in TurnActions and passes each one to registered watchers as it is added.
 * StartEncounter seeds the random sources from the encounter, defines teams, units and skills, and
 * spawns them. SyncAfterCombatReady fires start-of-combat skills and calls AdvanceCombat, which
 * ticks speed-based action clocks and lets the AI act until a player-controlled unit needs input
 * or a wave or the battle ends. PerformPlayerSkill resolves that input, and the battle outcome
 * goes to whichever mission model reference is set. ResumeEncounter followed by repeated RunResume
 * calls rebuilds state by replaying a recorded TurnActions list, pausing at action types the
 * caller must handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Missions;

namespace Pegasus.Model.Combat
{
    public class CombatModel : Brivatec.Sdk.Model
    {
        /// <summary>
        /// Kinds of recorded steps; each TurnAction carries one, and RunResume switches on it to
        /// decide what to replay and where to pause.
        /// </summary>
        [Serializable]
        public enum ActionType
        {
            InitializeCombat,
            SetWave,
            DefineTeam,
            DefineUnit,
            DefineSkill,
            UnitSpawn,
            UnitMoveToCombat,
            UnitSkill,
            PlayerInput,
            AdvanceTurn,
            Victory,
            Defeat,
            WaitForMovingUnits,
            CombatReady,
            TurnStart,
            WaveVictory,
            UnitDespawn,
            ClearTargets,
            AddTarget,
            TurnEnd,
            ChangeTeamControl,
            SetNextAttacker,
            AutoplaySync,
            SetActionClock
        }

        /// <summary>
        /// Receivers of every enqueued action, called synchronously from EnqueueTurnAction in slot
        /// order; registration goes through AddWatcher and RemoveWatcherAt.
        /// </summary>
        public interface IActionWatcher
        {
            void ExecuteTurnAction(TurnAction action);
        }

        /// <summary>
        /// One recorded step. A single flat shape serves every ActionType, so each type fills only
        /// the fields it needs; e.g. SetActionClock stores the unit's clock in UnitLevel. Instances
        /// come from a pool, so unused fields may hold values left from an earlier use.
        /// </summary>
        [Serializable]
        public class TurnAction
        {
            public ActionType Type;
            public int TeamIndex;
            public int UnitIndex;
            public int SkillIndex;
            public int TargetIndex;
            public int WaveIndex;
            public int WaveCount;
            /// <summary>
            /// Seed drawn at InitializeCombat; RunResume does not read it and reseeds from the
            /// encounter instead.
            /// </summary>
            public int Random;
            public bool PlayerControlled;
            public int CharacterId;
            public int SkillId;
            public CharacterStats CharacterStats;
            /// <summary>
            /// Marked NonSerialized and not copied by CopyFrom, so DequeueAction never carries it
            /// over.
            /// </summary>
            [NonSerialized]
            public List<ISkill> Skills;
            public int UnitLevel;
            public int UnitRarity;

            /// <summary>
            /// Copies every field except Skills onto this instance, so DequeueAction hands out a
            /// caller-owned copy that can be changed or reused without touching the recorded log.
            /// </summary>
            internal void CopyFrom(TurnAction source)
            {
                Type = source.Type;
                TeamIndex = source.TeamIndex;
                UnitIndex = source.UnitIndex;
                SkillIndex = source.SkillIndex;
                TargetIndex = source.TargetIndex;
                WaveIndex = source.WaveIndex;
                WaveCount = source.WaveCount;
                Random = source.Random;
                PlayerControlled = source.PlayerControlled;
                CharacterId = source.CharacterId;
                SkillId = source.SkillId;
                CharacterStats = source.CharacterStats;
                UnitLevel = source.UnitLevel;
                UnitRarity = source.UnitRarity;
            }
        }

        /// <summary>
        /// Input for one fight: the player's characters, the enemy waves fought in order, the seed
        /// for the random sources and the modifiers applied in DefineUnits.
        /// </summary>
        [Serializable]
        public class Encounter
        {
            /// <summary>
            /// Truncated to int before seeding, both in StartEncounter and in RunResume, so the
            /// same seed gives the same random sequence on replay.
            /// </summary>
            public long RandomSeed;
            /// <summary>
            /// When set, DefineUnits fills each unit's Energy up to its MaxEnergy.
            /// </summary>
            public bool FullEnergy;
            /// <summary>
            /// DefineUnits multiplies both MaxHealth and Health of each unit by this; e.g. 2 turns
            /// 500 health into 1000. Each DefineUnits call multiplies the current values again.
            /// </summary>
            public int HealthMultiplier = 1;
            public List<CharacterModel> PlayerCharacters = new List<CharacterModel>();
            public List<EnemyWave> EnemyWaves = new List<EnemyWave>();
            /// <summary>
            /// Parallel lists filled by SavePlayerTeamXpAndLevel; entry i belongs to
            /// PlayerCharacters[i].
            /// </summary>
            public List<int> PlayerCharacterXpBeforeBattle = new List<int>();
            public List<int> PlayerCharacterLevelBeforeBattle = new List<int>();

            /// <summary>
            /// Sums, over every enemy in every wave, the XPRewarded of the BattleXPList entry whose
            /// EnemyLevel matches that enemy's level; e.g. enemies at levels 3, 3 and 5 add the
            /// level-3 reward twice and the level-5 reward once. GetXpPerCharacter splits this
            /// total among the player characters.
            /// </summary>
            public int CalculateBattleXP(IContentManager content)
            {
                int num = 0;
                BattleXPList xpList = content.GetContent<BattleXPList>("BinaryGed/BattleXPList");
                
                for (int i = 0; i < EnemyWaves.Count; i++)
                {
                    for (int c = 0; c < EnemyWaves[i].EnemyCharacters.Count; c++)
                    {
                        num += xpList.Find(level => level.EnemyLevel == EnemyWaves[i].EnemyCharacters[c].Progression.Level).XPRewarded;
                    }
                }

                return num;
            }

            /// <summary>
            /// Taken in StartEncounter before any XP is awarded; both lists are cleared first, so
            /// calling it again does not append a second copy.
            /// </summary>
            public void SavePlayerTeamXpAndLevel()
            {
                PlayerCharacterXpBeforeBattle.Clear();
                PlayerCharacterLevelBeforeBattle.Clear();
                for (int i = 0; i < PlayerCharacters.Count; i++)
                {
                    PlayerCharacterXpBeforeBattle.Add(PlayerCharacters[i].Progression.CurrentLevelXP);
                    PlayerCharacterLevelBeforeBattle.Add(PlayerCharacters[i].Progression.Level);
                }
            }

            /// <summary>
            /// Returns the largest wave size, e.g. waves of 3, 5 and 2 enemies give 5; with no
            /// waves it returns 0.
            /// </summary>
            public int MaxSimultaneousEnemies()
            {
                int num = 0;
                for (int i = 0; i < EnemyWaves.Count; i++)
                {
                    if (EnemyWaves[i].EnemyCharacters.Count > num)
                        num = EnemyWaves[i].EnemyCharacters.Count;
                }

                return num;
            }
        }

        /// <summary>
        /// One group of enemies; DefineUnits turns EnemyCharacters into team 1 units when this wave
        /// becomes current.
        /// </summary>
        [Serializable]
        public class EnemyWave
        {
            public List<CharacterModel> EnemyCharacters = new List<CharacterModel>();
        }

        /// <summary>
        /// Combat-time view of one character. Stats is taken from the character model's StatsModel
        /// and also added to Team.UnitStats, and _findUnit finds a unit by comparing this field.
        /// </summary>
        [Serializable]
        public class Unit
        {
            public string Id;
            public string VisualId;
            public int Team;
            /// <summary>
            /// Position within the team's Units list, while Index is the position in the model-wide
            /// Units list that TurnActions refer to.
            /// </summary>
            public int IndexWithinTeam;
            public int Index;
            public int Rarity;
            public int Level;
            public FixedPoint PowerRating;
            public long CharacterModelRefId;
            public CharacterStats Stats;
            /// <summary>
            /// TurnIndex when this unit last started a turn; PerformPlayerSkill lets a skill
            /// through only while this still equals the current TurnIndex.
            /// </summary>
            public int LastTurnIndex;
            /// <summary>
            /// Grows by a speed-based amount on each AdvanceCombat tick; the unit may act once it
            /// reaches _actionClockMax, and ActionTurnStart subtracts that maximum, keeping any
            /// excess, e.g. 1050 with a maximum of 1000 leaves 50.
            /// </summary>
            public int ActionClock;
            public readonly List<ISkill> Skills = new List<ISkill>();

            /// <summary>
            /// Each flag casts the stat's FinalValue to int and tests for a result above zero.
            /// </summary>
            public bool IsAlive => (int)Stats.Health.FinalValue > 0;

            public bool IsConfused => (int)Stats.ConfusedDuration.FinalValue > 0;

            public bool HasStealth => (int)Stats.StealthDuration.FinalValue > 0;

            public bool HasTaunt => (int)Stats.TauntDuration.FinalValue > 0;
        }

        /// <summary>
        /// Team 0 is the player's side and team 1 the enemy side in the flows here: StartEncounter
        /// defines them in that order, and DefineUnits picks player characters for team 0 and wave
        /// enemies for any other index.
        /// </summary>
        [Serializable]
        public class Team
        {
            public bool IsPlayer;
            /// <summary>
            /// Decides whether AdvanceCombat stops for player input or lets the AI pick; changed
            /// through ActionChangeTeamControl.
            /// </summary>
            public bool IsPlayerControlled;
            public int Index;
            public List<Unit> Units = new List<Unit>();
            /// <summary>
            /// Holds the Stats of the unit at the same position in Units; SkillContext receives
            /// these lists as the team rosters.
            /// </summary>
            public List<CharacterStats> UnitStats = new List<CharacterStats>();
            /// <summary>
            /// Recomputed by AdvanceCombat at the start of every tick; true while any unit of the
            /// team is alive.
            /// </summary>
            public bool IsAlive = true;
        }

        /// <summary>
        /// Feeds GenerateRandomValue, the draws used while skills and turn updates resolve. It is
        /// seeded from the InitializeCombat draw, so a replay gets the same numbers in the same
        /// order.
        /// </summary>
        public RandomModel CombatRandom;
        /// <summary>
        /// Seeded straight from the encounter seed; gives the one draw that seeds the other two
        /// sources and the random picks in FindRandomUsableSkill and SelectRandomSkillAndTarget.
        /// </summary>
        public RandomModel InternalRandom;
        /// <summary>
        /// Seeded with the same value as CombatRandom at InitializeCombat.
        /// </summary>
        public RandomModel AiRandom;

        /// <summary>
        /// Rebuilt by StartEncounter and ResumeEncounter; AdvanceCombat asks it for moves of
        /// non-player-controlled teams and confused units.
        /// </summary>
        [NonSerialized]
        public CombatAI CombatAI;

        public List<Team> Teams = new List<Team>();
        public List<Unit> Units = new List<Unit>();
        /// <summary>
        /// Log of every step of the fight in order; RunResume replays it and DequeueAction reads it
        /// by index.
        /// </summary>
        public List<TurnAction> TurnActions = new List<TurnAction>();
        public string MissionId;
        public long MissionRefId;
        /// <summary>
        /// Number of usable entries at the front of _turnActionsPool; slots at or past this count
        /// are stale and get overwritten by RecycleTurnAction.
        /// </summary>
        private int _turnActionsPoolCount;
        private List<TurnAction> _turnActionsPool = new List<TurnAction>();
        public int TurnIndex;
        public int CurrentWave;
        /// <summary>
        /// Loaded from config in StartEncounter and ResumeEncounter: the clock a unit must reach to
        /// act and the amount spent when it starts a turn. _actionClockTurn scales Speed into clock
        /// gain per tick.
        /// </summary>
        private int _actionClockMax;
        private int _actionClockTurn;
        /// <summary>
        /// Read by AdvanceCombat, DefineUnits and RunResume, so it must be set before any of them
        /// runs.
        /// </summary>
        public Encounter CurrentEncounter;
        /// <summary>
        /// Index into Units of the unit waiting for player input, or -1 when none; set by
        /// AdvanceCombat just before it returns for input.
        /// </summary>
        public int CurrentPlayerUnit = -1;
        /// <summary>
        /// Each of these refs that is non-null receives the battle result in CompleteCombat.
        /// </summary>
        public ModelRef<CaseProgressionModel> CaseProgression;
        public ModelRef<DailyDungeonModel> DailyDungeonModel;
        public ModelRef<SoloClueModel> SoloClueModel;
        public ModelRef<SoloClueMission> SoloClueMission;
        public ModelRef<FTUEBattlesModel> FTUEBattlesModel;
        /// <summary>
        /// Passed to FTUEBattlesModel when the battle completes.
        /// </summary>
        public List<FTUEBattles> FTUEBattle;
        /// <summary>
        /// Slots may hold null after RemoveWatcherAt; the index AddWatcher returns is the handle
        /// used to remove that watcher later.
        /// </summary>
        private List<IActionWatcher> _watchers = new List<IActionWatcher>(8);
        /// <summary>
        /// Count of null slots in _watchers, letting AddWatcher skip its scan when none are free.
        /// </summary>
        private int _watchersFreeCount;
        internal Damage _damagePerTurn = new Damage();
        /// <summary>
        /// Position in TurnActions where the next RunResume call starts; -1 until ResumeEncounter
        /// sets it to 0. CurrentResumeReturnIndex holds the index RunResume last returned.
        /// </summary>
        public int CurrentResumeIndex = -1;
        public int CurrentResumeReturnIndex = -1;

        /// <summary>
        /// Takes the top pooled action when one is free, else allocates. Only Type is reset, so a
        /// reused action keeps every other field from its last use, and callers must set each field
        /// their action type needs.
        /// </summary>
        internal TurnAction CreateTurnAction(ActionType type)
        {
            if (_turnActionsPoolCount > 0)
            {
                TurnAction action = _turnActionsPool[--_turnActionsPoolCount];
                action.Type = type;
                return action;
            }
            return new TurnAction
            {
                Type = type
            };
        }

        /// <summary>
        /// Pushes the action back on the pool, overwriting a stale slot when one exists; e.g. with
        /// three slots and a count of 1, it writes slot 1 and raises the count to 2. Without stale
        /// slots it appends.
        /// </summary>
        internal void RecycleTurnAction(TurnAction action)
        {
            if (_turnActionsPoolCount < _turnActionsPool.Count)
            {
                _turnActionsPool[_turnActionsPoolCount++] = action;
            }
            else
            {
                _turnActionsPool.Add(action);
                ++_turnActionsPoolCount;
            }
        }

        /// <summary>
        /// Fills the first null slot when the free count says one exists, else appends; returns the
        /// slot index so the caller can later pass it to RemoveWatcherAt.
        /// </summary>
        internal int AddWatcher(IActionWatcher watcher)
        {
            int count = _watchers.Count;
            if (_watchersFreeCount > 0)
            {
                for (int index = 0; index < count; ++index)
                {
                    if (_watchers[index] == null)
                    {
                        _watchers[index] = watcher;
                        --_watchersFreeCount;
                        return index;
                    }
                }
            }
            _watchers.Add(watcher);
            return count;
        }

        /// <summary>
        /// Nulls the slot and counts it as free so AddWatcher can refill it, while other watchers
        /// keep their indices.
        /// </summary>
        internal void RemoveWatcherAt(int index)
        {
            _watchers[index] = null;
            if (index < _watchers.Count)
            {
                ++_watchersFreeCount;
            }
            else
            {
                _watchers.RemoveAt(index);
            }
        }

        /// <summary>
        /// Appends to the log before notifying, so a watcher that reads TurnActions during the call
        /// already sees this action. Watchers run synchronously in slot order and null slots are
        /// skipped.
        /// </summary>
        internal void EnqueueTurnAction(TurnAction action)
        {
            TurnActions.Add(action);
            for (int index = 0; index < _watchers.Count; ++index)
            {
                if (_watchers[index] != null)
                {
                    _watchers[index].ExecuteTurnAction(action);
                }
            }
        }

        /// <summary>
        /// Order matters for replay: one draw from InternalRandom is recorded in the action and
        /// seeds both CombatRandom and AiRandom, and RunResume repeats the same seed-then-draw to
        /// rebuild CombatRandom.
        /// </summary>
        internal void ActionInitializeCombat(int randomSeed)
        {
            InternalRandom = new RandomModel(randomSeed);
            TurnAction action = CreateTurnAction(ActionType.InitializeCombat);
            action.Random = InternalRandom.Next(int.MaxValue);
            EnqueueTurnAction(action);
            CombatRandom = new RandomModel(action.Random);
            AiRandom = new RandomModel(action.Random);
        }

        internal void ActionSetWave(int waveIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.SetWave);
            action.WaveIndex = waveIndex;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// The action is enqueued before the flag changes, so watchers see the old
        /// IsPlayerControlled value while handling it.
        /// </summary>
        internal void ActionChangeTeamControl(int teamIndex, bool playerControlled)
        {
            TurnAction action = CreateTurnAction(ActionType.ChangeTeamControl);
            action.TeamIndex = teamIndex;
            action.PlayerControlled = playerControlled;
            EnqueueTurnAction(action);
            Teams[teamIndex].IsPlayerControlled = playerControlled;
        }

        /// <summary>
        /// The new team's index is the current Teams count, so teams must be defined in index
        /// order; StartEncounter defines the player team first.
        /// </summary>
        internal void ActionDefineTeam(bool isPlayer)
        {
            TurnAction action = CreateTurnAction(ActionType.DefineTeam);
            action.PlayerControlled = isPlayer;
            EnqueueTurnAction(action);
            Teams.Add(new Team
            {
                Index = Teams.Count,
                IsPlayer = isPlayer,
                IsPlayerControlled = action.PlayerControlled
            });
        }

        /// <summary>
        /// Reads the unit from Teams[teamIndex].Units[unitIndex], so the unit must already be in
        /// its team; DefineUnits adds it before calling this.
        /// </summary>
        internal void ActionDefineUnit(int teamIndex, int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.DefineUnit);
            action.TeamIndex = teamIndex;
            action.UnitIndex = unitIndex;
            action.CharacterId = (int)Teams[teamIndex].Units[unitIndex].Stats.CharacterId.FinalValue;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// unitIndex is the model-wide Units index, unlike ActionDefineUnit, which takes the index
        /// within the team.
        /// </summary>
        internal void ActionDefineSkill(int unitIndex, int skillIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.DefineSkill);
            action.UnitIndex = unitIndex;
            action.SkillIndex = skillIndex;
            action.SkillId = Units[unitIndex].Skills[skillIndex].Id;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// The action carries a new CharacterStats built from the unit's current stats, plus its
        /// level and rarity, for the spawn step.
        /// </summary>
        internal void ActionSpawnUnit(int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.UnitSpawn);
            action.UnitIndex = unitIndex;
            action.CharacterStats = new CharacterStats(Units[unitIndex].Stats);
            action.UnitLevel = Units[unitIndex].Level;
            action.UnitRarity = Units[unitIndex].Rarity;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// Only records the step; ClearUnits does the removal from Units and the team.
        /// </summary>
        internal void ActionDespawnUnit(int teamIndex, int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.UnitDespawn);
            action.UnitIndex = unitIndex;
            action.TeamIndex = teamIndex;
            EnqueueTurnAction(action);
        }

        internal void ActionMoveUnitToCombat(int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.UnitMoveToCombat);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// Passed as a delegate to RandomGenerator, so every number a skill or turn update draws
        /// advances CombatRandom in order.
        /// </summary>
        internal int GenerateRandomValue()
        {
            return CombatRandom.GetRandomInRange(0, 65536);
        }

        /// <summary>
        /// Compares each unit's Stats with the given stats and returns null when none matches.
        /// </summary>
        private Unit _findUnit(CharacterStats stats)
        {
            for (int index = Units.Count, i = 0; i < index; i++)
            {
                if (Units[i].Stats == stats)
                    return Units[i];
            }
            return null;
        }

        /// <summary>
        /// Throws when no unit holds the stats, because the null result of _findUnit is
        /// dereferenced.
        /// </summary>
        private Team _findTeam(CharacterStats stats)
        {
            return Teams[_findUnit(stats).Team];
        }

        /// <summary>
        /// Builds the context rosters from the user's team, the target's team and the team after
        /// the target's in index order; with two teams that is the target's other side, e.g. a
        /// target in team 1 gives (1 + 1) % 2 = 0. Each context allocated here is paired with a
        /// release in this class.
        /// </summary>
        private SkillContext AllocateContext(RandomGenerator random, CharacterStats user, CharacterStats target, bool isReadOnly)
        {
            Team team = _findTeam(user);
            Team targetTeam = _findTeam(target);
            Team opposingTeam = Teams[(_findUnit(target).Team + 1) % Teams.Count];
            return SkillContext.Allocate(random, user, team.UnitStats, target, targetTeam.UnitStats, opposingTeam.UnitStats, isReadOnly);
        }

        private void ReleaseContext(SkillContext context)
        {
            SkillContext.Release(context);
        }

        /// <summary>
        /// Charges energy first and does nothing, not even logging, when ApplyEnergyCost reports
        /// the cost was not paid. Otherwise the UnitSkill action is logged before the effects
        /// resolve, so it precedes anything logged while they run, and the enumerator is drained so
        /// the whole skill resolves inside this call.
        /// </summary>
        internal void ActionUseSkill(int unitIndex, int targetIndex, int skillIndex, bool playerControlled)
        {
            Unit unit = Units[unitIndex];
            if (unit.Skills[skillIndex].ApplyEnergyCost(Units[unitIndex].Stats))
            {
                TurnAction action = CreateTurnAction(ActionType.UnitSkill);
                action.UnitIndex = unitIndex;
                action.SkillIndex = skillIndex;
                action.TargetIndex = targetIndex;
                action.PlayerControlled = playerControlled;
                EnqueueTurnAction(action);
                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), Units[unitIndex].Stats, Units[targetIndex].Stats, false);
                IEnumerator enumerator = context.ApplySkill(unit.Skills[skillIndex], true);
                while (enumerator.MoveNext())
                {
                }
                ReleaseContext(context);
            }
        }

        internal void ActionClearTargets(int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.ClearTargets);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
        }

        internal void ActionAddTarget(int unitIndex, int skillIndex, int targetIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.AddTarget);
            action.UnitIndex = unitIndex;
            action.SkillIndex = skillIndex;
            action.TargetIndex = targetIndex;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// Only records the step; AdvanceCombat returns right after it, and PerformPlayerSkill
        /// carries on once the player picks.
        /// </summary>
        internal void ActionPlayerInput(int unitIndex, ModelCommandContext context)
        {
            TurnAction action = CreateTurnAction(ActionType.PlayerInput);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// One SetActionClock per unit, with the current clock carried in UnitLevel, so watchers
        /// see every unit's clock.
        /// </summary>
        internal void ActionSetActionClocks()
        {
            for (int index = 0; index < Units.Count; index++)
            {
                TurnAction action = CreateTurnAction(ActionType.SetActionClock);
                action.UnitIndex = index;
                action.UnitLevel = Units[index].ActionClock;
                EnqueueTurnAction(action);
            }
        }

        /// <summary>
        /// Logs first, then for a living unit adds per-turn energy capped at MaxEnergy (80 plus 30
        /// with a cap of 100 gives 100), stamps LastTurnIndex, spends _actionClockMax from its
        /// clock and runs its turn-start update with the acting flag set. Every other living unit
        /// then gets the update with the flag cleared. Each update draws from CombatRandom through
        /// its own context.
        /// </summary>
        internal void ActionTurnStart(int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.TurnStart);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
            Unit unit = Units[unitIndex];
            if (unit.IsAlive)
            {
                unit.Stats.Energy.Value = FixedPoint.Min(unit.Stats.Energy.Value + unit.Stats.EnergyGainPerTurn.FinalValue, unit.Stats.MaxEnergy.FinalValue);
                unit.LastTurnIndex = TurnIndex;
                unit.ActionClock -= _actionClockMax;
                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), unit.Stats, unit.Stats, false);
                unit.Stats.UpdateUnitTurnStart(context, true);
                ReleaseContext(context);
            }
            for (int index = 0; index < Units.Count; index++)
            {
                if (Units[index].IsAlive && index != unitIndex)
                {
                    unit = Units[index];
                    SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), unit.Stats, unit.Stats, false);
                    unit.Stats.UpdateUnitTurnStart(context, false);
                    ReleaseContext(context);
                }
            }
        }

        /// <summary>
        /// Runs the turn-end update for the acting unit, then for each other living unit, then
        /// recounts taunt and disable for every unit. Only a living acting unit has its TurnCount
        /// raised.
        /// </summary>
        internal void ActionTurnEnd(int unitIndex)
        {
            TurnAction action = CreateTurnAction(ActionType.TurnEnd);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
            Unit unit = Units[unitIndex];
            if (unit.IsAlive)
            {
                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), unit.Stats, unit.Stats, false);
                unit.Stats.UpdateUnitTurnEnd(context);
                ReleaseContext(context);
                unit.Stats.TurnCount.Value += 1d;
            }
            int length = Units.Count;
            for (int index = 0; index < length; ++index)
            {
                Unit otherUnit = Units[index];
                if (otherUnit.IsAlive && otherUnit != unit)
                {
                    SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), otherUnit.Stats, otherUnit.Stats, false);
                    otherUnit.Stats.UpdateUnitTurnEnd(context);
                    ReleaseContext(context);
                }
            }
            // Runs after all updates so the counts reflect effects that ended during this turn
            // end. TauntCount is 1 when the unit has a taunt effect, else 0; DisableCount counts
            // the other units holding a disabled-duration effect on it, e.g. two foes disabling it
            // give 2.
            for (int index = 0; index < length; ++index)
            {
                long tauntDuration = 0L;
                long disabledDuration = 0L;
                if (Units[index].Stats.HasEffectOn(StatName.TauntDuration, null))
                {
                    tauntDuration += 1L;
                }
                for (int otherIndex = 0; otherIndex < length; otherIndex++)
                {
                    if (index != otherIndex && Units[otherIndex].Stats.HasEffectOn(StatName.DisabledDuration, Units[index].Stats))
                    {
                        disabledDuration += 1L;
                    }
                }
                Units[index].Stats.TauntCount.Value = tauntDuration;
                Units[index].Stats.DisableCount.Value = disabledDuration;
            }
        }

        /// <summary>
        /// Logged after the auto-played side makes a move, and AdvanceCombat returns right after
        /// it, so autoplay advances one move per call.
        /// </summary>
        internal void ActionAutoplaySync()
        {
            TurnAction action = CreateTurnAction(ActionType.AutoplaySync);
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// TurnIndex rises only on ticks where no unit reached the clock threshold, so several
        /// units can act within one TurnIndex.
        /// </summary>
        internal void ActionAdvanceTurn()
        {
            EnqueueTurnAction(CreateTurnAction(ActionType.AdvanceTurn));
            ++TurnIndex;
        }

        internal void ActionCombatReady()
        {
            TurnAction action = CreateTurnAction(ActionType.CombatReady);
            action.WaveIndex = CurrentWave;
            action.WaveCount = CurrentEncounter.EnemyWaves.Count;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// Logs the finished wave, moves to the next wave index, fires OnEndWave skills while the
        /// beaten wave's units are still loaded, then StartWave swaps in the next enemy wave.
        /// </summary>
        internal void ActionWaveVictory(ModelCommandContext context)
        {
            TurnAction action = CreateTurnAction(ActionType.WaveVictory);
            action.WaveIndex = CurrentWave;
            EnqueueTurnAction(action);
            CurrentWave++;
            ApplySkills(SkillTriggerType.OnEndWave);
            StartWave(context);
        }

        /// <summary>
        /// CompleteCombat runs first, so the end-of-combat skill actions it triggers are logged
        /// before the Victory action; ActionDefeat keeps the same order.
        /// </summary>
        internal void ActionVictory(ModelCommandContext context, CashierModel cashier)
        {
            CompleteCombat(true, context, cashier);
            TurnAction action = CreateTurnAction(ActionType.Victory);
            EnqueueTurnAction(action);
        }

        internal void ActionDefeat(ModelCommandContext context, CashierModel cashier)
        {
            CompleteCombat(false, context, cashier);
            TurnAction action = CreateTurnAction(ActionType.Defeat);
            EnqueueTurnAction(action);
        }

        internal void ActionWaitForMovingUnits()
        {
            TurnAction action = CreateTurnAction(ActionType.WaitForMovingUnits);
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// All clocks are logged before the SetNextAttacker step, so watchers receive them first.
        /// </summary>
        internal void ActionSetNextAttacker(int unitIndex)
        {
            ActionSetActionClocks();
            TurnAction action = CreateTurnAction(ActionType.SetNextAttacker);
            action.UnitIndex = unitIndex;
            EnqueueTurnAction(action);
        }

        /// <summary>
        /// Optimized method of getting actions from TurnActions.
        /// Always pass new Turn actions as null for action, unless you want to reuse one that is sitting around.
        /// </summary>
        /// <param name="actionIndex">Modified in place, don't attempt to pass in a value that you didn't get from this function outright</param>
        public bool DequeueAction(ref int actionIndex, ref TurnAction action)
        {
            // Returns false once actionIndex reaches the end of the log; e.g. with 5 actions,
            // index 5 returns false and leaves action unchanged.
            if (actionIndex >= TurnActions.Count)
            {
                return false;
            }
            if (action == null)
            {
                action = new TurnAction();
            }
            action.CopyFrom(TurnActions[actionIndex++]);
            return true;
        }

        /// <summary>
        /// Keeps Unit.Skills in step with skills granted during combat: with a positive ReplaceId
        /// it swaps the skill with that id in place, so skill indices stay the same, and drops the
        /// new skill when no skill has that id; otherwise it appends. DefineUnits hooks this to
        /// each unit's stats.
        /// </summary>
        private void OnAddOrReplaceSkill(CharacterStats stats, ISkill skill)
        {
            if (skill == null)
            {
                throw new Exception("Skill is null, character: " + stats.CharacterId);
            }
            Unit unit = _findUnit(stats);
            if (skill.ReplaceId > 0)
            {
                int num = unit.Skills.FindIndex(s => s.Id == skill.ReplaceId);
                if (num != -1)
                {
                    unit.Skills[num] = skill;
                }
            }
            else
            {
                unit.Skills.Add(skill);
            }
        }

        /// <summary>
        /// Removing a skill shifts every later skill index of the unit down by one.
        /// </summary>
        private void OnRemoveSkill(CharacterStats stats, ISkill skill)
        {
            Unit unit = _findUnit(stats);
            unit.Skills.Remove(skill);
        }

        /// <param name="contentManager">Only pass a non-null content manager if you need to refresh the content</param>
        internal void DefineUnits(int team, int wave, IContentManager contentManager, bool createActions = true)
        {
            // Team 0 takes the player characters; any other team index takes the characters of the
            // given wave.
            List<CharacterModel> characterModels;
            if (team == 0)
            {
                characterModels = CurrentEncounter.PlayerCharacters;
            }
            else
            {
                characterModels = CurrentEncounter.EnemyWaves[wave].EnemyCharacters;
            }
            for (int characterCount = characterModels.Count, i = 0; i < characterCount; i++)
            {
                if (contentManager != null)
                {
                    // Stats are refreshed only when a content manager is given; without one the
                    // PowerRating below falls back to 1.
                    characterModels[i].UpdateStats(contentManager);
                }
                characterModels[i].StatsModel.Stats.MaxHealth.Value *= CurrentEncounter.HealthMultiplier;
                characterModels[i].StatsModel.Stats.Health.Value *= CurrentEncounter.HealthMultiplier;
                if (CurrentEncounter.FullEnergy)
                {
                    characterModels[i].StatsModel.Stats.Energy.Value = characterModels[i].StatsModel.Stats.MaxEnergy.Value;
                }
                // Marks the first character of each team with Role 1; ApplySkills aims trigger
                // skills at that unit.
                characterModels[i].StatsModel.Stats.Role.Value = (i == 0) ? 1 : 0;
                characterModels[i].StatsModel.Stats.TeamIndex.Value = team;
                // The new unit's model-wide Index is the Units count before adding it, so indices
                // follow definition order.
                int count = Units.Count;
                Unit unit = new Unit
                {
                    Id = characterModels[i].Id,
                    VisualId = characterModels[i].VisualId,
                    Team = team,
                    IndexWithinTeam = i,
                    Index = count,
                    Stats = characterModels[i].StatsModel.Stats,
                    Level = characterModels[i].Progression.Level,
                    Rarity = characterModels[i].Progression.Rarity,
                    CharacterModelRefId = characterModels[i].RefId,
                    PowerRating = (contentManager != null) ? characterModels[i].GetPowerRating(contentManager) : 1L
                };

                unit.LastTurnIndex = TurnIndex;
                // Subscribing here lets skill changes on these stats update this unit's skill list
                // through OnAddOrReplaceSkill and OnRemoveSkill.
                unit.Stats.OnAddOrReplaceSkill.Add(OnAddOrReplaceSkill);
                unit.Stats.OnRemoveSkill.Add(OnRemoveSkill);
                Units.Add(unit);
                Teams[team].Units.Add(unit);
                Teams[team].UnitStats.Add(unit.Stats);
                // RunResume passes false so replaying does not append actions to the log it is
                // reading.
                if (createActions)
                {
                    ActionDefineUnit(team, i);
                }
                // Skills are added in the character's order, so skill index j here matches the
                // SkillIndex later logged for this unit.
                for (int skillCount = characterModels[i].StatsModel.Skills.Count, j = 0; j < skillCount; j++)
                {
                    Skill skill = characterModels[i].StatsModel.Skills[j].Skill;
                    int skillIndex = unit.Skills.Count;
                    if (skill == null)
                    {
                        throw new Exception("Skill is null, character: " + characterModels[i].Id);
                    }
                    unit.Skills.Add(skill);
                    if (createActions)
                    {
                        ActionDefineSkill(count, skillIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the team's units from Units and both team lists. Other units keep their stored
        /// Index values; in the flows here team 0 is defined first, so clearing team 1 leaves team
        /// 0's Index values matching their positions.
        /// </summary>
        internal void ClearUnits(int team)
        {
            Units.RemoveAll(a => a.Team == team);
            Teams[team].Units.Clear();
            Teams[team].UnitStats.Clear();
        }

        /// <summary>
        /// Walks Units backwards and logs a despawn for each unit of the team by its model-wide
        /// index; the units stay in place until ClearUnits.
        /// </summary>
        internal void DespawnUnits(int team)
        {
            for (int i = Units.Count - 1; i >= 0; i--)
            {
                if (Units[i].Team == team)
                {
                    ActionDespawnUnit(team, i);
                }
            }
        }

        /// <summary>
        /// Logs all of the team's spawns first, then all moves into combat, then a single wait, so
        /// every unit exists before any of them moves.
        /// </summary>
        internal void SpawnUnits(int team)
        {
            for (int i = 0; i < Units.Count; i++)
            {
                if (Units[i].Team == team)
                {
                    ActionSpawnUnit(i);
                }
            }
            for (int i = 0; i < Units.Count; i++)
            {
                if (Units[i].Team == team)
                {
                    ActionMoveUnitToCombat(i);
                }
            }
            ActionWaitForMovingUnits();
        }

        /// <summary>
        /// Tries each skill once, starting at a random one from InternalRandom and wrapping around;
        /// e.g. 3 skills with a start of 2 try 2, 0, 1. Returns the first usable index, or -1 for a
        /// dead attacker or when none is usable.
        /// </summary>
        private int FindRandomUsableSkill(Unit attacker, Unit target)
        {
            if (!attacker.IsAlive)
            {
                return -1;
            }
            int count = attacker.Skills.Count;
            int num = InternalRandom.GetRandomInRange(0, count - 1);
            int result = -1;
            for (int i = 0; i < count; i++)
            {
                int skillIndex = (num + i) % count;
                if (IsSkillUsable(attacker, target, attacker.Skills[skillIndex]))
                {
                    result = skillIndex;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks in order: both units present, energy affordable, taunt and stealth rules when the
        /// user is not confused, then whether the target matches the skill's primary targets, and
        /// last whether any effect would apply through a read-only context.
        /// </summary>
        public bool IsSkillUsable(Unit user, Unit target, ISkill skill)
        {
            if (user == null || target == null)
            {
                return false;
            }
            if (!skill.CanApplyEnergyCost(user.Stats, 0d))
            {
                return false;
            }
            PrimaryTargets primaryTargets = skill.PrimaryTarget;
            // Confusion swaps single-target sides and team sides; e.g. a skill aimed only at Enemy
            // becomes aimed only at User, while one with both User and Enemy set loses both. Taunt
            // and stealth checks are skipped for confused users.
            if (user.IsConfused)
            {
                if ((primaryTargets & PrimaryTargets.User) != 0 || (primaryTargets & PrimaryTargets.Enemy) != 0)
                {
                    primaryTargets ^= (PrimaryTargets.User | PrimaryTargets.Enemy);
                }
                if ((primaryTargets & PrimaryTargets.UserTeam) != 0 || (primaryTargets & PrimaryTargets.EnemyTeam) != 0)
                {
                    primaryTargets ^= (PrimaryTargets.UserTeam | PrimaryTargets.EnemyTeam);
                }
            }
            else
            {
                bool includeDead = skill.HasPrimaryTargets(PrimaryTargets.Dead);
                bool hasTaunt = false;
                // A taunting unit on the target's side, alive or dead when the skill may target
                // the dead, makes every non-taunting unit of that side unusable as a target for
                // this skill.
                if (target.Team != user.Team)
                {
                    foreach (CharacterStats current in Teams[target.Team].UnitStats)
                    {
                        if ((current.IsAlive || includeDead) && current.HasEffectOn(StatName.TauntDuration, null))
                        {
                            hasTaunt = true;
                        }
                    }
                }
                if (hasTaunt && target.Team != user.Team && !target.Stats.HasEffectOn(StatName.TauntDuration, null))
                {
                    return false;
                }
                // A stealthed target is blocked unless the skill can target stealth or no other
                // eligible unstealthed unit is on its team; e.g. a lone stealthed survivor can
                // still be hit.
                if (target.HasStealth && (primaryTargets & PrimaryTargets.Stealth) == 0)
                {
                    bool otherNonStealthedEnemies = false;
                    Team team = Teams[target.Team];
                    for (int index = team.Units.Count, i = 0; i < index; i++)
                    {
                        Unit unit = team.Units[i];
                        if (unit != target && (unit.IsAlive || includeDead) && !unit.HasStealth)
                        {
                            otherNonStealthedEnemies = true;
                            break;
                        }
                    }

                    if (otherNonStealthedEnemies)
                    {
                        return false;
                    }
                }
            }
            // A self-target needs User, an ally other than the user needs UserTeam, and a unit of
            // another team needs Enemy or EnemyTeam.
            if ((target == user && (primaryTargets & PrimaryTargets.User) != 0) || (target != user && (primaryTargets & PrimaryTargets.UserTeam) != 0 && target.Team == user.Team) || ((primaryTargets & (PrimaryTargets.Enemy | PrimaryTargets.EnemyTeam)) != 0 && target.Team != user.Team))
            {
                // The generator always returns 0 and the context is read-only, so the check draws
                // nothing from CombatRandom and keeps replay in step.
                SkillContext context = AllocateContext(new RandomGenerator(() => 0), user.Stats, target.Stats, true);
                bool result = skill.CanApplyAnyEffect(context);
                ReleaseContext(context);
                return result;
            }
            return false;
        }

        /// <summary>
        /// True if any of the user's skills is usable on this target; stops at the first one found.
        /// </summary>
        public bool HasUsableSkill(Unit user, Unit target)
        {
            for (int index = user.Skills.Count, i = 0; i < index; i++)
            {
                if (IsSkillUsable(user, target, user.Skills[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries every skill against every unit, dead ones and the user included; IsSkillUsable
        /// decides which count.
        /// </summary>
        public bool HasUsableSkill(Unit user)
        {
            int num = user.Skills.Count;
            int count = Units.Count;

            for (int index = 0; index < num; index++)
            {
                ISkill skill = user.Skills[index];
                
                for (int targetIndex = 0; targetIndex < count; targetIndex++)
                {
                    if (IsSkillUsable(user, Units[targetIndex], skill))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives up at once for dead, disabled or disabler attackers or those with no usable skill.
        /// Otherwise walks teams in index order, each from a random start taken from
        /// InternalRandom, so team 0 targets are tried before team 1; the first target with a
        /// usable skill wins and its model-wide Index is returned.
        /// </summary>
        internal bool SelectRandomSkillAndTarget(Unit attacker, out int targetIndex, out int skillIndex)
        {
            if (!attacker.IsAlive || attacker.Stats.IsDisabled || attacker.Stats.IsDisabler || !HasUsableSkill(attacker))
            {
                targetIndex = -1;
                skillIndex = -1;
                return false;
            }
            for (int teamCount = Teams.Count, i = 0; i < teamCount; i++)
            {
                Team team = Teams[i];
                int count = team.Units.Count;
                int start = InternalRandom.GetRandomInRange(0, count);
                for (int j = 0; j < count; j++)
                {
                    int index = (start + j) % count;
                    Unit target = team.Units[index];
                    skillIndex = FindRandomUsableSkill(attacker, target);
                    if (skillIndex != -1)
                    {
                        targetIndex = target.Index;
                        return true;
                    }
                }
            }
            skillIndex = -1;
            targetIndex = -1;
            return false;
        }

        /// <summary>
        /// Logs a ClearTargets followed by one AddTarget for every usable skill and target pair of
        /// the attacker.
        /// </summary>
        private void UpdateAllowedTargets(int attackerIndex, FixedPoint extraEnergy)
        {
            Unit unit = Units[attackerIndex];
            ActionClearTargets(attackerIndex);
            int num = unit.Skills.Count;
            int count = Units.Count;
            for (int index = 0; index < num; index++)
            {
                ISkill skill = unit.Skills[index];
                for (int targetIndex = 0; targetIndex < count; targetIndex++)
                {
                    if (IsSkillUsable(unit, Units[targetIndex], skill))
                    {
                        ActionAddTarget(attackerIndex, index, targetIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Will perform the selected action for teams with autoplay active, and continue AdvanceCombat
        /// If you are responding to a client action you must perform that action first.
        /// </summary>
        internal void AdvanceAfterAutoplay(ModelCommandContext context, CashierModel cashier)
        {
            // Both teams are handed to the AI before the pending player unit, when its index is
            // valid, gets a random skill and ends its turn; AdvanceCombat then continues the
            // fight.
            ActionChangeTeamControl(1, false);
            ActionChangeTeamControl(0, false);
            
            int currentPlayerUnit = CurrentPlayerUnit;
            if (currentPlayerUnit >= 0 && currentPlayerUnit < Units.Count)
            {
                Unit unit = Units[currentPlayerUnit];
                
                if (SelectRandomSkillAndTarget(unit, out int targetIndex, out int skillIndex))
                {
                    ActionUseSkill(currentPlayerUnit, targetIndex, skillIndex, false);
                    ActionTurnEnd(currentPlayerUnit);
                }
            }
            
            AdvanceCombat(context, cashier);
        }

        /// <summary>
        /// Will perform combat actions until we are waiting on player input, combat is over or we hit a safety limit
        /// </summary>
        internal void AdvanceCombat(ModelCommandContext context, CashierModel cashier)
        {
            // Each pass is one clock tick; the cap on passes ends a fight that never needs input
            // by throwing below.
            for (int i = 0; i < 1600; i++)
            {
                // Counts teams with a living unit, not living units, because the inner loop breaks
                // at the first one found.
                int numberOfActiveFighters = 0;
                for (int teamCount = Teams.Count, teamIndex = 0; teamIndex < teamCount; teamIndex++)
                {
                    Team team = Teams[teamIndex];
                    team.IsAlive = false;
                    for (int unitCount = team.Units.Count, unitIndex = 0; unitIndex < unitCount; unitIndex++)
                    {
                        Unit unit = team.Units[unitIndex];
                        if (unit.IsAlive)
                        {
                            numberOfActiveFighters++;
                            team.IsAlive = true;
                            break;
                        }
                    }
                }
                int count = Units.Count;
                
                int selectedUnitIndex = -1;
                for (int index = 0; index < count; index++)
                {
                    Unit unit = Units[index];
                    if (!unit.IsAlive)
                    {
                        continue;
                    }
                    // Clock gain per tick is Speed times _actionClockTurn divided by
                    // _actionClockMax, cast to int; e.g. speed 150, turn 100 and max 1000 give 15.
                    // The unit with the highest clock at or over the maximum is picked, and ties
                    // go to the lower index.
                    unit.ActionClock += (int)(unit.Stats.Speed.FinalValue * _actionClockTurn / _actionClockMax);
                    if (unit.ActionClock >= _actionClockMax)
                    {
                        if (selectedUnitIndex == -1 || unit.ActionClock > Units[selectedUnitIndex].ActionClock)
                        {
                            selectedUnitIndex = index;
                        }
                    }
                }
                // With fewer than two sides alive the wave or fight ends: a living team 0 wins the
                // wave or, on the last wave, the battle; otherwise it is a defeat, including when
                // no side is alive. After a wave victory with a player-controlled team 0 the loop
                // goes on into the new wave.
                if (numberOfActiveFighters < 2)
                {
                    if (Teams[0].IsAlive)
                    {
                        if (CurrentWave + 1 < CurrentEncounter.EnemyWaves.Count)
                        {
                            ActionWaveVictory(context);
                            if (!Teams[0].IsPlayerControlled)
                            {
                                ActionAutoplaySync();
                                return;
                            }
                        }
                        else
                        {
                            ActionVictory(context, cashier);
                            return;
                        }
                    }
                    else
                    {
                        ActionDefeat(context, cashier);
                        return;
                    }
                }
                if (selectedUnitIndex != -1)
                {
                    Unit attacker = Units[selectedUnitIndex];
                    if (selectedUnitIndex >= 0)
                    {
                        // Allowed targets are logged before ActionTurnStart adds energy, so they
                        // reflect the unit's energy at this point.
                        UpdateAllowedTargets(selectedUnitIndex, Units[selectedUnitIndex].Stats.EnergyGainPerTurn);
                    }
                    ActionSetNextAttacker(selectedUnitIndex);
                    ActionTurnStart(selectedUnitIndex);
                    // A disabled or disabler unit, or one with no usable skill, just ends its turn
                    // and the loop ticks on.
                    if (attacker.Stats.IsDisabled || attacker.Stats.IsDisabler)
                    {
                        ActionTurnEnd(selectedUnitIndex);
                    }
                    else if (!HasUsableSkill(attacker))
                    {
                        ActionTurnEnd(selectedUnitIndex);
                    }
                    else if (!Teams[attacker.Team].IsPlayerControlled || attacker.IsConfused)
                    {
                        // AI path for non-player-controlled teams and confused units: a pending
                        // override from CombatAI is used once and then cleared, else a random pick
                        // when CurrentAi is negative, else CombatAI's own pick.
                        if (CombatAI.ShouldOverrideAI && CombatAI.OverriddenTargetIndex != -1 && CombatAI.OverriddenSkillIndex != -1)
                        {
                            ActionUseSkill(selectedUnitIndex, CombatAI.OverriddenTargetIndex, CombatAI.OverriddenSkillIndex, false);
                            ActionTurnEnd(selectedUnitIndex);
                            CombatAI.OverriddenTargetIndex = -1;
                            CombatAI.OverriddenSkillIndex = -1;
                            CombatAI.SetShouldOverrideAI(false);
                            // While team 0 is auto-played the loop stops after each AI move so the
                            // caller can sync before the next call.
                            if (!Teams[0].IsPlayerControlled)
                            {
                                ActionAutoplaySync();
                                return;
                            }
                        }
                        else if (CombatAI.CurrentAi < 0)
                        {
                            if (SelectRandomSkillAndTarget(attacker, out int targetIndex, out int skillIndex))
                            {
                                ActionUseSkill(selectedUnitIndex, targetIndex, skillIndex, false);
                                ActionTurnEnd(selectedUnitIndex);
                                if (!Teams[0].IsPlayerControlled)
                                {
                                    ActionAutoplaySync();
                                    return;
                                }
                            }
                        }
                        else if (CombatAI.SelectSkillAndTarget(attacker, out int targetIndex, out int skillIndex))
                        {
                            ActionUseSkill(selectedUnitIndex, targetIndex, skillIndex, false);
                            ActionTurnEnd(selectedUnitIndex);
                            if (!Teams[0].IsPlayerControlled)
                            {
                                ActionAutoplaySync();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Stores the unit waiting for input and returns; PerformPlayerSkill uses
                        // CurrentPlayerUnit to finish this turn.
                        CurrentPlayerUnit = selectedUnitIndex;
                        UpdateAllowedTargets(CurrentPlayerUnit, 0);
                        ActionPlayerInput(selectedUnitIndex, context);
                        return;
                    }
                }
                else
                {
                    // No unit reached the clock threshold on this tick.
                    ActionAdvanceTurn();
                }
            }
            // Reached only when every pass ticked without ending the fight or needing input.
            throw new ApplicationException("Safety limit for combat ticks exceeded (no player actions for " + 1600 + " turns).");
        }

        /// <summary>
        /// Resume combat, usually used to undo report simulation cutoffs
        /// </summary>
        public int RunResume(IContentManager contentManager)
        {
            // Replays logged actions from CurrentResumeIndex, rebuilding teams, units and stat
            // changes without calling the Action methods that log. On DefineSkill, UnitSpawn,
            // WaitForMovingUnits, Victory and Defeat it stops, moves CurrentResumeIndex past that
            // action and returns its index so the caller can handle it and call again; e.g. a
            // UnitSpawn at 12 returns 12 and the next call starts at 13. Otherwise it returns
            // CurrentResumeIndex after the loop.
            Unit unit = null;
            for (int i = CurrentResumeIndex; i < TurnActions.Count; i++)
            {
                CurrentResumeIndex = i;
                TurnAction turnAction = TurnActions[i];
                switch (turnAction.Type)
                {
                    case ActionType.InitializeCombat:
                        {
                            // Same seed-then-draw order as ActionInitializeCombat, so CombatRandom
                            // yields the draws of the recorded run.
                            InternalRandom = new RandomModel((int)CurrentEncounter.RandomSeed);
                            CombatRandom = new RandomModel(InternalRandom.Next(int.MaxValue));
                            break;
                        }
                    case ActionType.SetWave:
                        {
                            // Drops the previous wave's enemy units; the guard skips this when no
                            // team exists yet.
                            if (Teams.Count > 0)
                            {
                                ClearUnits(1);
                            }
                            CurrentWave = turnAction.WaveIndex;
                            break;
                        }
                    case ActionType.DefineTeam:
                        {
                            Teams.Add(new Team
                            {
                                Index = Teams.Count,
                                IsPlayer = (Teams.Count == 0),
                                IsPlayerControlled = turnAction.PlayerControlled
                            });
                            break;
                        }
                    case ActionType.DefineUnit:
                        {
                            // DefineUnits builds the whole team at once, so only the first
                            // DefineUnit action of a team does anything.
                            if (Teams[turnAction.TeamIndex].Units.Count == 0)
                            {
                                DefineUnits(turnAction.TeamIndex, CurrentWave, contentManager, false);
                            }
                            break;
                        }
                    case ActionType.DefineSkill:
                        {
                            CurrentResumeIndex++;
                            CurrentResumeReturnIndex = CurrentResumeIndex - 1;
                            return CurrentResumeIndex - 1;
                        }
                    case ActionType.UnitSpawn:
                        {
                            CurrentResumeIndex++;
                            CurrentResumeReturnIndex = CurrentResumeIndex - 1;
                            return CurrentResumeIndex - 1;
                        }
                    case ActionType.UnitMoveToCombat:
                        {
                            break;
                        }
                    case ActionType.WaitForMovingUnits:
                        {
                            CurrentResumeIndex++;
                            CurrentResumeReturnIndex = CurrentResumeIndex - 1;
                            return CurrentResumeIndex - 1;
                        }
                    case ActionType.PlayerInput:
                    case ActionType.CombatReady:
                    case ActionType.ClearTargets:
                    case ActionType.AddTarget:
                        break;
                    // Repeats ActionUseSkill's energy charge and skill resolution without
                    // enqueuing, drawing from CombatRandom in the order of the recorded run.
                    case ActionType.UnitSkill:
                        {
                            Unit mainSkillUnit = Units[turnAction.UnitIndex];
                            if (mainSkillUnit.Skills[turnAction.SkillIndex].ApplyEnergyCost(Units[turnAction.UnitIndex].Stats))
                            {
                                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), Units[turnAction.UnitIndex].Stats, Units[turnAction.TargetIndex].Stats, false);
                                IEnumerator enumerator = context.ApplySkill(mainSkillUnit.Skills[turnAction.SkillIndex], true);

                                while (enumerator.MoveNext())
                                {
                                }

                                ReleaseContext(context);
                            }
                            break;
                        }
                    // Repeats the energy gain, LastTurnIndex stamp and turn-start updates of
                    // ActionTurnStart without enqueuing.
                    case ActionType.TurnStart:
                        {
                            unit = Units[turnAction.UnitIndex];
                            if (unit.IsAlive)
                            {
                                unit.Stats.Energy.Value = FixedPoint.Min(unit.Stats.Energy.Value + unit.Stats.EnergyGainPerTurn.FinalValue, unit.Stats.MaxEnergy.FinalValue);
                                unit.LastTurnIndex = TurnIndex;
                                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), unit.Stats, unit.Stats, false);
                                unit.Stats.UpdateUnitTurnStart(context, true);
                                ReleaseContext(context);
                            }
                            for (int tindex = 0; tindex < Units.Count; tindex++)
                            {
                                if (Units[tindex].IsAlive && tindex != turnAction.UnitIndex)
                                {
                                    Unit otherUnit = Units[tindex];
                                    SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), otherUnit.Stats, otherUnit.Stats, false);
                                    otherUnit.Stats.UpdateUnitTurnStart(context, false);
                                    ReleaseContext(context);
                                }
                            }
                            break;
                        }
                    // Repeats ActionTurnEnd's updates, TurnCount increase and taunt and disable
                    // recount without enqueuing.
                    case ActionType.TurnEnd:
                        {
                            unit = Units[turnAction.UnitIndex];
                            if (unit.IsAlive)
                            {
                                SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), unit.Stats, unit.Stats, false);
                                unit.Stats.UpdateUnitTurnEnd(context);
                                ReleaseContext(context);
                                unit.Stats.TurnCount.Value += 1d;
                            }
                            int unitCount = Units.Count;
                            for (int tindex = 0; tindex < unitCount; tindex++)
                            {
                                Unit otherUnit = Units[tindex];
                                if (otherUnit.IsAlive && otherUnit != unit)
                                {
                                    SkillContext context = AllocateContext(new RandomGenerator(GenerateRandomValue), otherUnit.Stats, otherUnit.Stats, false);
                                    otherUnit.Stats.UpdateUnitTurnEnd(context);
                                    ReleaseContext(context);
                                }
                            }
                            for (int tindex = 0; tindex < unitCount; ++tindex)
                            {
                                long tauntDuration = 0L;
                                long disabledDuration = 0L;
                                if (Units[tindex].Stats.HasEffectOn(StatName.TauntDuration, null))
                                {
                                    tauntDuration += 1L;
                                }
                                for (int otherIndex = 0; otherIndex < unitCount; otherIndex++)
                                {
                                    if (tindex != otherIndex && Units[otherIndex].Stats.HasEffectOn(StatName.DisabledDuration, Units[tindex].Stats))
                                    {
                                        disabledDuration += 1L;
                                    }
                                }
                                Units[tindex].Stats.TauntCount.Value = tauntDuration;
                                Units[tindex].Stats.DisableCount.Value = disabledDuration;
                            }
                            break;
                        }
                    case ActionType.AdvanceTurn:
                        // Keeps TurnIndex in step with the recorded run.
                        ++TurnIndex;
                        break;
                    case ActionType.Victory:
                    case ActionType.Defeat:
                        {
                            CurrentResumeIndex++;
                            CurrentResumeReturnIndex = CurrentResumeIndex - 1;
                            return CurrentResumeIndex - 1;
                        }
                }
            }
            CurrentResumeReturnIndex = CurrentResumeIndex;
            return CurrentResumeIndex;
        }

        /// <summary>
        /// Resume the encounter after a cutoff
        /// </summary>
        public void ResumeEncounter(IContentManager contentManager)
        {
            // Prepares for RunResume: rebuilds CombatAI, reloads the clock settings and resets
            // teams, units, turn and wave so replay from index 0 starts from an empty state.
            // TurnActions and CurrentEncounter are kept, since RunResume reads both.
            CombatAI = new CombatAI(this, contentManager);
            Config content = contentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            _actionClockMax = content.CombatTurnClockMax;
            _actionClockTurn = content.CombatTurnClockTurn;
            Teams.Clear();
            Units.Clear();
            TurnIndex = 1;
            CurrentWave = 0;
            CurrentResumeIndex = 0;
        }

        public void StartEncounter(Encounter encounter, ModelCommandContext context)
        {
            // Loads clock settings, snapshots player XP and levels, clears any previous fight,
            // then logs the setup in the order RunResume expects: initialize, wave, player and
            // enemy teams, their units and skills, spawns and CombatReady. Combat itself waits for
            // SyncAfterCombatReady.
            Config content = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            _actionClockMax = content.CombatTurnClockMax;
            _actionClockTurn = content.CombatTurnClockTurn;
            CurrentEncounter = encounter;
            CurrentEncounter.SavePlayerTeamXpAndLevel();
            Teams.Clear();
            Units.Clear();
            TurnActions.Clear();
            TurnIndex = 1;
            CurrentWave = 0;
            // The random sources are seeded before CombatAI is constructed.
            ActionInitializeCombat((int)CurrentEncounter.RandomSeed);
            CombatAI = new CombatAI(this, context.ContentManager);
            ActionSetWave(CurrentWave);
            ActionDefineTeam(true);
            ActionDefineTeam(false);
            if (context == null)
            {
                // Without a content manager, stats are not refreshed and PowerRating falls back to
                // 1.
                DefineUnits(0, CurrentWave, null);
                DefineUnits(1, CurrentWave, null);
            }
            else
            {
                DefineUnits(0, CurrentWave, context.ContentManager);
                DefineUnits(1, CurrentWave, context.ContentManager);
            }
            SpawnUnits(0);
            SpawnUnits(1);
            ActionCombatReady();
        }

        /// <summary>
        /// Run after battle sync message has been received by client
        /// </summary>
        public void SyncAfterCombatReady(ModelCommandContext context, CashierModel cashier)
        {
            // After the first wave only team 1 gets the begin-combat and memory triggers, while
            // begin-wave skills fire for every team. Memory modifiers are scaled before
            // OnApplyMemories skills fire, so those skills use the scaled values.
            if (CurrentWave > 0)
            {
                ApplySkills(SkillTriggerType.OnBeginCombat, 1);
                ApplySkills(SkillTriggerType.OnBeginWave);
                ApplyMemoryModifiers(SkillTriggerType.OnApplyMemories, 1);
                ApplySkills(SkillTriggerType.OnApplyMemories, 1);
            }
            else
            {
                ApplySkills(SkillTriggerType.OnBeginCombat);
                ApplySkills(SkillTriggerType.OnBeginWave);
                ApplyMemoryModifiers(SkillTriggerType.OnApplyMemories);
                ApplySkills(SkillTriggerType.OnApplyMemories);
            }
            AdvanceCombat(context, cashier);
        }

        /// <summary>
        /// Logs despawns and removes the old enemy units, then logs the new wave and defines,
        /// spawns and readies its units with stats refreshed from content.
        /// </summary>
        public void StartWave(ModelCommandContext context)
        {
            DespawnUnits(1);
            ClearUnits(1);
            ActionSetWave(CurrentWave);
            DefineUnits(1, CurrentWave, context.ContentManager, true);
            SpawnUnits(1);
            ActionCombatReady();
        }

        /// <summary>
        /// Ignored when no unit waits for input. The skill runs only if the unit's turn began at
        /// the current TurnIndex, the skill index is in range and IsSkillUsable accepts the target;
        /// a target of -1 becomes null and fails that check. The turn always ends, so a rejected
        /// pick forfeits the move.
        /// </summary>
        public void PerformPlayerSkill(int targetIndex, int skillIndex)
        {
            if (CurrentPlayerUnit == -1)
            {
                return;
            }
            Unit unit = Units[CurrentPlayerUnit];
            if (TurnIndex == unit.LastTurnIndex)
            {
                if (skillIndex >= 0 && skillIndex < unit.Skills.Count)
                {
                    Unit target = (targetIndex != -1) ? Units[targetIndex] : null;
                    if (IsSkillUsable(unit, target, unit.Skills[skillIndex]))
                    {
                        ActionUseSkill(CurrentPlayerUnit, targetIndex, skillIndex, true);
                    }
                }
            }
            ActionTurnEnd(CurrentPlayerUnit);
        }

        /// <summary>
        /// Returns null for an out-of-range index rather than throwing; GetUnitStats and
        /// GetUnitSkills do no range check.
        /// </summary>
        public string GetCharacterId(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= Units.Count)
            {
                return null;
            }
            return Units[unitIndex].Id;
        }

        public string GetCharacterVisualId(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= Units.Count)
            {
                return null;
            }
            return Units[unitIndex].VisualId;
        }

        public CharacterStats GetUnitStats(int unitIndex)
        {
            return Units[unitIndex].Stats;
        }

        public List<ISkill> GetUnitSkills(int unitIndex)
        {
            return Units[unitIndex].Skills;
        }

        /// <summary>
        /// OnEndCombat skills fire first. Each mission ref that is set is told the result and
        /// returns a bonus XP amount; if several are set, the value from the last one in this order
        /// is used. Battle XP is handed out only on victory, and the outcome is recorded in
        /// analytics either way.
        /// </summary>
        private void CompleteCombat(bool victory, ModelCommandContext context, CashierModel cashier)
        {
            ApplySkills(SkillTriggerType.OnEndCombat);
            int rewardSpecialXp = 0;
            if (CaseProgression != null)
            {
                rewardSpecialXp = CaseProgression.Ref.CompleteCombat(victory, context, cashier);
            }
            if (DailyDungeonModel != null)
            {
                rewardSpecialXp = DailyDungeonModel.Ref.CompleteCombat(victory, MissionRefId, context, cashier);
            }
            if (SoloClueModel != null)
            {
                rewardSpecialXp = SoloClueModel.Ref.CompleteCombat(victory, SoloClueMission.Ref, context, cashier);
            }
            if (FTUEBattlesModel != null)
            {
                rewardSpecialXp = FTUEBattlesModel.Ref.CompleteCombat(victory, FTUEBattle, context, cashier);
            }
            if (victory)
            {
                ApplyBattleXp(context, rewardSpecialXp);
            }
            context.AnalyticsManager.Analytics.RecordField("player_won", victory);
        }

        /// <summary>
        /// Every player character gets the same share, whether or not it survived the battle.
        /// </summary>
        private void ApplyBattleXp(ModelCommandContext context, int missionSpecificXpBonus)
        {
            int xpPerCharacter = GetXpPerCharacter(context.ContentManager, missionSpecificXpBonus);
            for (int i = 0; i < CurrentEncounter.PlayerCharacters.Count; i++)
            {
                CurrentEncounter.PlayerCharacters[i].Progression.AddXp(xpPerCharacter, context.ContentManager);
            }
        }

        /// <summary>
        /// Adds the bonus to the battle XP and divides by the number of player characters,
        /// rounding; e.g. 250 plus 50 over 4 characters gives 75.
        /// </summary>
        public int GetXpPerCharacter(IContentManager content, int missionSpecificXpBonus)
        {
            FixedPoint fixedPoint = CurrentEncounter.CalculateBattleXP(content) + missionSpecificXpBonus;
            int num = (int)FixedPoint.Round(fixedPoint / CurrentEncounter.PlayerCharacters.Count);
            return num;
        }

        /// <summary>
        /// Called after character skills are built, updates memories to have the appropriate stat
        /// changes depending on owner's memory stat effect modifier.
        /// </summary>
        internal void ApplyMemoryModifiers(SkillTriggerType trigger, int teamIndex)
        {
            // Multiplies every stat entry of every status effect on matching skills by the owner's
            // MemoryStatEffectModifier, in place, so calling it again for the same skills
            // multiplies again. Each effect must have an apply chance of at least 1.0 or this
            // throws.
            Team team = Teams[teamIndex];
                
            for (int unitCount = team.Units.Count, k = 0; k < unitCount; k++)
            {
                Unit unit = team.Units[k];
                for (int skillCount = unit.Skills.Count, l = 0; l < skillCount; l++)
                {
                    ISkill skill = unit.Skills[l];
                    if (skill.Trigger == trigger)
                    {
                        for (int effectCount = skill.Effects.Count, m = 0; m < effectCount; m++)
                        {
                            SkillEffect effect = skill.Effects[m];
                            if (effect.ApplyChance < 1.0)
                                throw new Exception("Memory effect apply chance must be >= 1.0");
                            for (int statusEffectCount = effect.ApplyStatusEffects.Count, n = 0; n < statusEffectCount; n++)
                            {
                                StatusEffect statusEffect = effect.ApplyStatusEffects[n];
                                for (int entryCount = statusEffect.Stats.Entries.Count, num = 0; num < entryCount; num++)
                                {
                                    StatListEntry entry = statusEffect.Stats.Entries[num];
                                    entry.Value *= unit.Stats.MemoryStatEffectModifier;
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void ApplyMemoryModifiers(SkillTriggerType trigger)
        {
            // Runs the per-team pass for each team in index order.
            for (int index = Teams.Count, i = 0; i < index; i++)
            {
                ApplyMemoryModifiers(trigger, i);
            }
        }

        /// <summary>
        /// For each of the team's skills with this trigger, aims at each other non-empty team's
        /// Role 1 unit, or its first unit when none has Role 1, and uses the skill when a read-only
        /// check with a zero generator says any effect applies.
        /// </summary>
        internal void ApplySkills(SkillTriggerType trigger, int teamIndex)
        {
            int teamCount = Teams.Count;
            Team team = Teams[teamIndex];

            for (int unitCount = team.Units.Count, i = 0; i < unitCount; i++)
            {
                Unit unit = team.Units[i];
                for (int skillCount = unit.Skills.Count, j = 0; j < skillCount; j++)
                {
                    ISkill skill = unit.Skills[j];
                    if (skill.Trigger == trigger)
                    {
                        for (int k = 0; k < teamCount; k++)
                        {
                            Team otherTeam = Teams[k];
                            if (k == teamIndex || otherTeam.Units.Count <= 0)
                            {
                                continue;
                            }
                            int targetSlot = otherTeam.Units.FindIndex(u => (FixedPoint)u.Stats.Role == 1L);
                            if (targetSlot == -1)
                            {
                                targetSlot = 0;
                            }
                            Unit target = otherTeam.Units[targetSlot];
                            SkillContext context = AllocateContext(new RandomGenerator(() => 0), unit.Stats, target.Stats, true);
                            
                            if (skill.CanApplyAnyEffect(context))
                            {
                                // Logs and resolves the skill through ActionUseSkill, which
                                // allocates its own context while the check context is still held.
                                ActionUseSkill(unit.Index, target.Index, j, false);
                            }
                            SkillContext.Release(context);
                        }
                    }
                }
            }
        }

        internal void ApplySkills(SkillTriggerType trigger)
        {
            // Runs the per-team pass in team index order, so team 0's skills fire before team 1's.
            for (int index = Teams.Count, i = 0; i < index; i++)
            {
                ApplySkills(trigger, i);
            }
        }

        /// <summary>
        /// Returns an empty array, so this model reports no dynamic refs.
        /// </summary>
        public override ModelRef[] GetDynamicRefs()
        {
            return new ModelRef[0];
        }
    }
}
