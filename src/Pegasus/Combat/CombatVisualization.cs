/*
 * Plays back a combat whose rules live in CombatModel. Update takes one turn action at a time, but
 * only while nothing visual is still running. PerformTurnAction hands each action to coroutines
 * that spawn and move units, animate skills, run turn-start and turn-end effects, and show the
 * result screens. The shared counter _totalActionsPlaying holds back the next action: each handler
 * raises it while busy and lowers it when done, and several waits spin until it falls back to
 * zero. Stat callbacks registered on every spawned unit turn model changes into pooled popups and
 * HUD updates, while targeting state drives player input and damage previews each frame. A resumed
 * battle is rebuilt by replaying the recorded actions at high time scale with animations
 * suppressed, then handing control back to Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.Audio.Experimental;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Effect;
using QuareTor.Sdk.UX.Popup;
using Pegasus.ClientAnalytics;
using Pegasus.Core;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Missions;
using Pegasus.Navigation;
using Pegasus.UX;
using Pegasus.UX.Popup;
using Pegasus.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using UnityEngine.Events;
using CombatTurnAction = Pegasus.Model.Combat.CombatModel.TurnAction;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using RandomGenerator = Pegasus.Model.Combat.RandomGenerator;
using StatListEntry = Pegasus.Model.Character.StatListEntry;
using StatusEffect = Pegasus.Model.Character.StatusEffect;
using StatusEffectApplier = Pegasus.Model.Combat.StatusEffectApplier;

namespace Pegasus.Combat
{
    public class CombatVisualization : MonoBehaviour
    {
        private const int SCORE_PER_CASE = 50;
        private const int SCORE_PER_DAILY = 1;


        private const int SCORE_PER_EASY = 1;
        private const int SCORE_PER_MEDIUM = 3;
        private const int SCORE_PER_HARD = 7;

        /// <summary>
        /// Prefab for the pooled damage number popups; Start builds _takeDamageEffects from it, and
        /// the hit loop, OnUnitTakeDamage and OnApplyStat take instances from that pool.
        /// </summary>
        [SerializeField] private CombatUnitDamageEffect _takeDamageEffectPrefab;
        [SerializeField] private CombatUnitStatEffect _statEffectPrefab;
        /// <summary>
        /// Number of popup stacking slots per actor. OnApplyStat wraps StatusEffectIndex modulo
        /// this value after a stat popup, so with 6 the seventh stat popup reuses slot 0.
        /// </summary>
        [SerializeField] private int _maxSimultaneousStatusEffects = 6;

        /// <summary>
        /// Speed restored to the attacker's navigator at the end of PerformAttack, after the
        /// approach and return legs have overridden it with speeds derived from travel times.
        /// </summary>
        [SerializeField] private float _unitWalkSpeed = 1f;

        /// <summary>
        /// Travel time in seconds for a unit walking to its ready node between waves;
        /// TravelToReadyNode converts it to a speed with SetMovementSpeedForTravelTime.
        /// </summary>
        [SerializeField] private float _intermissionActorMoveDuration = 4f;
        [SerializeField] private float _attackAnimationMaxWaitDuration = 4f;

        /// <summary>
        /// Pause at the start of HandleTurnEnd, applied through the cached _turnDurationWait.
        /// </summary>
        [SerializeField] private float _turnDuration = 0.4f;
        /// <summary>
        /// Delay before the victory or defeat music and the mission end popup, applied through
        /// _resultScreenDelayWait.
        /// </summary>
        [SerializeField] private float _resultScreenDelay = 0.8f;

        /// <summary>
        /// Pause after targeting is enabled in HandlePlayerAttack, before the coroutine starts
        /// polling for a finished selection.
        /// </summary>
        [SerializeField] private float _playerInputDelay = 0.6f;

        /// <summary>
        /// Default length of the attack window: _attackReachedAnimation sets the end time to start
        /// plus this value for any sequence except Disabled, which uses _disabledSequenceDelay. At
        /// time 10.0 a melee attack ends at 10.5725 unless CurrentAttackEndTime overrides it.
        /// </summary>
        [SerializeField] private float _attackMovementDelay = 0.5725f;
        [SerializeField] private float _disabledSequenceDelay = 0.8f;

        /// <summary>
        /// ActorDie waits _deathDissolveDelay (cached in Awake) and then fades the character out
        /// over _deathDissolveDuration; ActorRevive uses the same pair to fade back in.
        /// </summary>
        [SerializeField] private float _deathDissolveDelay = 1f;
        [SerializeField] private float _deathDissolveDuration = 1f;

        /// <summary>
        /// Log prints a message only when its level is at most this value, so the default 0
        /// silences all the level 1 to 3 messages in this class.
        /// </summary>
        [SerializeField] private int _logLevel;

        /// <summary>
        /// Start replaces this with the stored player preference. It is then passed as the dash
        /// flag for the return trip and copied to Character.Dash when a unit skill begins.
        /// </summary>
        [SerializeField] private bool _useDash;

        /// <summary>
        /// Caches WaitForSeconds objects so that the coroutines yield the same instances rather
        /// than allocating new ones each turn. Start calls this once, so later changes to the
        /// durations have no effect until it runs again.
        /// </summary>
        private void AllocateDelays()
        {
            _turnDurationWait = new WaitForSeconds(_turnDuration);
            _playerInputDelayWait = new WaitForSeconds(_playerInputDelay);
            _resultScreenDelayWait = new WaitForSeconds(_resultScreenDelay);
        }

        /// <summary>
        /// Per-SkillSequence description of how an attacker moves and animates. Start copies the
        /// serialized array into _attackMovement keyed by Movement, and PerformAttack and
        /// ApplySkill read it from there.
        /// </summary>
        [Serializable]
        public class AttackMovementParameters
        {
            public SkillSequence Movement;

            /// <summary>
            /// PerformAttack approaches only when ApproachEnabled is set, a target exists, and the
            /// distance to the target, capped at ApproachMaxDistance, exceeds ApproachDistance. The
            /// attacker then travels toward the target, clips the path at the maximum and
            /// backtracks by ApproachDistance, taking ApproachDuration seconds.
            /// </summary>
            public bool ApproachEnabled;
            public float ApproachDistance;
            public float ApproachMaxDistance;
            public float ApproachDuration;

            /// <summary>
            /// The return leg runs only when an approach actually happened, so a unit that attacked
            /// in place never walks back even with ReturnEnabled set.
            /// </summary>
            public bool ReturnEnabled;
            public float ReturnDuration;

            /// <summary>
            /// AttackAnimationIndex goes to Unit.PerformAttack for the attacker.
            /// TakeDamageAnimationIndex goes to HitEffect for targets struck by damage tagged with
            /// this sequence.
            /// </summary>
            public int AttackAnimationIndex;
            public int TakeDamageAnimationIndex;

            [Serializable]
            public class EffectParams
            {
                public string OnBeginApproach;
                public string OnEndApproach;
                public string OnAttack;
                public string OnHit;
                public string OnBeginReturn;
                public string OnEndReturn;
            }

            public EffectParams Effects = new EffectParams();

            /// <summary>
            /// Written out because declaring the positional constructor below would otherwise
            /// remove the implicit parameterless one.
            /// </summary>
            public AttackMovementParameters()
            {
            }

            /// <summary>
            /// Used by the default table. Effects keeps the empty EffectParams from its field
            /// initializer, so these entries play no named effects unless the serialized data fills
            /// them in.
            /// </summary>
            public AttackMovementParameters(SkillSequence movement,
                bool approachEnabled, float approachDistance, float approachMaxDistance, float approachDuration,
                bool returnEnabled, float returnDuration,
                int attackAnimationIndex, int takeDamageAnimationIndex)
            {
                Movement = movement;
                ApproachEnabled = approachEnabled;
                ApproachDistance = approachDistance;
                ApproachMaxDistance = approachMaxDistance;
                ApproachDuration = approachDuration;
                ReturnEnabled = returnEnabled;
                ReturnDuration = returnDuration;
                AttackAnimationIndex = attackAnimationIndex;
                TakeDamageAnimationIndex = takeDamageAnimationIndex;
            }
        }

        /// <summary>
        /// Start adds each entry with Dictionary.Add keyed by Movement, so two entries with the
        /// same sequence throw, and a sequence with no entry makes the _attackMovement lookups
        /// throw. The Preferred row is needed because ApplySkill looks up damage.Sequence without
        /// first resolving Preferred.
        /// </summary>
        [SerializeField] private AttackMovementParameters[] _attackMovementParameters =
        {
            new AttackMovementParameters(SkillSequence.Disabled,
                false, 0, float.MaxValue, 0,
                false, 0,
                0, 0),
            new AttackMovementParameters(SkillSequence.Melee,
                true, 0.5f, float.MaxValue, 1,
                true, 1,
                1, 1),
            new AttackMovementParameters(SkillSequence.Ranged,
                false, 0, float.MaxValue, 0,
                false, 0,
                2, 2),
            new AttackMovementParameters(SkillSequence.Grab,
                true, -0.5f, float.MaxValue, 1,
                false, 1,
                0, 3),
            new AttackMovementParameters(SkillSequence.Preferred,
                false, 0, float.MaxValue, 0,
                false, 0,
                0, 0)
        };

        /// <summary>
        /// Handed to EvidenceGatheringPopup.Init by HandleMoment when an evidence gathering moment
        /// runs.
        /// </summary>
        [SerializeField] private CameraController _evidenceGatheringCameraController;
        [SerializeField] private CameraEntryController _evidenceGatheringEntry;

        /// <summary>
        /// Lookup from sequence to movement parameters, rebuilt from _attackMovementParameters in
        /// Start.
        /// </summary>
        private Dictionary<SkillSequence, AttackMovementParameters> _attackMovement =
            new Dictionary<SkillSequence, AttackMovementParameters>();

        /// <summary>
        /// Track ids started by HandleVictory and HandleDefeat after every playing track has been
        /// stopped.
        /// </summary>
        [SerializeField] private string _victoryMusicTrack;
        [SerializeField] private string _defeatMusicTrack;

        /// <summary>
        /// Pool of Actor objects. Only the first _actorsCount are live: CreateActor reuses entries
        /// past that count, and ReleaseActor swaps a released actor just past it. UpdateActors,
        /// SetWave, FindActor(ui) and the preview loops walk the whole list instead.
        /// </summary>
        private List<Actor> _actors = new List<Actor>();
        private int _actorsCount;
        /// <summary>
        /// Navigation tag bitmasks read once in Start. They are ORed together to build the tag
        /// queries for spawn nodes and ready nodes.
        /// </summary>
        private int _tagSpawn;
        private int _tagCombat;
        /// <summary>
        /// Four team masks and six wave masks. CreateActor indexes them modulo their lengths, so
        /// team 4 reuses the Team1 mask and wave 6 reuses Wave1.
        /// </summary>
        private int[] _tagTeam;
        private int[] _tagWave;
        /// <summary>
        /// Unions of all team masks and of all wave masks. PerformAttack removes the attacker's own
        /// team from _tagAnyTeam to get the enemy node tags.
        /// </summary>
        private int _tagAnyTeam;
        private int _tagAnyWave;
        /// <summary>
        /// Static flag read in Start. When it is set and the model already holds a combat, the
        /// battle is rebuilt by replaying recorded actions instead of waiting for fresh ones.
        /// </summary>
        public static bool resume = false;
        /// <summary>
        /// True while an attack's reached animation is running. OnUnitTakeDamage then skips its own
        /// popup, because ApplySkill shows one popup per hit itself.
        /// </summary>
        private bool _attackAnimationPlaying;
        /// <summary>
        /// Update dequeues turn actions only while this is true. It is false during the resume
        /// replay, which drives PerformTurnAction itself, and after victory or defeat.
        /// </summary>
        private bool _combatRunning = true;

        /// <summary>
        /// Cached waits filled by AllocateDelays; they are null until Start has run.
        /// </summary>
        private WaitForSeconds _turnDurationWait;
        private WaitForSeconds _playerInputDelayWait;
        private WaitForSeconds _resultScreenDelayWait;

        /// <summary>
        /// First ConfigList entry; UpdateActors divides action clocks by its CombatTurnClockMax.
        /// </summary>
        private Config _config;
        /// <summary>
        /// Backing field for CombatCamera, filled lazily.
        /// </summary>
        private CombatCameraController _combatCamera;

        /// <summary>
        /// True during the resume replay. It forces attack sequences to Disabled and skips camera
        /// focus, targeting, moments and team control changes, so recorded turns replay as fast as
        /// possible.
        /// </summary>
        private bool _playbackOn;
        /// <summary>
        /// Number of visual actions still running. Update dequeues a new action only when it is
        /// zero or less, and PerformAttack takes a snapshot of it so it can wait for sub-actions
        /// that skills start through the proxy callbacks.
        /// </summary>
        private int _totalActionsPlaying;

        /// <summary>
        /// Single-entry cache for FindSpawnNodes: the list is refilled in place only when the
        /// requested tags differ from the last query.
        /// </summary>
        private List<int> _spawnNodes = new List<int>();
        private int _spawnNodesTags;
        private int _spawnNodesDisallowedTags;

        /// <summary>
        /// Ready node lists keyed by tag mask; each is computed on first request and then kept for
        /// the rest of the scene.
        /// </summary>
        private Dictionary<int, List<int>> _readyNodes = new Dictionary<int, List<int>>();

        /// <summary>
        /// Actors still travelling between waves. It goes up in _startMovingActor and down in
        /// _endMovingActor, and WaitForMovingUnits waits for it to reach zero.
        /// </summary>
        private int _movingActorsCount;
        /// <summary>
        /// Per-navigator stack of active skill playbacks. The top entry is the one a
        /// DestinationReached callback refers to, and skills nested inside an attack push further
        /// entries.
        /// </summary>
        private readonly Dictionary<UnitNavigator, Stack<SkillPlayback>> _currentAttacks =
            new Dictionary<UnitNavigator, Stack<SkillPlayback>>();

        /// <summary>
        /// Reused SkillPlayback objects. The first _skillPlaybackPoolCount entries are in use, and
        /// every entry's PoolIndex equals its position in the list.
        /// </summary>
        private readonly List<SkillPlayback> _skillPlaybackPool = new List<SkillPlayback>();
        private ObjectPool<CombatUnitDamageEffect> _takeDamageEffects;
        private ObjectPool<CombatUnitStatEffect> _statEffects;
        private int _skillPlaybackPoolCount;

        /// <summary>
        /// Zeroes the vertical part of a direction, so LookRotation turns units only around the
        /// vertical axis.
        /// </summary>
        private readonly Vector3 _actorRotateScaleFactor = new Vector3(1, 0, 1);

        /// <summary>
        /// Unit index from the last SetNextAttacker action, or -1. HandlePlayerAttack uses it to
        /// open targeting for that unit early when _showSkillButtonsInAdvance is set.
        /// </summary>
        private int _nextAttacker = -1;
        /// <summary>
        /// Wave from the last SetWave action, or -1 before any. Newly created actors take their
        /// wave tag from it, and HandleCombatReady sends the ready command only for wave 0.
        /// </summary>
        private int _currentWaveIndex = -1;

        /// <summary>
        /// Set from the popup-open callback in Start_Targeting. Update returns early and
        /// coResumeBattle waits while it is null, because PerformTurnAction calls into it.
        /// </summary>
        private CombatHUD _hud;

        /// <summary>
        /// State of one skill animation in progress, taken from _skillPlaybackPool and pushed onto
        /// the attacker's _currentAttacks stack.
        /// </summary>
        private class SkillPlayback
        {
            /// <summary>
            /// Position in _skillPlaybackPool; _releasePlayback rewrites it when it swaps entries.
            /// </summary>
            internal int PoolIndex;

            public Actor Attacker;
            public Actor Target;
            public ISkill Skill;
            /// <summary>
            /// Sequence after resolution: Preferred is replaced by the attacker's preferred
            /// sequence, and everything becomes Disabled during playback.
            /// </summary>
            public SkillSequence Sequence;
            public bool TriggerUseSkill;
            /// <summary>
            /// True while approach or return movement, or the reached animation, is running.
            /// _waitForAttackMovement spins until _resetAttackPlaying clears it.
            /// </summary>
            public bool AnimationPlaying;
            public ISkillContext Context;
            /// <summary>
            /// Value of _skillApplyDepth taken when this attack began.
            /// </summary>
            public int ApplyDepth;
        }

        /// <summary>
        /// Teams in DefineTeam order. Throughout the class the opposing or non-target team is the
        /// next one by index, wrapping: with two teams, team 1 faces team 0.
        /// </summary>
        private List<Team> _teams = new List<Team>();

        /// <summary>
        /// Visual side of a model team. Team 0 is the only one with IsNPC false, because DefineTeam
        /// sets IsNPC from the team count.
        /// </summary>
        public class Team
        {
            public int Index;
            public bool IsNPC;
            public bool IsPlayerControlled;
            /// <summary>
            /// The team member most recently chosen as a target. ValidateCurrentTargetAndSkill
            /// restores it as the selection when it is still valid.
            /// </summary>
            public Actor CurrentTarget;
            public List<Unit> Units = new List<Unit>();
            /// <summary>
            /// Stats of this team's spawned units, appended in _spawnUnit and handed to every
            /// ProxyContext as the team lists.
            /// </summary>
            public List<CharacterStats> UnitStats = new List<CharacterStats>();
        }

        /// <summary>
        /// Units indexed by the model's unit index, which every turn action's UnitIndex and
        /// TargetIndex refer to.
        /// </summary>
        private List<Unit> _units = new List<Unit>();

        /// <summary>
        /// Visual side of a model unit. Actor stays null from DefineUnit until the unit's spawn
        /// action has run.
        /// </summary>
        public class Unit
        {
            public string CharacterId;
            public string CharacterVisualId;
            public int IndexWithinTeam;
            public Actor Actor;
            public Team Team;

            /// <summary>
            /// Skills from DefineSkill actions. They are copied into the actor's AvailableSkills
            /// when the unit spawns, after which skill add, replace and remove events change only
            /// the actor's list.
            /// </summary>
            public readonly List<ISkill> DefinedSkills = new List<ISkill>();

            /// <summary>
            /// Reads through Actor, so it throws before the unit has spawned; LogSkill falls back
            /// to DefinedSkills in that case.
            /// </summary>
            public List<ISkill> AvailableSkills
            {
                get { return Actor.AvailableSkills; }
            }

            public CharacterStats Stats
            {
                get { return Actor.Unit.Stats; }
            }
        }

        /// <summary>
        /// Turn counter starting at 1. AdvanceTurn increments it and OnEnable resets it; it is
        /// stamped on attackers as LastSkillTurnIndex and printed by Log.
        /// </summary>
        private int _turnIndex = 1;

        /// <summary>
        /// Cleared while UpdateDamageEstimates runs a simulated skill, so stat and skill callbacks
        /// raised by the simulation show no popups and change no skill lists.
        /// </summary>
        private bool _damageAnimationsEnabled = true;

        public bool UseDash
        {
            get { return _useDash; }
            // Changes only the field; nothing here writes the value back to the preference read in
            // Start.
            set
            {
                if (_useDash != value)
                {
                    _useDash = value;
                }
            }
        }

        private bool _actorsEnabled = true;

        /// <summary>
        /// Shows or hides the overlay and the character object of every live actor. HandleMoment
        /// hides them during dialogue and evidence popups, and EndCombat hides them for the result
        /// screen.
        /// </summary>
        public bool ActorsEnabled
        {
            get { return _actorsEnabled; }
            set
            {
                if (_actorsEnabled != value)
                {
                    _actorsEnabled = value;
                    for (int i = 0; i < _actorsCount; ++i)
                    {
                        _actors[i].UI.gameObject.SetActive(value);
                        _actors[i].Unit.Character.gameObject.SetActive(value);
                    }
                }
            }
        }

        public bool PlaybackOn
        {
            get { return _playbackOn; }
        }

        /// <summary>
        /// Finds the scene's camera controller on first use, or creates one on a new GameObject if
        /// none exists, and caches the result.
        /// </summary>
        private CombatCameraController CombatCamera
        {
            get
            {
                if (_combatCamera == null)
                {
                    _combatCamera = FindObjectOfType<CombatCameraController>();
                }

                if (_combatCamera == null)
                {
                    GameObject obj = new GameObject("CombatCameraController");
                    _combatCamera = obj.AddComponent<CombatCameraController>();
                }

                return _combatCamera;
            }
        }

        /// <summary>
        /// Asks for the HUD first, then builds the pools, tag masks, movement table, cached waits
        /// and config that turn actions depend on. Only then does it choose between replaying a
        /// saved battle and waiting for a fresh one.
        /// </summary>
        private void Start()
        {
            // The stored preference wins over the serialized value, which only serves as the
            // default when no preference exists.
            _useDash = PlayerPrefs.GetInt("useDashInCombat", _useDash ? 1 : 0) == 1;
            Start_Targeting();

            // Pools created from the serialized prefabs; CreateInstance is called on them for
            // every popup.
            _takeDamageEffects = new ObjectPool<CombatUnitDamageEffect>(_takeDamageEffectPrefab);
            _statEffects = new ObjectPool<CombatUnitStatEffect>(_statEffectPrefab);

            _tagSpawn = UnitNavigationTagNames.Instance.TagToMask("Spawn");
            _tagCombat = UnitNavigationTagNames.Instance.TagToMask("Combat");
            _tagTeam = new[]
            {
                UnitNavigationTagNames.Instance.TagToMask("Team1"),
                UnitNavigationTagNames.Instance.TagToMask("Team2"),
                UnitNavigationTagNames.Instance.TagToMask("Team3"),
                UnitNavigationTagNames.Instance.TagToMask("Team4")
            };
            _tagWave = new[]
            {
                UnitNavigationTagNames.Instance.TagToMask("Wave1"),
                UnitNavigationTagNames.Instance.TagToMask("Wave2"),
                UnitNavigationTagNames.Instance.TagToMask("Wave3"),
                UnitNavigationTagNames.Instance.TagToMask("Wave4"),
                UnitNavigationTagNames.Instance.TagToMask("Wave5"),
                UnitNavigationTagNames.Instance.TagToMask("Wave6")
            };
            // If the team masks were 0x1, 0x2, 0x4 and 0x8, these loops would give _tagAnyTeam
            // 0xF, and PerformAttack would then compute 0xF & ~0x1 = 0xE as the enemy tags for a
            // Team1 attacker.
            _tagAnyTeam = 0;
            foreach (int tag in _tagTeam)
            {
                _tagAnyTeam |= tag;
            }

            _tagAnyWave = 0;
            foreach (int tag in _tagWave)
            {
                _tagAnyWave |= tag;
            }

            // Cleared before refilling because Add throws on a key that is already present.
            _attackMovement.Clear();
            foreach (AttackMovementParameters param in _attackMovementParameters)
            {
                _attackMovement.Add(param.Movement, param);
            }

            AllocateDelays();

            // Takes the first entry of the loaded ConfigList.
            _config =
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>(
                    "BinaryGed/ConfigList")[0];

            // _combatRunning is cleared so that Update leaves the recorded actions to
            // coResumeBattle, which sets it again when the replay is finished.
            if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat != null && resume)
            {
                _combatRunning = false;
                resumeBattle();
            }
            else
            {
                // A fresh battle only needs the loading screen closed once team selection is gone;
                // Update starts dequeuing as soon as the HUD exists.
                StartCoroutine(WaitForTeamSelectionToClose());
            }
        }

        /// <summary>
        /// Polls once per frame while the team selection popup is open, then closes the loading
        /// screen.
        /// </summary>
        private IEnumerator WaitForTeamSelectionToClose()
        {
            while (SingletonMonoBehaviour<PopupManager>.Instance.IsOpen<TeamSelectionPopup3D>())
            {
                yield return null;
            }

            SingletonMonoBehaviour<PopupManager>.Instance.Close<LoadingScreen>();
        }

        /// <summary>
        /// When set, PlayerInput actions start autoplay instead of waiting for touches, and
        /// EndCombat opens the debug battle selection instead of the mission end popup.
        /// </summary>
        public static bool RunInTestMode = false;

        private void resumeBattle()
        {
            StartCoroutine(coResumeBattle());
        }

        /// <summary>
        /// Rebuilds the scene of an interrupted battle by replaying its recorded turn actions with
        /// animations disabled and time sped up, then continues from the last one.
        /// </summary>
        private IEnumerator coResumeBattle()
        {
            SingletonMonoBehaviour<GameManager>.Instance.UpdateLoadingStep("coResumeBattle");
            Stopwatch watch = Stopwatch.StartNew();

            CombatModel combat = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat;

            // Starts the cursor after the recorded actions. The replay below indexes TurnActions
            // directly, and the cursor is set again when the replay ends.
            _turnActionIndex = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.TurnActions.Count;
            Debug.Log("Resuming battle from: " + _turnActionIndex);
            
            // Set by the model-loading callbacks, which may run on a later frame; the coroutine
            // waits for it below.
            bool resumeStarted = false;
            // Each mission type waits for its own model and issues ResumeCombatCommand with that
            // model in its argument slot and nulls in the others. Debug battles issue the command
            // at once, and any other type throws.
            switch (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CurrentBattleType)
            {
                case PegasusModel.CombatMissionType.SoloClueMission:
                    SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.SoloClueModelDynamic,
                        (model) =>
                        {
                            var soloClueMission = model.GetMissionByRefId(
                                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CurrentBattleRefId);
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new ResumeCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                    model, soloClueMission, null, null, null, null));
                            resumeStarted = true;
                        });
                    break;
                case PegasusModel.CombatMissionType.CaseFileMission:
                    SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CaseContainerDynamic,
                        (model) =>
                        {
                            var caseProgressionModel =
                                model.GetCurrentCase(
                                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new ResumeCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                    null,
                                    null,
                                    caseProgressionModel,
                                    null, null, null));
                            resumeStarted = true;
                        });
                    break;
                case PegasusModel.CombatMissionType.DailyDungeon:
                    SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.DailyDungeonDynamic,
                        (model) =>
                        {
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new ResumeCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                    null,
                                    null,
                                    null,
                                    model, null, null));
                            resumeStarted = true;
                        });
                    break;
                case PegasusModel.CombatMissionType.FTUEBattle:
                    SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.FTUEBattlesModelDynamic,
                                (model) =>
                                {
                                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                        new ResumeCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                            null,
                                            null,
                                            null,
                                            null, 
                                            model, model.GetCurrentFTUEBattleDetails()));

                                    resumeStarted = true;
                                });
                    break;
                case PegasusModel.CombatMissionType.Debug:
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new ResumeCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                    null,
                                    null,
                                    null,
                                    null, null, null));
                    resumeStarted = true;
                    break;
                default:
                    throw new Exception("Unknown battle type");
            }

            // PerformTurnAction calls into the HUD, so the replay also waits for Start_Targeting's
            // callback.
            while (!resumeStarted)
                yield return null;
            while (_hud == null)
                yield return null;

            // Fast-forward: time runs thirty times faster with no frame cap and no vsync. The
            // previous frame rate and vsync count are saved here and restored after the replay.
            _playbackOn = true;
            Time.timeScale = 30;
            int frameRate = Application.targetFrameRate;
            Application.targetFrameRate = -1;
            int vsync = QualitySettings.vSyncCount;
            QualitySettings.vSyncCount = 0;
            int lastIndex = 0;

            // Each CombatRunResumeCommand moves the model on and sets CurrentResumeReturnIndex to
            // the last action of the next chunk. The loop plays each inclusive range from
            // lastIndex to endIndex, waiting until every action's coroutines have finished: if the
            // first index is 12, actions 0 to 12 play and lastIndex becomes 13.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                new CombatRunResumeCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
            int endIndex = combat.CurrentResumeReturnIndex;
            while (lastIndex <= combat.TurnActions.Count)
            {
                for (int i = lastIndex; i <= endIndex; i++)
                {
                    CombatTurnAction action = combat.TurnActions[i];
                    PerformTurnAction(combat, action);
                    while (_totalActionsPlaying > 0) yield return null;
                }

                lastIndex = endIndex + 1;
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                    new CombatRunResumeCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
                endIndex = combat.CurrentResumeReturnIndex;
                // Stops once the chunk end reaches the last recorded action; any range not yet
                // played is handled below.
                if (endIndex >= combat.TurnActions.Count - 1)
                    break;
                yield return null;
            }

            // Plays the final range the loop left unplayed after its break.
            if (lastIndex <= endIndex)
            {
                for (int i = lastIndex; i <= endIndex; i++)
                {
                    CombatTurnAction action = combat.TurnActions[i];
                    PerformTurnAction(combat, action);
                    while (_totalActionsPlaying > 0) yield return null;
                }
            }

            // Restores the frame rate, vsync and time scale saved before the replay.
            Application.targetFrameRate = frameRate;
            QualitySettings.vSyncCount = vsync;
            Time.timeScale = 1;

            watch.Stop();
            long elapsedMs = watch.ElapsedMilliseconds;

            // Reports how long the replay took in milliseconds.
            ClientAnalyticsManager.Instance.CreateEvent("BattleRewindDuration")
                .AddProperty("Duration", elapsedMs);

            Debug.LogWarning("Rewinding took: " + (elapsedMs / 1000f) + " seconds");

            _hud.HideRewindDimmer();

            SingletonMonoBehaviour<PopupManager>.Instance.Close<Pegasus.UX.Popup.LoadingScreen>();
            SingletonMonoBehaviour<GameManager>.Instance.UpdateLoadingStep("CombatReady");
            // Gives control back to Update. _turnActionIndex points after the recorded actions, so
            // only actions appended later get dequeued.
            _playbackOn = false;
            _combatRunning = true;

            _turnActionIndex = combat.TurnActions.Count;
            // The last recorded action decides how to continue: pending player input reopens
            // targeting, a finished battle does nothing, and anything else asks the model to
            // advance.
            CombatTurnAction lastAction = combat.TurnActions[combat.TurnActions.Count - 1];
            if (lastAction.Type == CombatModel.ActionType.PlayerInput)
            {
                yield return StartCoroutine(HandlePlayerAttack(_units[lastAction.UnitIndex].Actor));
            }
            else if (lastAction.Type == CombatModel.ActionType.Victory || lastAction.Type == CombatModel.ActionType.Defeat)
            {
                //Do nothing if victorious or defeated
                yield break;
            }
            else
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                    new AdvanceCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
            }
        }

        /// <summary>
        /// Returns the shared _spawnNodes list, which is refilled only when the tags differ from
        /// the previous call. A caller must not keep it across calls made with other tags.
        /// </summary>
        protected List<int> FindSpawnNodes(int allowedTags, int disallowedTags = 0)
        {
            if (_spawnNodesTags != allowedTags || _spawnNodesDisallowedTags != disallowedTags)
            {
                _spawnNodesTags = allowedTags;
                _spawnNodesDisallowedTags = disallowedTags;
                UnitNavigation.Instance.FindAllNodesWithTag(ref _spawnNodes, allowedTags, disallowedTags);
            }

            return _spawnNodes;
        }

        /// <summary>
        /// Ready nodes are looked up once per mask and cached for good. A later change to node tags
        /// is not seen.
        /// </summary>
        protected List<int> FindReadyNodes(int allowedTags)
        {
            List<int> nodes;
            if (_readyNodes.TryGetValue(allowedTags, out nodes))
            {
                return nodes;
            }

            nodes = new List<int>();
            _readyNodes[allowedTags] = nodes;
            UnitNavigation.Instance.FindAllNodesWithTag(ref nodes, allowedTags, 0);
            return nodes;
        }

        protected int FindReadyNode(int allowedTags, Actor actor)
        {
            return FindReadyNode(allowedTags, actor.IndexWithinTeam);
        }

        /// <summary>
        /// Prefers the node whose CharacterIndex equals indexWithinTeam + 1, since node numbers
        /// count from 1. Otherwise it wraps: with three nodes and no match, index 4 gets nodes[1].
        /// </summary>
        protected int FindReadyNode(int allowedTags, int indexWithinTeam)
        {
            List<int> nodes = FindReadyNodes(allowedTags);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (UnitNavigation.Instance.Nodes[nodes[i]].CharacterIndex == indexWithinTeam + 1)
                {
                    return nodes[i];
                }
            }

            // Needs at least one node for the mask, because the modulo divides by the node count.
            return nodes[indexWithinTeam % nodes.Count];
        }


        /// <summary>
        /// Unsubscribes itself so each _startMovingActor registration is counted down exactly once.
        /// </summary>
        private void _endMovingActor(UnitNavigator navigator, UnitNavigation.Node node)
        {
            navigator.DestinationReached.RemoveListener(_endMovingActor);
            --_movingActorsCount;
        }

        /// <summary>
        /// Must be paired with a travel request whose arrival raises DestinationReached, or
        /// _movingActorsCount never drops back.
        /// </summary>
        private void _startMovingActor(Actor actor)
        {
            actor.Navigator.DestinationReached.AddListener(_endMovingActor);
            ++_movingActorsCount;
        }

        /// <summary>
        /// Handles UnitSpawn: loads the character's visual prefab, builds its CombatUnit with a
        /// copy of the spawn stats, wires stat callbacks, creates the Actor for the current wave
        /// and places it on a spawn node. The counter stays raised while loading, so no later
        /// action runs before the unit exists.
        /// </summary>
        protected IEnumerator _spawnUnit(CombatModel combat, CombatTurnAction action)
        {
            _totalActionsPlaying++;
            Log(1, string.Format("Spawn unit: {0}", LogCharacter(action.UnitIndex)));

            Unit unit = _units[action.UnitIndex];
            Team team = unit.Team;
            string characterId = combat.GetCharacterId(action.UnitIndex);
            unit.CharacterId = characterId;
            unit.CharacterVisualId = combat.GetCharacterVisualId(action.UnitIndex);

            GameObject prefab = null;
            // The loader may deliver the prefab on a later frame; until then this coroutine keeps
            // _totalActionsPlaying raised and Update takes no further action.
            SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(unit.CharacterVisualId, go => { prefab = go; });

            while (prefab == null)
            {
                Log(2, "Loading character " + characterId);
                yield return null;
            }

            GameObject navigatorObj = Instantiate(prefab);
            Pegasus.Model.Combat.CombatModel.Unit character = combat.Units[action.UnitIndex];
            // The CombatUnit and UnitNavigator are added to the new instance at runtime. The Stats
            // object is built from the action's stats, so this unit has its own object.
            CombatUnit combatUnit = navigatorObj.AddComponent<CombatUnit>();
            combatUnit.Character = navigatorObj.GetComponent<CharacterAnimation>();
            combatUnit.Navigator = navigatorObj.AddComponent<UnitNavigator>();
            combatUnit.Stats = new CharacterStats(action.CharacterStats);

            // These registrations are what turn model-side damage, stat changes and skill changes
            // into popups, overlay updates and skill list edits.
            combatUnit.Stats.OnTakeDamage.Add(OnUnitTakeDamage);
            combatUnit.Stats.OnApplyStat.Add(OnApplyStat);
            combatUnit.Stats.OnUnapplyStat.Add(OnUnapplyStat);
            combatUnit.Stats.OnAddOrReplaceSkill.Add(OnAddOrReplaceSkill);
            combatUnit.Stats.OnRemoveSkill.Add(OnRemoveSkill);
            combatUnit.Skills = combat.GetUnitSkills(action.UnitIndex);

            combatUnit.SetupAnimations();

            // CreateActor takes wave tags from _currentWaveIndex, so the SetWave action must come
            // before the units of that wave spawn.
            _units[action.UnitIndex].Actor = CreateActor(combatUnit, team.Index, _currentWaveIndex);
            _units[action.UnitIndex].Actor.Level = action.UnitLevel;
            _units[action.UnitIndex].Actor.UI.CharacterLevel = action.UnitLevel.ToString();
            _units[action.UnitIndex].Actor.Rarity = action.UnitRarity;
            // The Actor may be a reused pool entry, so its skill list is cleared before being
            // filled with the unit's defined skills.
            _units[action.UnitIndex].AvailableSkills.Clear();
            _units[action.UnitIndex].AvailableSkills.AddRange(_units[action.UnitIndex].DefinedSkills);
            // Added only now, so proxy contexts see a team's units only after they have spawned.
            team.UnitStats.Add(combatUnit.Stats);

            DisableTargetingSkillPreview();

            // The move coroutine completes within its first step, so nothing waits on it before
            // the counter is lowered.
            StartCoroutine(MoveToSpawnNode(_units[action.UnitIndex].Actor));

            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Picks a spawn node tagged with the actor's team and wave and the spawn tag, spreading
        /// team members by index: the fifth member (index 4) with three nodes gets the second node.
        /// </summary>
        protected IEnumerator MoveToSpawnNode(Actor actor)
        {
            _totalActionsPlaying++;
            List<int> spawnNodes = FindSpawnNodes(actor.TeamTag | actor.WaveTag | _tagSpawn);
            int spawnNodeCount = spawnNodes.Count;
            // Needs at least one matching spawn node, since the modulo divides by the count.
            actor.Navigator.MoveToNode(spawnNodes[actor.IndexWithinTeam % spawnNodeCount]);
            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Replay-time placement on the ready node, using MoveToNode instead of the timed TravelTo,
        /// then turning toward the next team's ready node for within-team index 1 so the unit faces
        /// the enemy side.
        /// </summary>
        protected IEnumerator MoveToReadyNode(Actor actor)
        {
            _totalActionsPlaying++;

            int readyNode = FindReadyNode(actor.TeamTag | actor.WaveTag | _tagCombat, actor);
            actor.Navigator.MoveToNode(readyNode);

            // The facing reference is the ready node for within-team index 1 of the next team by
            // index.
            int enemyReadyNode = FindReadyNode(_tagTeam[(actor.Team.Index + 1) % _teams.Count] | _tagCombat,
                1);

            UnitNavigation nav = UnitNavigation.Instance;
            UnitNavigation.Node enemyNode = nav.Nodes[enemyReadyNode];
            
            actor.Navigator.IgnoreTargetRotation = false;
            actor.Navigator.RotateTo(Quaternion.LookRotation(
                    Vector3.Scale(_actorRotateScaleFactor, enemyNode.Position - actor.Navigator.Position).normalized),
                false);

            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Live-play walk to the ready node. The actor counts as moving until DestinationReached
        /// fires, and its speed is set so the trip takes _intermissionActorMoveDuration. The camera
        /// follows only when asked, which PerformTurnAction does for team 0.
        /// </summary>
        protected IEnumerator TravelToReadyNode(Actor actor, bool allowCameraFocus)
        {
            _totalActionsPlaying++;

            UnitNavigation nav = UnitNavigation.Instance;
            int readyNode = FindReadyNode(actor.TeamTag | actor.WaveTag | _tagCombat, actor);
            _startMovingActor(actor);
            actor.Navigator.TravelTo(readyNode, false);
            // Speed is set after TravelTo so it can be derived from the path that call just set
            // up.
            actor.Navigator.SetMovementSpeedForTravelTime(_intermissionActorMoveDuration);
            if (allowCameraFocus)
            {
                CombatCamera.FocusCameraFollowUnitUntilDestination(actor);
            }

            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Runs for a WaitForMovingUnits action; the raised counter keeps Update from dequeuing
        /// until every walking actor has arrived.
        /// </summary>
        protected IEnumerator WaitForMovingUnits()
        {
            _totalActionsPlaying++;
            while (_movingActorsCount > 0)
            {
                yield return null;
            }

            _totalActionsPlaying--;
        }

        /// <summary>
        /// Restarts every actor's popup stacking at slot 0, so each skill application stacks its
        /// popups from the bottom.
        /// </summary>
        private void ResetStatusEffectIndex()
        {
            for (int i = 0; i < _actorsCount; i++)
            {
                _actors[i].StatusEffectIndex = 0;
            }
        }

        /// <summary>
        /// Model-side damage callback. It ignores unknown or already dead actors and shows a
        /// total-damage popup only when no attack animation is running, then refreshes bars and
        /// death or revive state through UpdateActors.
        /// </summary>
        private void OnUnitTakeDamage(CharacterStats stats, Damage damage)
        {
            Actor actor = FindActor(stats);
            if (actor == null || !actor.IsAlive)
            {
                return;
            }

            if (!_attackAnimationPlaying)
            {
                CombatUnitDamageEffect effect = _takeDamageEffects.CreateInstance();
                // The popup shows the absolute total as direct damage, whatever the damage types
                // were.
                Damage effectDamage = new Damage { Direct = damage.AbsoluteTotal };
                effect.Play(actor.Unit.transform.position, actor.StatusEffectIndex++, effectDamage);
            }

            UpdateActors();
        }

        /// <summary>
        /// Model-side stat change callback. A rise in Health shows a damage popup with negative
        /// Direct: old 80 and new 95 give Direct -15. Health drops show nothing here,
        /// DamageOverTime changes are ignored, and any other stat shows a stat popup with its new
        /// value and delta.
        /// </summary>
        private void OnApplyStat(CharacterStats stats, StatName statName, StatField field, FixedPoint oldValue)
        {
            if (!_damageAnimationsEnabled)
            {
                return;
            }

            Actor actor = FindActor(stats);
            if (actor == null)
            {
                return;
            }

            Log(1, "Apply stat: " + Localization.Instance.GetStatName(statName) + " (" + (int)statName + ")." + field +
                   ": " + oldValue + " -> " + stats[statName][field]);

            FixedPoint value = stats[statName][field];

            // The value is read before the branch so the health and stat popups compare the same
            // new value with oldValue.
            if (statName == StatName.Health)
            {
                FixedPoint diff = oldValue - value;
                if (diff < 0)
                {
                    Damage damage = new Damage { Direct = oldValue - value };
                    CombatUnitDamageEffect effect = _takeDamageEffects.CreateInstance();
                    effect.Play(actor.Unit.transform.position, actor.StatusEffectIndex++, damage);
                }
            }
            else if (statName != StatName.DamageOverTime)
            {
                // The stat popup takes the next slot, and the slot then wraps modulo
                // _maxSimultaneousStatusEffects.
                CombatUnitStatEffect effect = _statEffects.CreateInstance();
                effect.Play(actor.Unit.transform.position, actor.StatusEffectIndex++, statName, value, value - oldValue);
                actor.StatusEffectIndex %= _maxSimultaneousStatusEffects;
                actor.UI.SetEffects(actor.Stats);
            }
        }

        /// <summary>
        /// Removal of a stat only refreshes the effect icons; no popup is shown.
        /// </summary>
        private void OnUnapplyStat(CharacterStats stats, StatName statName, StatField field, FixedPoint oldValue)
        {
            if (!_damageAnimationsEnabled)
            {
                return;
            }

            Actor actor = FindActor(stats);
            if (actor == null)
            {
                return;
            }

            Log(1, "Unapply stat (" + actor.Index + "): " + Localization.Instance.GetStatName(statName) + " (" +
                   (int)statName + ")." + field + ": " + oldValue + " -> " + stats[statName][field]);

            actor.UI.SetEffects(actor.Stats);
        }

        private void OnAddOrReplaceSkill(CharacterStats stats, ISkill skill)
        {
            if (!_damageAnimationsEnabled)
            {
                return;
            }

            // A skill with ReplaceId above zero first overwrites an existing entry with its own
            // Id, otherwise the entry whose Id equals its ReplaceId; if neither is present,
            // nothing is added. Replacing in place keeps the list positions that AllowedTargets
            // bitmasks and LastSelectedSkillIndex rely on.
            Actor actor = FindActor(stats);

            // Handle upgradeable skills using ReplaceId
            if (skill.ReplaceId > 0)
            {
                // Try to replace the skill
                int index = actor.AvailableSkills.FindIndex(s => s.Id == skill.Id);
                if (index != -1)
                {
                    Log(1, "Replace skill(skipped): " + skill.ReplaceId + " -> " + skill.Id);
                    actor.AvailableSkills[index] = skill;
                }
                else
                {
                    index = actor.AvailableSkills.FindIndex(s => s.Id == skill.ReplaceId);
                    if (index != -1)
                    {
                        Log(1, "Replace skill: " + skill.ReplaceId + " -> " + skill.Id);
                        actor.AvailableSkills[index] = skill;
                    }
                }
            }
            else
            {
                // Skills without a ReplaceId are appended at the end of the list.
                Log(1, "Add skill: " + skill.Id);
                actor.AvailableSkills.Add(skill);
            }
        }

        /// <summary>
        /// Removes by reference. Later skills move down one position, which shifts their bit in
        /// AllowedTargets masks built afterwards.
        /// </summary>
        private void OnRemoveSkill(CharacterStats stats, ISkill skill)
        {
            Actor actor = FindActor(stats);

            Log(1, "Remove skill: " + skill.Id);
            actor.AvailableSkills.Remove(skill);
        }

        /// <summary>
        /// Takes the next free pool entry, appending a new one when all are in use; the new entry's
        /// PoolIndex is its list position.
        /// </summary>
        private SkillPlayback _allocatePlayback(Actor attacker, Actor target, ISkill skill, SkillSequence sequence,
            bool triggerUseSkill, ISkillContext context, int applyDepth)
        {
            // The pool only grows. Entries at positions past _skillPlaybackPoolCount are free and
            // are reused before any new one is made.
            if (_skillPlaybackPoolCount >= _skillPlaybackPool.Count)
            {
                _skillPlaybackPool.Add(new SkillPlayback { PoolIndex = _skillPlaybackPoolCount });
            }

            SkillPlayback p = _skillPlaybackPool[_skillPlaybackPoolCount++];
            p.Attacker = attacker;
            p.Target = target;
            p.Skill = skill;
            p.Sequence = sequence;
            p.TriggerUseSkill = triggerUseSkill;
            p.AnimationPlaying = false;
            p.Context = context;
            p.ApplyDepth = applyDepth;
            return p;
        }

        /// <summary>
        /// Swap-removal: the last in-use entry moves into the released slot and takes over its
        /// PoolIndex, and the released entry goes to the first free position. With three in use,
        /// releasing entry 0 moves entry 2 to slot 0 and the released one to slot 2.
        /// </summary>
        private void _releasePlayback(SkillPlayback playback)
        {
            // Releasing the last in-use entry also works: the entry is swapped with itself and
            // ends with PoolIndex equal to the new count.
            _skillPlaybackPool[playback.PoolIndex] = _skillPlaybackPool[--_skillPlaybackPoolCount];
            _skillPlaybackPool[playback.PoolIndex].PoolIndex = playback.PoolIndex;
            _skillPlaybackPool[playback.PoolIndex = _skillPlaybackPoolCount] = playback;
        }

        /// <summary>
        /// Linear search over live actors by stats reference; returns null when no live actor owns
        /// those stats.
        /// </summary>
        protected Actor FindActor(CharacterStats stats)
        {
            for (int i = 0; i < _actorsCount; i++)
            {
                if (_actors[i].Stats == stats)
                {
                    return _actors[i];
                }
            }

            return null;
        }

        protected Actor FindActor(UnitNavigator navigator)
        {
            for (int i = 0; i < _actorsCount; i++)
            {
                if (_actors[i].Navigator == navigator)
                {
                    return _actors[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Random source for live ProxyContexts. Each call draws with bounds 0 and 65536 from
        /// CombatRandom, which InitializeCombat creates, so that action must run first.
        /// </summary>
        private int _fetchNextRandomNumber()
        {
            return CombatRandom.GetRandomInRange(0, 65536);
        }

        /// <summary>
        /// Clears the flag on the top playback of this navigator, which lets _waitForAttackMovement
        /// end.
        /// </summary>
        private void _resetAttackPlaying(UnitNavigator unit, UnitNavigation.Node node)
        {
            _currentAttacks[unit].Peek().AnimationPlaying = false;
        }

        /// <summary>
        /// Nesting depth of ApplySkill and PerformAttack. Each records its own depth, waits until
        /// deeper work has lowered the counter back, then lowers it itself, so outer attacks finish
        /// last.
        /// </summary>
        private int _skillApplyDepth;
        /// <summary>
        /// -1 means no hit event has come in. HitEventCallback stores the hits left (0 or more),
        /// which lets ApplySkill pace hits by events instead of timing.
        /// </summary>
        private int _remainingHits;
        /// <summary>
        /// Start and end of the current attack window in Time.time seconds; ApplySkill holds each
        /// hit until the end time unless a hit event arrives.
        /// </summary>
        private float _currentAttackStartTime;
        private float _currentAttackEndTime;

        /// <summary>
        /// Steps a skill's Apply enumerator and turns each pending hit into popups, hit reactions
        /// and camera effects, paced by the attack window or hit events. Without a
        /// CombatAttackContext it runs Apply to completion at once. Either way it waits for deeper
        /// applies before lowering _skillApplyDepth.
        /// </summary>
        private IEnumerator ApplySkill(ISkillContext context, ISkill skill, bool triggerUseSkill)
        {
            // Popups for this application start again from slot 0 on every actor.
            ResetStatusEffectIndex();

            int applyDepth = ++_skillApplyDepth;
            CombatAttackContext combatContext = context as CombatAttackContext;

            // The enumerator is stepped by hand below, so each hit can be paced before Apply
            // continues.
            IEnumerator applyOp = skill.Apply(context, triggerUseSkill);
            // Contexts that are not CombatAttackContext are skill effects outside an attack
            // animation, so Apply runs in one step.
            if (combatContext == null)
            {
                while (applyOp.MoveNext())
                {
                } // There is no delay mechanism

                while (_skillApplyDepth > applyDepth) yield return null;
                --_skillApplyDepth;

                // Wait one frame to allow all side-effects to complete
                yield return null;
                yield break;
            }

            // The first hit waits for the timed window unless a hit event has arrived.
            _remainingHits = -1;

            CombatAttackContext.SkillEffectPending = false;
            do
            {
                // A positive count from a hit event is reset to -1, so the next hit waits again. A
                // count of 0 stays, and every later hit then skips the wait: a report of 2 leads
                // to another wait, a report of 0 releases the remaining hits at once.
                if (_remainingHits != 0)
                {
                    _remainingHits = -1; // If app side doesn't support hit events, just reset the value.
                }

                while (Time.time <= _currentAttackEndTime && _remainingHits == -1) yield return null;

                // Advances Apply until it marks a hit as pending. If Apply ends with nothing
                // pending, deeper applies are awaited and the coroutine returns after one more
                // frame.
                while (!CombatAttackContext.SkillEffectPending)
                {
                    if ((applyOp.MoveNext()) || (CombatAttackContext.SkillEffectPending)) continue;

                    while (_skillApplyDepth > applyDepth) yield return null;
                    --_skillApplyDepth;

                    // Wait one frame to allow all side-effects to complete
                    yield return null;
                    yield break;
                }

                // Targets hit since the last pending mark, with their split damage. Targets that
                // are not live actors are skipped.
                Dictionary<CharacterStats, CombatAttackContext.HitDamage> hitTargets = combatContext.HitTargets;

                if (hitTargets.Count > 0)
                {
                    int targetCount = hitTargets.Count;
                    foreach (KeyValuePair<CharacterStats, CombatAttackContext.HitDamage> target in hitTargets)
                    {
                        Actor actor = FindActor(target.Key);
                        if (null == actor)
                        {
                            continue;
                        }

                        CombatAttackContext.HitDamage hitDamage = target.Value;
                        // Asks HitDamage for four damage parts, one for each combination of its
                        // two flags: i = 0 gives false, false; 1 gives false, true; 2 gives true,
                        // false; 3 gives true, true. Only non-zero parts produce feedback.
                        for (int i = 0; i < 4; ++i)
                        {
                            Damage damage = hitDamage.GetDamage((i & 2) != 0, (i & 1) != 0);
                            if (!damage.IsZero())
                            {
                                // Each non-zero part waits for the camera spline to reach its hit
                                // point, so the popup lines up with the camera move.
                                yield return CombatCamera.WaitForCameraSplinePoint("Wait_For_Hit");
                                // A damage part tagged Preferred takes the preferred sequence of
                                // the actor being hit before the camera effect is chosen.
                                SkillSequence sequence = damage.Sequence == SkillSequence.Preferred
                                    ? actor.Stats.PreferredSequence
                                    : damage.Sequence;
                                // Disabled skills, and all skills during replay, play no camera
                                // skill effect.
                                if (skill.Sequence != SkillSequence.Disabled)
                                {
                                    MainCamera.Instance.PlaySkillEffect((int)sequence);
                                }

                                CombatUnitDamageEffect effect = _takeDamageEffects.CreateInstance();
                                effect.Play(actor.Unit.transform.position, actor.StatusEffectIndex++, damage);

                                // An actor busy with its own attack animation gets the popup but
                                // no hit reaction, so its attack is not interrupted.
                                if (!actor.IsAttackPlaying)
                                {
                                    actor.Unit.HitEffect(
                                        _attackMovement[damage.Sequence].TakeDamageAnimationIndex,
                                        !damage.IsZero(),
                                        damage.Direct < 0,
                                        actor.IsDisabled,
                                        actor.Stats.IsTaunted,
                                        !actor.Stats.IsAlive);
                                }
                            }
                        }

                        // The current attack's OnHit effect plays on each target's torso once per
                        // pending hit, even when every damage part was zero.
                        AssetHolder<EffectManager>.Instance.PlayEffect(_currentMovement.Effects.OnHit,
                            actor.Unit.Character.EffectPositions.Torso, true);
                    }
                    

                    // Cleared so the next pending hit reports only new targets.
                    hitTargets.Clear();
                }


                // Clears the pending mark before the loop condition steps Apply on toward its next
                // hit.
                CombatAttackContext.SkillEffectPending = false;
            } while (applyOp.MoveNext());

            while (_skillApplyDepth > applyDepth) yield return null;

            // After the last hit the popup slots are reset and the attack animation flag is
            // cleared for OnUnitTakeDamage.
            ResetStatusEffectIndex();
            _attackAnimationPlaying = false;
            --_skillApplyDepth;
        }

        /// <summary>
        /// Applies a status effect immediately; it is a coroutine only so it can be started in the
        /// same way as the skill handlers.
        /// </summary>
        private IEnumerator ApplyEffect(ISkillContext context, StatusEffect effect)
        {
            effect.Apply(context);
            yield break;
        }

        /// <summary>
        /// Proxy callback for a skill that triggers another skill. A nested call (ApplyDepth above
        /// 0) whose user is mid-attack for the same team is applied inside the current animation;
        /// anything else becomes its own PerformAttack with movement.
        /// </summary>
        private IEnumerator _handleSkill(ISkillContext context, ISkill skill, bool triggerUseSkill)
        {
            Actor actor = FindActor(context.User);
            Stack<SkillPlayback> current;
            // Also requires the user's stack to be non-empty and the attacker on top of it to be
            // on the context's user team.
            if (context.ApplyDepth > 0 && _currentAttacks.TryGetValue(actor.Navigator, out current) &&
                current.Count > 0 && context.UserTeam.Contains(current.Peek().Attacker.Stats))
            {
                yield return StartCoroutine(ApplySkill(context, skill, triggerUseSkill));
            }
            else
            {
                yield return StartCoroutine(PerformAttack(context, skill, triggerUseSkill));
            }
        }

        /// <summary>
        /// A positive apply chance applies the effect. A chance of zero or less shows a resist
        /// marker on the target for the effect's first stat, when the effect has stats.
        /// </summary>
        private IEnumerator _applyProxyStatusEffect(ISkillContext context, FixedPoint applyChance,
            StatusEffect effect)
        {
            if (applyChance > 0)
            {
                yield return StartCoroutine(ApplyEffect(context, effect));
            }
            else if (effect.Stats.Entries.Count > 0)
            {
                FindActor(context.Target).UI.TriggerResist(effect.Stats.Entries[0].Name);
            }
        }

        /// <summary>
        /// The proxy callback returns void, so the effect work is started as its own coroutine.
        /// </summary>
        private void _handleProxyStatusEffect(ISkillContext context, FixedPoint applyChance, StatusEffect effect)
        {
            StartCoroutine(_applyProxyStatusEffect(context, applyChance, effect));
        }

        /// <summary>
        /// Live damage path: false marks the damage as real, unlike the estimate path, and music
        /// intensity follows the new health totals.
        /// </summary>
        private void _handleProxyDamage(ISkillContext context, Damage damage)
        {
            CharacterStats.ApplyDamage(context, damage, false);
            _updateMusicIntensity();
        }

        /// <summary>
        /// Negative counts clamp to 0, which ApplySkill reads as no more waiting for the remaining
        /// hits.
        /// </summary>
        public void HitEventCallback(int remainingHits)
        {
            _remainingHits = Mathf.Max(0, remainingHits);
        }

        /// <summary>
        /// Replaces the default window end with an animation-based one measured from the current
        /// attack's start: a start of 10.0 and a duration of 1.2 end at 11.2.
        /// </summary>
        public void CurrentAttackEndTime(float animDuration)
        {
            _currentAttackEndTime = animDuration + _currentAttackStartTime;
        }

        /// <summary>
        /// Movement parameters of the most recent PerformAttack, used for the OnAttack and OnHit
        /// effects. A nested attack overwrites it.
        /// </summary>
        private AttackMovementParameters _currentMovement;

        /// <summary>
        /// Starts when the attacker reaches its attack position. It opens the attack window, plays
        /// the attack effect and animation, applies the skill through a CombatAttackContext so hits
        /// are paced, waits until the window closes, and then releases the attack's movement wait.
        /// </summary>
        private IEnumerator _attackReachedAnimation(UnitNavigator unit, UnitNavigation.Node node)
        {
            _attackAnimationPlaying = true;

            // The top of the stack is the attack that issued this travel request.
            SkillPlayback currentAttack = _currentAttacks[unit].Peek();
            SkillSequence sequence = currentAttack.Sequence;
            if (sequence == SkillSequence.Preferred)
            {
                Actor attackActor = FindActor(unit);
                sequence = attackActor.Stats.PreferredSequence;
            }

            // Starts the default window, which CurrentAttackEndTime may later replace.
            _currentAttackStartTime = Time.time;
            _currentAttackEndTime = sequence != SkillSequence.Disabled
                ? _currentAttackStartTime + _attackMovementDelay
                : _currentAttackStartTime + _disabledSequenceDelay;

            AssetHolder<EffectManager>.Instance.PlayEffect(_currentMovement.Effects.OnAttack,
                currentAttack.Attacker.Navigator.transform, true);

            // The animation index comes from the resolved sequence, so Preferred is never looked
            // up here.
            currentAttack.Attacker.Unit.PerformAttack(
              _attackMovement[sequence].AttackAnimationIndex);

            // The attack context wraps the proxy context and is released once the skill has been
            // fully applied.
            CombatAttackContext attackContext = CombatAttackContext.Allocate(currentAttack.Context);
            yield return StartCoroutine(ApplySkill(attackContext, currentAttack.Skill, currentAttack.TriggerUseSkill));
            CombatAttackContext.Release(attackContext);

            while (Time.time <= _currentAttackEndTime) yield return null;

            // The movement wait ends only after the whole window has passed, even when the skill
            // finished earlier.
            _resetAttackPlaying(unit, node);
            _attackAnimationPlaying = false;
        }

        /// <summary>
        /// One-shot listener: it removes itself so the return trip's arrival does not start a
        /// second attack.
        /// </summary>
        private void _attackReachedTarget(UnitNavigator unit, UnitNavigation.Node node)
        {
            StartCoroutine(_attackReachedAnimation(unit, node));
            unit.DestinationReached.RemoveListener(_attackReachedTarget);
        }

        /// <summary>
        /// One-shot listener for the return trip; arrival releases the second movement wait in
        /// PerformAttack.
        /// </summary>
        private void _attackPositionReturned(UnitNavigator unit, UnitNavigation.Node node)
        {
            unit.DestinationReached.RemoveListener(_attackPositionReturned);
            _resetAttackPlaying(unit, node);
        }

        /// <summary>
        /// Yields each frame until the playback's AnimationPlaying flag is cleared.
        /// </summary>
        private IEnumerator _waitForAttackMovement(SkillPlayback currentAttack)
        {
            while (currentAttack.AnimationPlaying)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Animates one skill use: approach, attack animation with paced hits, return, and facing.
        /// The playback stays on the navigator stack and the depth counters stay raised throughout,
        /// so nested skills and waiting handlers see the attack as active until its cleanup.
        /// </summary>
        protected IEnumerator PerformAttack(ISkillContext context,
            ISkill attack, bool triggerUseSkill)
        {
            Actor attacker = FindActor(context.User);
            int startNode = attacker.Navigator.CurrentNode;

            Actor target = FindActor(context.Target);

            // Attackers, and for enemy-targeting skills targets, must stand on a navigation node.
            // These exits come before any counter is raised, so nothing needs undoing.
            if (attacker.Navigator.CurrentNode == -1)
            {
                yield break;
            }

            if (attack.HasAnyOfPrimaryTargets(PrimaryTargets.Enemy | PrimaryTargets.EnemyTeam))
            {
                if (target == null)
                {
                    yield break;
                }

                if (target.Navigator.CurrentNode == -1)
                {
                    yield break;
                }
            }

            // The snapshot lets the attack wait below until sub-actions started during it have
            // finished, returning the counter to this level.
            _totalActionsPlaying++;
            int actionsDepth = _totalActionsPlaying;
            int applyDepth = ++_skillApplyDepth;

            ResetStatusEffectIndex();

            SkillSequence currentSequence = attack.Sequence == SkillSequence.Preferred
                ? attacker.Stats.PreferredSequence
                : attack.Sequence;
            // During replay every attack uses the Disabled parameters: no approach, no return, no
            // camera effect.
            if (_playbackOn) currentSequence = SkillSequence.Disabled;
            SkillPlayback currentAttack =
                _allocatePlayback(attacker, target, attack, currentSequence, triggerUseSkill, context, applyDepth);
            // A stack is created the first time a navigator attacks and is kept afterwards.
            if (!_currentAttacks.ContainsKey(attacker.Navigator))
            {
                _currentAttacks.Add(attacker.Navigator, new Stack<SkillPlayback>());
            }

            _currentAttacks[attacker.Navigator].Push(currentAttack);
            attacker.IsAttackPlaying = currentAttack.AnimationPlaying = true;
            // Energy is spent when the attack starts, not when it ends.
            currentAttack.Skill.ApplyEnergyCost(attacker.Unit.Stats);
            _hud.ShowAttackInfo(Localization.Instance.GetSkillName(currentAttack.Skill.Id),
                attacker.Team.IsPlayerControlled);

            UnitNavigation nav = UnitNavigation.Instance;

            // Every team tag except the attacker's, e.g. 0xF & ~0x1 = 0xE for a Team1 attacker if
            // the masks were 0x1 to 0x8.
            int enemyTags = _tagAnyTeam & ~attacker.TeamTag;

            AttackMovementParameters attackMovement = _attackMovement[currentSequence];
            _currentMovement = attackMovement;
            // Saved so the widened tags can be restored after the attack.
            int originalTags = attacker.Navigator.AllowedTags;

            // Widened so the approach path may cross nodes tagged for enemy teams.
            attacker.Navigator.AllowedTags |= enemyTags;
            // Every branch below issues a travel request, so arrival, including the in-place
            // TravelTo to the current node, starts the reached animation.
            attacker.Navigator.DestinationReached.AddListener(_attackReachedTarget);

            EffectManager effectManager = AssetHolder<EffectManager>.Instance;
            effectManager.PlayEffect(attackMovement.Effects.OnBeginApproach,
                target != null ? target.Navigator.transform : null, true);

            // Records whether the attacker actually moved, which decides whether it walks back.
            bool approachDone = false;
            if (attackMovement.ApproachEnabled && target != null)
            {
                // The distance is capped at ApproachMaxDistance: a target 5 units away with
                // melee's 0.5 approach distance triggers the approach, while one 0.3 units away
                // does not, and the attacker only turns to face it.
                float distanceLimitedApproachDistance = Mathf.Min(
                    (target.Navigator.Position - attacker.Navigator.Position).magnitude,
                    attackMovement.ApproachMaxDistance);

                if (distanceLimitedApproachDistance > attackMovement.ApproachDistance)
                {
                    attacker.Navigator.TravelToOverridePosition(target.Navigator.CurrentNode,
                        target.Navigator.Position);
                    attacker.Navigator.ClipAtDistance(attackMovement.ApproachMaxDistance);
                    attacker.Navigator.Backtrack(attackMovement.ApproachDistance);
                    attacker.Navigator.SetMovementSpeedForTravelTime(attackMovement.ApproachDuration);
                    approachDone = true;
                }
                else
                {
                    // Too close to approach: it travels to its own node and turns toward an enemy
                    // target.
                    attacker.Navigator.TravelTo(attacker.Navigator.CurrentNode, false);
                    if (target != null && attacker.Team != target.Team &&
                        target.Navigator.transform != null)
                    {
                        attacker.Navigator.IgnoreTargetRotation = false;
                        attacker.Navigator.RotateTo(Quaternion.LookRotation(
                                Vector3.Scale(_actorRotateScaleFactor,
                                    target.Navigator.Position - attacker.Navigator.Position)
                                    .normalized),
                            false);
                    }
                }
            }
            else
            {
                // No approach for this sequence or no target: the attacker stays on its node and
                // turns toward an enemy target if there is one.
                attacker.Navigator.TravelTo(attacker.Navigator.CurrentNode, false);
                if (target != null && attacker.Team != target.Team &&
                    target.Navigator.transform != null)
                {
                    attacker.Navigator.IgnoreTargetRotation = false;
                    attacker.Navigator.RotateTo(Quaternion.LookRotation(
                            Vector3.Scale(_actorRotateScaleFactor,
                                target.Navigator.Position - attacker.Navigator.Position).normalized),
                        false);
                }
            }

            // Dashes face forward on the approach; the return sets DashBackwards.
            attacker.Unit.Character.DashBackwards = false;
            // First waits for the reached animation to finish, then for deeper skill applies, then
            // for proxy sub-actions, so that the return starts only once everything the attack
            // caused has played.
            yield return StartCoroutine(_waitForAttackMovement(currentAttack));
            
            while (_skillApplyDepth > applyDepth)
            {
                yield return null;
            }

            while (_totalActionsPlaying > actionsDepth)
            {
                Debug.Log("Waiting for proxy...");
                yield return null;
            }

            // The preview is cleared after the attack has played out, before the return.
            DisableTargetingSkillPreview();
            effectManager.PlayEffect(attackMovement.Effects.OnBeginReturn, attacker.Navigator.transform, true);

            // Returns only when an approach happened. AnimationPlaying is raised again and a
            // one-shot listener clears it on arrival at the starting node.
            if (attackMovement.ReturnEnabled && approachDone)
            {
                if (attackMovement.ApproachEnabled &&
                    attackMovement.ApproachMaxDistance > 0)
                {
                    currentAttack.AnimationPlaying = true;
                    attacker.Navigator.DestinationReached.AddListener(_attackPositionReturned);
                    attacker.Navigator.TravelTo(startNode, _useDash);
                    attacker.Unit.Character.DashBackwards = true;
                    attacker.Navigator.SetMovementSpeedForTravelTime(
                        attackMovement.ReturnDuration);
                }

                yield return StartCoroutine(_waitForAttackMovement(currentAttack));
            }
            
            effectManager.PlayEffect(attackMovement.Effects.OnEndReturn,
                target != null ? target.Navigator.transform : null, true);

            // A unit that attacked an enemy faces it again. Otherwise the attacker looks for the
            // first actor of another team found from a random start index, falling back to the
            // target.
            if (target != null && attacker.Team != target.Team)
            {
                attacker.Navigator.RotateTo(Quaternion.LookRotation(
                        Vector3.Scale(_actorRotateScaleFactor,
                            target.Navigator.Position - attacker.Navigator.Position).normalized),
                    false);
            }
            else
            {
                // The random start spreads which opponent a self- or ally-targeting attacker ends
                // up facing.
                int rnd = Random.Range(0, _actorsCount);
                Actor forwardActor = null;
                for (int i = 0; i < _actorsCount; i++)
                {
                    int actorIndex = (rnd + i) % _actorsCount;
                    Actor otherActor = _actors[actorIndex];
                    if (otherActor.Team != attacker.Team && forwardActor == null)
                    {
                        forwardActor = otherActor;
                        if (otherActor.IsAlive)
                        {
                            break;
                        }
                    }
                }

                // If no other-team actor exists, the target is used as the look point.
                Vector3 lookTargetDir = (forwardActor ?? target).Navigator.Position - attacker.Navigator.Position;
                attacker.Navigator.RotateTo(Quaternion.LookRotation(
                        Vector3.Scale(_actorRotateScaleFactor, lookTargetDir)
                            .normalized),
                    false);
            }

            // Restores navigation tags, walking speed and flags to their state before the attack.
            attacker.Navigator.DestinationReached.RemoveListener(_resetAttackPlaying);
            attacker.Navigator.AllowedTags = originalTags;
            attacker.Navigator.MovementSpeed = _unitWalkSpeed;
            attacker.IsAttackPlaying = false;

            CombatCamera.OnAttackEnded();
            // Popped before the release, because the release lets the pool hand the same object
            // out again.
            _currentAttacks[attacker.Navigator].Pop();
            _releasePlayback(currentAttack);

            // Lowered last so waiting outer work sees this attack as finished only after its
            // cleanup is done.
            _skillApplyDepth--;
            _totalActionsPlaying--;

            attacker.Unit.Character.Dash = false;
        }

        /// <summary>
        /// Runs one skill use: marks the attacker current and stamps the turn, focuses the camera
        /// outside replay, builds a live ProxyContext wired to this class's skill, effect and
        /// damage handlers, and waits for PerformAttack to finish.
        /// </summary>
        protected IEnumerator HandleUnitSkill(Actor attacker, Actor target, ISkill skill)
        {
            _totalActionsPlaying++;
            attacker.IsCurrent = true;
            attacker.LastSkillTurnIndex = _turnIndex;

            // During replay the camera is not moved.
            if (!_playbackOn) CombatCamera.FocusCamera(attacker);
            attacker.Unit.Character.Dash = _useDash;

            // NPC attackers wait for the camera to settle, while the player's view has already
            // been framed by HandlePlayerAttack.
            if (attacker.IsNPC)
            {
                yield return CombatCamera.WaitForCameraFocus();
            }

            // The non-target team is the one after the target's team by index.
            Team nonTargetTeam = _teams[(target.Team.Index + 1) % _teams.Count];
            ProxyContext skillContext = ProxyContext.Allocate(new RandomGenerator(_fetchNextRandomNumber),
                _handleSkill, _handleProxyStatusEffect, _handleProxyDamage,
                attacker.Stats, attacker.Team.UnitStats,
                target.Stats, target.Team.UnitStats,
                nonTargetTeam.UnitStats, false);

            yield return StartCoroutine(PerformAttack(skillContext, skill, true));
            ProxyContext.Release(skillContext);

            attacker.IsCurrent = false;

            _totalActionsPlaying--;
        }

        /// <summary>
        /// Gives the active actor its turn energy, capped at max (80 + 30 with max 100 gives 100),
        /// and runs turn-start updates: with true for the actor and false for every other living
        /// actor, each through its own proxy context.
        /// </summary>
        protected IEnumerator HandleTurnStart(Actor actor)
        {
            _totalActionsPlaying++;
            yield return CombatCamera.WaitForCameraFocusAndMovement();

            if (actor.IsAlive)
            {
                // Energy is added only to a living active actor.
                actor.Unit.Stats.Energy.Value = FixedPoint.Min(
                    actor.Unit.Stats.Energy.Value + actor.Unit.Stats.EnergyGainPerTurn.FinalValue,
                    actor.Unit.Stats.MaxEnergy.FinalValue);

                Team nonTargetTeam = _teams[(actor.Team.Index + 1) % _teams.Count];

                ProxyContext context = ProxyContext.Allocate(new RandomGenerator(_fetchNextRandomNumber),
                    _handleSkill, _handleProxyStatusEffect, _handleProxyDamage,
                    actor.Stats, actor.Team.UnitStats,
                    actor.Stats, actor.Team.UnitStats,
                    nonTargetTeam.UnitStats, false);

                actor.Stats.UpdateUnitTurnStart(context, true);
                ProxyContext.Release(context);

                actor.UI.SetEffects(actor.Stats);
            }

            // The other actors are updated even when the active one is dead.
            for (int i = 0; i < _actors.Count; i++)
            {
                if (i != actor.Index && _actors[i].IsAlive)
                {
                    Actor otherActor = _actors[i];
                    Team nonTargetTeam = _teams[(otherActor.Team.Index + 1) % _teams.Count];

                    ProxyContext context = ProxyContext.Allocate(new RandomGenerator(_fetchNextRandomNumber),
                        _handleSkill, _handleProxyStatusEffect, _handleProxyDamage,
                        otherActor.Stats, otherActor.Team.UnitStats,
                        otherActor.Stats, otherActor.Team.UnitStats,
                        nonTargetTeam.UnitStats, false);

                    otherActor.Stats.UpdateUnitTurnStart(context, false);
                    ProxyContext.Release(context);
                }
            }

            _totalActionsPlaying--;
        }

        /// <summary>
        /// After the turn pause and camera settle, runs the turn-end update for the active actor,
        /// counts its turn, and refreshes icons and status poses; every other living actor gets the
        /// same update apart from the turn count.
        /// </summary>
        protected IEnumerator HandleTurnEnd(Actor actor)
        {
            _totalActionsPlaying++;
            // The turn pause comes before the camera wait, so every turn end lasts at least
            // _turnDuration.
            yield return _turnDurationWait;
            yield return CombatCamera.WaitForCameraFocusAndMovement();

            if (actor.IsAlive)
            {
                Team nonTargetTeam = _teams[(actor.Team.Index + 1) % _teams.Count];

                ProxyContext context = ProxyContext.Allocate(new RandomGenerator(_fetchNextRandomNumber),
                    _handleSkill, _handleProxyStatusEffect, _handleProxyDamage,
                    actor.Stats, actor.Team.UnitStats,
                    actor.Stats, actor.Team.UnitStats,
                    nonTargetTeam.UnitStats, false);

                actor.Stats.UpdateUnitTurnEnd(context);
                ProxyContext.Release(context);

                // Only the acting actor's TurnCount goes up.
                actor.Stats.TurnCount.Value += 1;

                actor.UI.SetEffects(actor.Stats);
                actor.Unit.Character.SetStatus(actor.Stats.IsDisabled, actor.Stats.IsTaunted);
            }

            // Uses the live actor count, unlike the turn-start loop.
            for (int i = 0; i < _actorsCount; i++)
            {
                Actor otherActor = _actors[i];

                if (otherActor.IsAlive && otherActor != actor)
                {
                    Team nonTargetTeam = _teams[(otherActor.Team.Index + 1) % _teams.Count];

                    ProxyContext context = ProxyContext.Allocate(new RandomGenerator(_fetchNextRandomNumber),
                        _handleSkill, _handleProxyStatusEffect, _handleProxyDamage,
                        otherActor.Stats, otherActor.Team.UnitStats,
                        otherActor.Stats, otherActor.Team.UnitStats,
                        nonTargetTeam.UnitStats, false);

                    otherActor.Stats.UpdateUnitTurnEnd(context);
                    ProxyContext.Release(context);

                    otherActor.UI.SetEffects(otherActor.Stats);
                    otherActor.Unit.Character.SetStatus(otherActor.Stats.IsDisabled, otherActor.Stats.IsTaunted);
                }
            }

            _totalActionsPlaying--;
        }

        /// <summary>
        /// Clears an actor's allowed targets before the model sends a fresh set with AddTarget
        /// actions.
        /// </summary>
        protected IEnumerator HandleClearTargets(int actorIndex)
        {
            _actors[actorIndex].AllowedTargets.Clear();
            yield break;
        }

        /// <summary>
        /// Records that a skill may hit a target as one bit per skill index: allowing skills 0 and
        /// 2 on target 5 makes AllowedTargets[5] 0b101.
        /// </summary>
        protected IEnumerator HandleAddTarget(int actorIndex, int skillIndex, int targetIndex)
        {
            if (!_actors[actorIndex].AllowedTargets.ContainsKey(targetIndex))
            {
                _actors[actorIndex].AllowedTargets.Add(targetIndex, 0);
            }

            // Skill indices of 32 or more do not fit in the int mask.
            _actors[actorIndex].AllowedTargets[targetIndex] |= 1 << skillIndex;
            yield break;
        }

        /// <summary>
        /// Autoplay toggle from the HUD; AutoplaySync uses it to end autoplay that the player has
        /// switched off.
        /// </summary>
        private bool _autoplayOn = false;

        /// <summary>
        /// Switching on hands team 0 to the AI. Switching off only clears the flag; the
        /// AutoplaySync action then issues EndAutoplayCommand.
        /// </summary>
        public void ToggleAutoplay(bool autoplay)
        {
            _autoplayOn = autoplay;
            if (autoplay)
            {
                _teams[0].IsPlayerControlled = !autoplay;
            }
        }

        /// <summary>
        /// Formats a unit for logs as name, index and id. Indices outside the unit list and units
        /// without an id print N/A instead of a name.
        /// </summary>
        internal string LogCharacter(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= _units.Count)
            {
                return string.Format("{0} ({1}: {2})", "N/A", unitIndex, "N/A");
            }

            string characterId = _units[unitIndex].CharacterId;
            if (!string.IsNullOrEmpty(characterId))
            {
                return string.Format("{0}\u00A0({1}: {2})",
                    Localization.Instance.GetCharacterName(characterId.GetCharacterVisualId()), unitIndex, characterId);
            }
            else
            {
                return string.Format("{0}\u00A0({1}: {2})",
                    "N/A", unitIndex, characterId);
            }
        }

        /// <summary>
        /// Before spawn the unit has no Actor, so defined skills are used for the name lookup.
        /// </summary>
        internal string LogSkill(int unitIndex, int skillIndex)
        {
            Unit unit = _units[unitIndex];
            List<ISkill> skills = unit.Actor != null ? unit.AvailableSkills : unit.DefinedSkills;
            int skillId = skills[skillIndex].Id;
            return string.Format("{0} ({1}: {2})", Localization.Instance.GetSkillName(skillId), skillIndex, skillId);
        }

        /// <summary>
        /// Messages include unscaled time and the turn index, and are printed only at or below
        /// _logLevel.
        /// </summary>
        internal void Log(int logLevel, string msg)
        {
            if (logLevel <= _logLevel)
            {
                Debug.Log(string.Format("{0} [{1}] : CombatVisualization: {2}", Time.unscaledTime, _turnIndex, msg));
            }
        }

        /// <summary>
        /// Waits for the player's skill and target choice for this attacker, then starts the skill
        /// animation and sends UseSkillCommand to the model. It skips the attack if the choice is
        /// invalid or autoplay took over, and may open targeting early for the next attacker.
        /// </summary>
        protected IEnumerator HandlePlayerAttack(Actor attacker)
        {
            _totalActionsPlaying++;

            CombatCamera.FocusCamera(attacker);
            yield return CombatCamera.WaitForCameraFocus();

            // Opens targeting for the current turn; true is only passed when preparing a later
            // turn.
            EnableTargeting(attacker, false);

            yield return _playerInputDelayWait;

            // Also ends when team 0 becomes AI-controlled, so switching on autoplay mid-choice
            // releases the wait.
            while (!TargetingFinished && _teams[0].IsPlayerControlled)
            {
                yield return null;
            }

            Actor target = CurrentSelectedTarget;
            ISkill skill = CurrentSkill;

            DisableTargeting();

            // Indices are taken from the attacker's available skills and from the unit list, which
            // the model commands use.
            int skillIndex = attacker.AvailableSkills.IndexOf(skill);
            attacker.LastSelectedSkillIndex = skillIndex;

            int targetIndex = -1;
            for (int i = 0; i < _units.Count; ++i)
            {
                if (_units[i].Actor == target)
                {
                    targetIndex = i;
                    break;
                }
            }

            bool skipAttack = false;
            if (skillIndex == -1)
            {
                Debug.LogWarning("Invalid attack index, skipping attack.");
                skipAttack = true;
            }

            // IsSkillAvailable returns false for a null target, so this branch skips whenever no
            // unit matches the chosen target.
            if (targetIndex == -1 && !IsSkillAvailable(attacker, null, null))
            {
                Debug.LogWarning("Invalid target index, skipping attack.");
                skipAttack = true;
            }

            // Autoplay started while the player was choosing: the choice is dropped and the model
            // runs this turn.
            if (!_teams[0].IsPlayerControlled)
            {
                skipAttack = true;
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                    new StartAutoplayCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
            }

            if (!skipAttack)
            {
                // The camera is prepared and the animation started before the model command; the
                // coroutine is not awaited, and it raises the counter itself.
                CombatCamera.UpdateAttackCamera(CombatRandom.State, attacker, target,
                    attacker.AvailableSkills[skillIndex], _teams[(attacker.Team.Index + 1) % _teams.Count]);
                StartCoroutine(HandleUnitSkill(attacker, target, attacker.AvailableSkills[skillIndex]));

                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                    new UseSkillCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, targetIndex,
                        skillIndex));
            }
            else
            {
                attacker.UI.SetEffects(attacker.Stats);
            }

            // Opens targeting for the next attacker during this turn's animation when that unit is
            // player-controlled and early skill buttons are on.
            if (_nextAttacker != -1 && _showSkillButtonsInAdvance)
            {
                Unit nextUnit = _units[_nextAttacker];
                if (nextUnit.Team.IsPlayerControlled)
                {
                    NextAttacker = nextUnit.Actor;
                    EnableTargeting(NextAttacker, true);
                }
            }

            _totalActionsPlaying--;
        }

        /// <summary>
        /// Stores the upcoming attacker; the counter is raised and lowered in the same step.
        /// </summary>
        protected IEnumerator HandleSetNextAttacker(int unitIndex)
        {
            _totalActionsPlaying++;
            _nextAttacker = unitIndex;
            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Moves the turn counter on for logs and LastSkillTurnIndex.
        /// </summary>
        protected IEnumerator AdvanceTurn()
        {
            _totalActionsPlaying++;
            _turnIndex++;
            _totalActionsPlaying--;
            yield break;
        }

        /// <summary>
        /// Waits until every earlier visual action has finished, then, for wave 0 outside replay,
        /// sends CombatReadyCommand with the model of the current mission type before updating
        /// music intensity.
        /// </summary>
        protected IEnumerator HandleCombatReady(int waveIndex)
        {
            while (_totalActionsPlaying > 0) yield return null;
            _totalActionsPlaying++;

            // Replay and later waves skip the ready command.
            if (!_playbackOn && _currentWaveIndex == 0)
            {
                bool loaded = false;
                switch (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CurrentBattleType)
                {
                    case PegasusModel.CombatMissionType.SoloClueMission:
                        SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                            SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.SoloClueModelDynamic,
                            (model) =>
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                    new CombatReadyCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                        model, null, null));
                                loaded = true;
                            });
                        break;
                    case PegasusModel.CombatMissionType.CaseFileMission:
                        SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                            SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CaseContainerDynamic,
                            (model) =>
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                    new CombatReadyCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                        null, model, null));
                                loaded = true;
                            });
                        break;
                    case PegasusModel.CombatMissionType.DailyDungeon:
                        SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                            SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.DailyDungeonDynamic,
                            (model) =>
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                    new CombatReadyCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                        null, null, model));
                                loaded = true;
                            });
                        break;
                    case PegasusModel.CombatMissionType.FTUEBattle:
                        SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
                                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.FTUEBattlesModelDynamic,
                                    (model) =>
                                    {
                                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                            new CombatReadyCommand(
                                                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                                null, null, null));
                                        loaded = true;
                                    });
                        break;
                    case PegasusModel.CombatMissionType.Debug:
                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                    new CombatReadyCommand(
                                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                                        null, null, null));
                        loaded = true;
                        break;
                    default:
                        throw new Exception("Unknown battle type");
                }

                // The model loads through callbacks, so the counter stays raised until the command
                // has been sent.
                while (!loaded)
                    yield return null;
            }

            _totalActionsPlaying--;

            // Music intensity starts from the team health totals as the combat begins.
            _updateMusicIntensity();
            yield break;
        }

        /// <summary>
        /// Reports the campaign result for case missions, waits for running actions and the result
        /// delay, swaps the music to the victory track and ends the combat.
        /// </summary>
        protected IEnumerator HandleVictory()
        {
            // The analytics event is sent only for case file missions.
            if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression != null)
            {
                UnityEngine.Analytics.Analytics.CustomEvent("Combat_Campaign_End", new Dictionary<string, object>
                {
                    {"CampaignId", SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression.Ref.CaseId},
                    {
                        "MissionId",
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression.Ref.CurrentMissionId
                    },
                    {"Victory", true}
                });
            }

            while (_totalActionsPlaying > 0) yield return null;

            // Raised during the delay so Update does not dequeue anything else.
            _totalActionsPlaying++;
            yield return _resultScreenDelayWait;
            // Iterates backwards, which stays correct if stopping a track removes it from
            // PlayingTracks.
            for (int i = SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks.Count - 1; i >= 0; --i)
            {
                SingletonMonoBehaviour<MusicManager>.Instance.StopTrack(
                    SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks[i].DefinitionId);
            }

            SingletonMonoBehaviour<MusicManager>.Instance.StartTrack(_victoryMusicTrack, false, false);
            _totalActionsPlaying--;

            _combatRunning = false;
            EndCombat(true);
        }

        private void Cashier_OnRewardAdded(RewardEntry reward)
        {
        }

        /// <summary>
        /// Same ending as HandleVictory with the defeat track, except that it starts the result
        /// delay without first waiting for running actions to finish.
        /// </summary>
        protected IEnumerator HandleDefeat()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression != null)
            {
                UnityEngine.Analytics.Analytics.CustomEvent("Combat_Campaign_End", new Dictionary<string, object>
                {
                    {"CampaignId", SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression.Ref.CaseId},
                    {
                        "MissionId",
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.CaseProgression.Ref.CurrentMissionId
                    },
                    {"Victory", false}
                });
            }

            _totalActionsPlaying++;
            yield return _resultScreenDelayWait;
            for (int i = SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks.Count - 1; i >= 0; --i)
            {
                SingletonMonoBehaviour<MusicManager>.Instance.StopTrack(
                    SingletonMonoBehaviour<MusicManager>.Instance.PlayingTracks[i].DefinitionId);
            }

            SingletonMonoBehaviour<MusicManager>.Instance.StartTrack(_defeatMusicTrack, false, false);
            _totalActionsPlaying--;

            _combatRunning = false;
            EndCombat(false);
        }

        /// <summary>
        /// Sets music intensity from team health: each team below a third of its total max health
        /// gives 3, below two thirds gives 2, and the highest value across teams is used, starting
        /// from 1. With max 300, current 150 gives 2 and current 90 gives 3.
        /// </summary>
        private void _updateMusicIntensity()
        {
            int intensity = 1;
            for (int i = 0; i < _teams.Count; ++i)
            {
                FixedPoint maxHealth = 0;
                FixedPoint currHealth = 0;
                for (int c = 0; c < _teams[i].Units.Count; c++)
                {
                    maxHealth += _teams[i].Units[c].Stats[StatName.MaxHealth].FinalValue;
                    currHealth += _teams[i].Units[c].Stats[StatName.Health].FinalValue;
                }

                // Both sums use FinalValue, so buffs to MaxHealth move the thresholds.
                if (currHealth < maxHealth / 3)
                {
                    intensity = Mathf.Max(intensity, 3);
                }
                else if (currHealth < maxHealth * 2 / 3)
                {
                    intensity = Mathf.Max(intensity, 2);
                }
            }

            // The intensity value is cast directly to PartIntensity.
            SingletonMonoBehaviour<MusicManager>.Instance.SetIntensity((PartIntensity)intensity, true, null);
        }

        /// <summary>
        /// Takes the next pool entry, or appends one, assigns team and wave tags and the position
        /// within the team, builds its UI overlay, and marks it active. Team index above 0 means
        /// NPC.
        /// </summary>
        public Actor CreateActor(CombatUnit unit, int team, int wave)
        {
            Debug.Log("CreateActor: " + unit.Stats.CharacterId.FinalValue + " " + team + " " + wave);

            if (_actorsCount >= _actors.Count)
            {
                _actors.Add(new Actor());
            }

            int index = _actorsCount++;
            Actor actor = _actors[index];
            actor.Index = index;

            // Team and wave indices wrap through the tag arrays; NextWaveTag is the following
            // wave, wrapping after the sixth.
            actor.TeamTag = _tagTeam[team % _tagTeam.Length];
            actor.WaveTag = _tagWave[wave % _tagWave.Length];
            actor.NextWaveTag = _tagWave[(wave + 1) % _tagWave.Length];
            actor.IndexWithinTeam = 0;

            // The position within the team counts earlier live actors with the same team tag: with
            // live actors tagged T1, T2, T1, a new T1 actor gets 2.
            for (int i = 0; i < index; i++)
            {
                if (_actors[i].TeamTag == actor.TeamTag)
                {
                    actor.IndexWithinTeam++;
                }
            }

            actor.Unit = unit;
            actor.Team = _teams[team];

            // Needs Unit and Team set above, because the overlay reads stats and character height.
            InitializeActor_Targeting(actor);

            actor.IsNPC = team > 0;
            actor.IsActiveInCombat = true;
            actor.LastSelectedSkillIndex = -1;

            return actor;
        }

        /// <summary>
        /// Takes a live actor out of the pool. Later teammates move down one within-team position,
        /// the last live actor moves into the freed slot and keeps a matching Index, and the
        /// released actor's overlay is destroyed.
        /// </summary>
        public void ReleaseActor(Actor actor)
        {
            for (int i = 0; i < _actorsCount; ++i)
            {
                Actor otherActor = _actors[i];
                if (otherActor.TeamTag == actor.TeamTag && otherActor.IndexWithinTeam > actor.IndexWithinTeam)
                {
                    --otherActor.IndexWithinTeam;
                }
            }

            // With five live actors, releasing index 1 moves actor 4 to slot 1 with Index 1 and
            // puts the released one at slot 4, just past the new count.
            _actors[actor.Index] = _actors[--_actorsCount];
            _actors[actor.Index].Index = actor.Index;
            _actors[_actorsCount] = actor;

            ReleaseActor_Targeting(actor);
        }

        public void MoveActorToWave(Actor actor, int wave)
        {
            actor.WaveTag = _tagWave[wave % _tagWave.Length];
        }

        /// <summary>
        /// Retags every pool entry, including those past the live count.
        /// </summary>
        public void SetWave(int wave)
        {
            foreach (Actor actor in _actors)
            {
                MoveActorToWave(actor, wave);
            }
        }

        /// <summary>
        /// Plays the death hit reaction at once, then fades the character out after the dissolve
        /// delay.
        /// </summary>
        protected IEnumerator ActorDie(Actor actor)
        {
            actor.Unit.Character.HitEffect(0, false, false, false, false, true);
            yield return _deathDissolveWaitForSeconds;
            actor.Unit.Character.FadeCharacter(true, _deathDissolveDuration);
        }

        /// <summary>
        /// Fades the character back in after the same delay used for death.
        /// </summary>
        protected IEnumerator ActorRevive(Actor actor)
        {
            yield return _deathDissolveWaitForSeconds;
            actor.Unit.Character.FadeCharacter(false, _deathDissolveDuration);
        }

        /// <summary>
        /// Refreshes every pooled actor's overlay position, health, energy and initiative bars, and
        /// starts a death or revive animation when IsAlive no longer matches IsActiveInCombat.
        /// </summary>
        protected void UpdateActors()
        {
            // Walks the whole pool, not only the live actors.
            int actorCount = _actors.Count;
            for (int i = 0; i < actorCount; i++)
            {
                Actor actor = _actors[i];
                actor.UI.transform.position = actor.Navigator.transform.position;
                actor.UI.NormalizedHealth = (float)actor.Unit.Stats.Health.FinalValue /
                                            (float)actor.Unit.Stats.MaxHealth.FinalValue;
                actor.UI.NormalizedEnergy = (float)actor.Unit.Stats.Energy.FinalValue /
                                            (float)actor.Unit.Stats.MaxEnergy.FinalValue;
                // Initiative is the action clock over the configured maximum, clamped to 0 to 1: a
                // clock of 750 with a maximum of 1000 gives 0.75.
                actor.UI.NormalizedInitiative =
                    Mathf.Clamp01((float)actor.ActionClock / (float)_config.CombatTurnClockMax);

                // The IsActiveInCombat flag makes each death or revive start once, not on every
                // frame.
                if (actor.IsActiveInCombat && !actor.IsAlive)
                {
                    actor.IsActiveInCombat = false;
                    StartCoroutine(ActorDie(actor));
                }
                else if (!actor.IsActiveInCombat && actor.IsAlive)
                {
                    actor.IsActiveInCombat = true;
                    StartCoroutine(ActorRevive(actor));
                }
            }
        }

        /// <summary>
        /// When set, HandlePlayerAttack opens targeting for the next player-controlled attacker as
        /// soon as the current one commits.
        /// </summary>
        [SerializeField] private bool _showSkillButtonsInAdvance;
        [SerializeField] private CombatUnitUIOverlay _unitUIOverlayPrefab;

        /// <summary>
        /// A live or pooled combatant on screen. Most of its flags read and write its UI overlay,
        /// so they work only once InitializeActor_Targeting has created it.
        /// </summary>
        [Serializable]
        public class Actor
        {
            /// <summary>
            /// Index is the actor's slot in _actors and changes when ReleaseActor swaps entries.
            /// IndexWithinTeam picks spawn and ready nodes and shifts down when a teammate is
            /// released.
            /// </summary>
            internal int Index;
            internal int IndexWithinTeam;
            public int TeamTag { get; internal set; }
            public int WaveTag { get; internal set; }
            public int NextWaveTag { get; internal set; }
            public CombatUnit Unit { get; internal set; }
            internal Team Team { get; set; }

            public UnitNavigator Navigator
            {
                get { return Unit.Navigator; }
            }

            public CombatUnitUIOverlay UI { get; internal set; }

            /// <summary>
            /// Stored on the overlay, which changes how it is drawn.
            /// </summary>
            public bool IsNPC
            {
                get { return UI.IsNPC; }
                set { UI.IsNPC = value; }
            }

            public bool IsCurrent
            {
                get { return UI.IsCurrent; }
                set { UI.IsCurrent = value; }
            }

            public bool IsTargetingNextTurn { get; set; }

            public bool IsSelectionActive
            {
                get { return UI.IsSelectionActive; }
                set { UI.IsSelectionActive = value; }
            }

            public bool IsAttackPlaying
            {
                get { return UI.IsAttackPlaying; }
                set { UI.IsAttackPlaying = value; }
            }

            public bool IsSelected
            {
                get { return UI.IsSelected; }
                set { UI.IsSelected = value; }
            }

            public CharacterStats Stats
            {
                get { return Unit.Stats; }
            }


            public bool IsAlive
            {
                get { return Stats.IsAlive; }
            }

            public bool IsDisabled
            {
                get { return Stats.IsDisabled; }
            }

            public bool IsDisabler
            {
                get { return Stats.IsDisabler; }
            }

            /// <summary>
            /// Set by SetActionClock actions, which carry the value in UnitLevel.
            /// </summary>
            public int ActionClock { get; set; }
            public int LastSkillTurnIndex { get; set; }
            public int LastSelectedSkillIndex { get; set; }

            public bool IsActiveInCombat { get; set; }

            /// <summary>
            /// Next popup stacking slot; ResetStatusEffectIndex sets it to 0 at each skill
            /// application.
            /// </summary>
            public int StatusEffectIndex { get; set; }

            /// <summary>
            /// Energy change expected from the selected skill, filled by
            /// _damageEstimateStatusEffect and zeroed before each estimate.
            /// </summary>
            public FixedPoint EnergyEstimate;
            public int Level;
            public int Rarity;

            /// <summary>
            /// Damage expected from the selected skill; readonly, so it is zeroed in place rather
            /// than replaced.
            /// </summary>
            public readonly Damage DamageEstimate = new Damage();

            /// <summary>
            /// Target actor index mapped to a bitmask of the skill indices allowed on that target,
            /// filled by AddTarget and cleared by ClearTargets.
            /// </summary>
            public readonly Dictionary<int, int> AllowedTargets = new Dictionary<int, int>();
            /// <summary>
            /// Current skills; their positions are the bit positions used in AllowedTargets.
            /// </summary>
            public readonly List<ISkill> AvailableSkills = new List<ISkill>();
            /// <summary>
            /// Marks actors that ValidateCurrentTargetAndSkill considers when it picks a default
            /// skill.
            /// </summary>
            public bool IsTarget { get; set; }
        }

        protected delegate void ActorVisitor(Actor a);

        /// <summary>
        /// Set when targeting opens. ActorUISelect clears it when the already selected target is
        /// tapped again, which confirms the choice.
        /// </summary>
        protected bool IsWaitingForTarget { get; private set; }

        protected Actor PreviousSelectedTarget
        {
            get { return _previousSelectedTarget; }
            set { _previousSelectedTarget = value; }
        }

        /// <summary>
        /// Keeps the old target as previous only when the value actually changes; UpdateTargeting
        /// compares the two to decide whether estimates need recomputing.
        /// </summary>
        protected Actor CurrentSelectedTarget
        {
            get { return _currentSelectedTarget; }
            set
            {
                if (value != _currentSelectedTarget)
                {
                    _previousSelectedTarget = _currentSelectedTarget;
                    _currentSelectedTarget = value;
                }
            }
        }

        /// <summary>
        /// Opens the combat HUD alongside the scene; until first-time play is complete it shows
        /// limited widgets. _hud is set only in the callback.
        /// </summary>
        private void Start_Targeting()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Open<CombatHUD>(PopupManager.OpenFlags.Additive,
                (hud) =>
                {
                    if (!SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete())
                    {
                        hud.ToggleLimitedWidgets(true);
                    }

                    _hud = hud;
                });
        }

        /// <summary>
        /// Searches the whole pool for the actor owning this overlay, so pooled entries past the
        /// live count can match too.
        /// </summary>
        protected Actor FindActor(CombatUnitUIOverlay ui)
        {
            foreach (Actor actor in _actors)
            {
                if (actor.UI == ui)
                {
                    return actor;
                }
            }

            return null;
        }

        /// <summary>
        /// Tap handler: selects the tapped actor and records it as its team's remembered target. A
        /// second tap on the current selection also ends the wait for a target.
        /// </summary>
        protected void ActorUISelect(CombatUnitUIOverlay ui)
        {
            Actor actor = FindActor(ui);
            if (actor != null)
            {
                // Must be checked before the assignment below changes CurrentSelectedTarget.
                if (actor.IsSelected && CurrentSelectedTarget == actor)
                {
                    IsWaitingForTarget = false;
                }

                CurrentSelectedTarget = actor;
                actor.Team.CurrentTarget = actor;
            }
        }

        /// <summary>
        /// Long press opens the info panel for living actors only.
        /// </summary>
        protected void ActorUILongPress(CombatUnitUIOverlay ui)
        {
            Actor actor = FindActor(ui);
            if (actor != null && actor.IsAlive)
            {
                _hud.ShowCharacterInfo(actor);
            }
        }

        /// <summary>
        /// Returns the first live actor whose overlay is flagged current, or null.
        /// </summary>
        public Actor GetCurrentlySelectedActor()
        {
            for (int i = 0; i < _actorsCount; ++i)
            {
                if (_actors[i].IsCurrent)
                {
                    return _actors[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first live actor outside the current attacker's team whose overlay shows
        /// active status effects, or null. CurrentAttacker must be set.
        /// </summary>
        public Actor GetEnemyWithActiveStatusEffects()
        {
            List<Actor> enemies = new List<Actor>();
            Actor targetEnemy = null;

            for (int i = 0; i < _actorsCount; ++i)
            {
                if (_actors[i].Team != CurrentAttacker.Team)
                {
                    enemies.Add(_actors[i]);
                }
            }

            foreach (Actor enemy in enemies)
            {
                if (enemy.UI.HasActiveStatusEffects)
                {
                    targetEnemy = enemy;
                    break;
                }
            }

            return targetEnemy;
        }

        /// <summary>
        /// Returns the first opposing actor marked most effective, else moderately effective, else
        /// least effective, reading the overlay markers; null if none is marked. CurrentAttacker
        /// must be set.
        /// </summary>
        public Actor GetMostVulnerableEnemy()
        {
            List<Actor> enemies = new List<Actor>();
            Actor targetEnemy = null;

            for (int i = 0; i < _actorsCount; ++i)
            {
                if (_actors[i].Team != CurrentAttacker.Team)
                {
                    enemies.Add(_actors[i]);
                }
            }

            //find enemies that are marked as most effective
            foreach (Actor enemy in enemies)
            {
                if (enemy.UI.MostEffectiveTarget.activeSelf)
                {
                    targetEnemy = enemy;
                    break;
                }
            }

            if (targetEnemy != null)
            {
                return targetEnemy;
            }

            //find enemies that are marked as moderately effective
            foreach (Actor enemy in enemies)
            {
                if (enemy.UI.ModeratelyEffectiveTarget.activeSelf)
                {
                    targetEnemy = enemy;
                    break;
                }
            }

            if (targetEnemy != null)
            {
                return targetEnemy;
            }

            //find enemies that are marked as least effective
            foreach (Actor enemy in enemies)
            {
                if (enemy.UI.LeastEffectiveTarget.activeSelf)
                {
                    targetEnemy = enemy;
                    break;
                }
            }

            if (targetEnemy != null)
            {
                return targetEnemy;
            }

            return null;
        }

        /// <summary>
        /// Creates the actor's overlay and subscribes the tap and long-press handlers, then fills
        /// name, class, height and the starting bars from its stats.
        /// </summary>
        private void InitializeActor_Targeting(Actor actor)
        {
            actor.UI = Instantiate(_unitUIOverlayPrefab);
            actor.UI.OnSelect.AddListener(ActorUISelect);
            actor.UI.OnLongPress.AddListener(ActorUILongPress);
            actor.UI.CharacterName =
                Localization.Instance.GetCharacterName(actor.Stats.GetCharacterIdAsString(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager)
                    .GetCharacterVisualId());
            // Level is written before _spawnUnit assigns it, so _spawnUnit sets the label again
            // afterwards.
            actor.UI.CharacterLevel = actor.Level.ToString();
            actor.UI.CharacterClass = (int)actor.Stats.CharacterClass.FinalValue;
            actor.UI.CharacterHeight = actor.Unit.Character.Height;
            actor.UI.IsTargetingModeSkillFirst = false;
            actor.UI.NormalizedHealth = (float)(actor.Stats.Health.FinalValue / actor.Stats.MaxHealth.FinalValue);
            actor.UI.NormalizedEnergy = (float)(actor.Stats.Energy.FinalValue / actor.Stats.MaxEnergy.FinalValue);
        }

        /// <summary>
        /// The overlay is destroyed; CreateActor builds a new one when the pool entry is reused.
        /// </summary>
        private void ReleaseActor_Targeting(Actor actor)
        {
            Destroy(actor.UI.gameObject);
        }

        /// <summary>
        /// True when the skill's bit is set for any live actor in the attacker's AllowedTargets, so
        /// the given target only has to be non-null. Masks {3: 0b01, 5: 0b10} combine to 0b11,
        /// which allows skill index 1.
        /// </summary>
        public bool IsSkillAvailable(Actor attacker, Actor target, ISkill skill)
        {
            if (attacker == null || !attacker.IsAlive || target == null || skill == null)
            {
                return false;
            }

            // The masks of all live actors are ORed together; entries keyed by other indices are
            // ignored.
            int allTargets = 0;
            for (int i = 0; i < _actorsCount; ++i)
            {
                Actor otherActor = _actors[i];
                int targetMask;
                if (attacker.AllowedTargets.TryGetValue(otherActor.Index, out targetMask))
                {
                    allTargets |= targetMask;
                }
            }

            int skillIndex = attacker.AvailableSkills.IndexOf(skill);
            if (skillIndex == -1)
            {
                return false;
            }

            return (allTargets & (1 << skillIndex)) != 0;
        }

        /// <summary>
        /// Checks the skill's bit for this specific target, and is false when the target has no
        /// entry or the skill is not in the attacker's list.
        /// </summary>
        public bool IsTargetAvailable(Actor attacker, Actor target, ISkill skill)
        {
            if (attacker == null || !attacker.IsAlive || target == null || skill == null)
            {
                return false;
            }


            int allowedSkills;
            if (attacker.AllowedTargets.TryGetValue(target.Index, out allowedSkills))
            {
                int skillIndex = attacker.AvailableSkills.IndexOf(skill);
                if (skillIndex != -1)
                {
                    return (allowedSkills & (1 << skillIndex)) != 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Targeting state shared with the HUD: TargetingFinished is what HandlePlayerAttack polls,
        /// and all of it is reset by DisableTargeting.
        /// </summary>
        public bool TargetingFinished { get; private set; }
        public Actor CurrentAttacker { get; private set; }
        public ISkill CurrentSkill { get; private set; }
        public Actor NextAttacker { get; private set; }

        private Actor _previousSelectedTarget;
        private Actor _currentSelectedTarget;

        /// <summary>
        /// Calls the visitor for each live actor in pool order.
        /// </summary>
        protected void VisitActors(ActorVisitor v)
        {
            for (int i = 0; i < _actorsCount; ++i)
            {
                v(_actors[i]);
            }
        }

        /// <summary>
        /// Fills in a skill when none is chosen, using a skill that IsSkillAvailable accepts
        /// against an actor flagged IsTarget. It then marks selectable targets team by team,
        /// starting after the attacker's team, and picks a default target when none is selected.
        /// </summary>
        protected void ValidateCurrentTargetAndSkill()
        {
            if (CurrentSkill == null)
            {
                // Update selection only if current isn't valid
                int availableSkillCount = CurrentAttacker.AvailableSkills.Count;
                for (int skillIndex = 0; skillIndex < availableSkillCount; ++skillIndex)
                {
                    ISkill skill = CurrentAttacker.AvailableSkills[skillIndex];
                    for (int actorIndex = 0; actorIndex < _actorsCount; ++actorIndex)
                    {
                        Actor target = _actors[actorIndex];
                        if (target.IsTarget)
                        {
                            if (IsSkillAvailable(CurrentAttacker, target, skill))
                            {
                                CurrentSkill = skill;
                                CurrentAttacker.LastSelectedSkillIndex = skillIndex;
                                CurrentSelectedTarget = null; // Force update of target
                                break;
                            }
                        }
                    }
                }
            }

            // Teams are visited starting with the one after the attacker's, so opponents are
            // preferred for the default target.
            if (CurrentSkill != null)
            {
                int teamCount = _teams.Count;
                // A remembered team target wins over the scan when the skill may hit it.
                int teamIndex = CurrentAttacker.Team.Index + 1;
                for (int ti = 0; ti < teamCount; ti++)
                {
                    int t = (teamIndex + ti) % teamCount;
                    Team team = _teams[t];

                    if (CurrentSelectedTarget == null && team.CurrentTarget != null &&
                        IsTargetAvailable(CurrentAttacker, team.CurrentTarget, CurrentSkill))
                    {
                        CurrentSelectedTarget = team.CurrentTarget;
                    }

                    int unitCount = team.Units.Count;
                    // Units are scanned from the middle, wrapping: with five units the order is 2,
                    // 3, 4, 0, 1, so a central unit becomes the default target.
                    int unitIndex = unitCount / 2;
                    for (int ui = 0; ui < team.Units.Count; ui++)
                    {
                        int u = (unitIndex + ui) % team.Units.Count;
                        Unit unit = team.Units[u];
                        Actor target = team.Units[u].Actor;
                        bool targetAvailable = IsTargetAvailable(CurrentAttacker, target, CurrentSkill);
                        target.UI.IsSelectionActive = targetAvailable;

                        if (targetAvailable)
                        {
                            if (CurrentSelectedTarget == null)
                            {
                                CurrentSelectedTarget = target.Team.CurrentTarget = target;
                            }

                            target.UI.SetIsTargetFriendly(CurrentAttacker.Team == target.Team);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens targeting for an attacker. It reuses the last selected skill when it is still
        /// available, falls back to the first skill otherwise, and keeps the current skill if
        /// targeting was already open for a later turn. The HUD is then set up, with the turn's
        /// energy gain previewed when preparing ahead.
        /// </summary>
        public void EnableTargeting(Actor attacker, bool isNextTurn)
        {
            CurrentAttacker = attacker;

            attacker.IsCurrent = true;
            IsWaitingForTarget = true;

            // A skill chosen while preparing early is kept when the same attacker's real turn
            // begins.
            if (!attacker.IsTargetingNextTurn)
            {
                int skillCount = attacker.AvailableSkills.Count;
                if (skillCount > 0)
                {
                    // A last index of 0 or -1 starts at the first skill; only higher indices are
                    // checked for availability.
                    int lastSkillIndex = attacker.LastSelectedSkillIndex != -1 ? attacker.LastSelectedSkillIndex : 0;
                    if (lastSkillIndex > 0 &&
                        !IsSkillAvailable(attacker, CurrentSelectedTarget, attacker.AvailableSkills[lastSkillIndex]))
                    {
                        // Reset skill index to 0 if last selected skill not available
                        lastSkillIndex = 0;
                    }

                    CurrentSkill = skillCount > 0 ? attacker.AvailableSkills[lastSkillIndex] : null;
                }
                else
                {
                    CurrentSkill = null;
                }
            }

            attacker.IsTargetingNextTurn = isNextTurn;

            // Clearing the selection makes ValidateCurrentTargetAndSkill choose a fresh default
            // target.
            CurrentSelectedTarget = null; // Force update of target
            _hud.EnableAttackSelection(CurrentAttacker, CurrentSelectedTarget, CurrentSkill,
                IsSkillAvailable,
                isNextTurn ? (FixedPoint)CurrentAttacker.Stats.EnergyGainPerTurn : (FixedPoint)0);
            UpdateTargeting();

            // Cleared after UpdateTargeting, which may already have marked the choice finished.
            TargetingFinished = false;
        }

        /// <summary>
        /// Estimate-time handler for nested skills: they run with triggerUseSkill false and no
        /// animation.
        /// </summary>
        private IEnumerator _damageEstimateSkill(ISkillContext context, ISkill skill, bool triggerUseSkill)
        {
            IEnumerator applyOp = skill.Apply(context, false);
            while (applyOp.MoveNext())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Apply chance of the most recent status effect in the estimate. Damage and energy count
        /// toward the preview only when it is at least 1.
        /// </summary>
        private FixedPoint _currentApplyChance;

        /// <summary>
        /// Certain energy changes are folded into the target's EnergyEstimate with the same
        /// operation the stat entry would apply. The effect is then applied to the simulated
        /// context, whatever the chance.
        /// </summary>
        private void _damageEstimateStatusEffect(ISkillContext context, FixedPoint applyChance, StatusEffect effect)
        {
            _currentApplyChance = applyChance;
            if (_currentApplyChance >= 1)
            {
                StatListEntry energyEntry = effect.Stats.Find(StatName.Energy);
                if (energyEntry != null)
                {
                    Actor targetActor = FindActor(context.Target);
                    targetActor.EnergyEstimate = CharacterStats.PerformOp(targetActor.Stats, energyEntry, targetActor
                        .EnergyEstimate);
                }
            }

            effect.Apply(context);
        }

        /// <summary>
        /// Damage is recorded for the preview only when the last apply chance was certain, but it
        /// is always applied to the simulated stats so later steps see it.
        /// </summary>
        private void _damageEstimateDamage(ISkillContext context, Damage damage)
        {
            Actor target = FindActor(context.Target);
            if (target != null)
            {
                if (_currentApplyChance >= 1)
                {
                    target.DamageEstimate.Add(damage);
                }

                // Apply damage to simulated target
                CharacterStats.ApplyDamage(context, damage, true);
            }
        }

        /// <summary>
        /// Recomputes every actor's damage and energy preview by running the selected skill against
        /// the selected target in a simulated context, with animation callbacks off.
        /// </summary>
        protected void UpdateDamageEstimates()
        {
            // Cleared while the simulation runs, so the stat callbacks show no popups and do not
            // change skill lists.
            _damageAnimationsEnabled = false;
            for (int t = 0; t < _actorsCount; t++)
            {
                _actors[t].DamageEstimate.SetToZero();
                _actors[t].EnergyEstimate = 0;
            }

            if (CurrentSkill != null && CurrentSelectedTarget != null)
            {
                // When attacking an enemy, the non-target team is the attacker's own; when
                // targeting an ally, it is the next team by index.
                Team nonTargetTeam = CurrentAttacker.Team != CurrentSelectedTarget.Team
                    ? CurrentAttacker.Team
                    : _teams[(CurrentAttacker.Team.Index + 1) % _teams.Count];
                // The constant random function keeps the estimate from drawing from CombatRandom;
                // true marks the context as simulated.
                ProxyContext context = ProxyContext.Allocate(new RandomGenerator(() => 65536),
                    _damageEstimateSkill, _damageEstimateStatusEffect, _damageEstimateDamage,
                    CurrentAttacker.Stats, CurrentAttacker.Team.UnitStats,
                    CurrentSelectedTarget.Stats, CurrentSelectedTarget.Team.UnitStats,
                    nonTargetTeam.UnitStats, true);

                IEnumerator op = CurrentSkill.Apply(context, true);

                while (op.MoveNext())
                {
                } // Estimations assume client is already up-to-date, since we don't need to worry about the timing

                ProxyContext.Release(context);
            }

            _damageAnimationsEnabled = true;
        }

        /// <summary>
        /// Per-frame targeting refresh. It takes the HUD's selected skill, validates the skill and
        /// target, recomputes estimates when the target changes, marks selectable and selected
        /// actors, pushes state to the HUD, and sets TargetingFinished.
        /// </summary>
        public void UpdateTargeting()
        {
            if (CurrentAttacker == null)
            {
                return;
            }

            // Choosing another skill in the HUD clears the target so a fresh default is picked.
            if (CurrentSkill != _hud.SelectedAttack)
            {
                CurrentSkill = _hud.SelectedAttack;
                CurrentSelectedTarget = null;
            }

            ValidateCurrentTargetAndSkill();

            // Estimates are recomputed only on a target change, not every frame.
            if (CurrentSelectedTarget != PreviousSelectedTarget)
            {
                CurrentSkill = _hud.SelectedAttack;
                PreviousSelectedTarget = CurrentSelectedTarget;
                UpdateDamageEstimates();
            }

            int availableTargetCount = 0;
            for (int i = 0; i < _actorsCount; ++i)
            {
                Actor target = _actors[i];
                if (IsTargetAvailable(CurrentAttacker, target, CurrentSkill))
                {
                    target.IsSelectionActive = true;
                    target.UI.SetTargetEffectiveness(CurrentAttacker.Stats, target.Team == CurrentAttacker.Team);
                    target.UI.SetIsTargetFriendly(target.Team == CurrentAttacker.Team);
                    availableTargetCount++;
                }
                else
                {
                    target.IsSelectionActive = false;
                }
            }

            // The number of targets the skill can take at once.
            int maxTargets = CurrentSkill != null ? CurrentSkill.GetMaxTargetCount() : 0;
            for (int i = 0; i < _actorsCount; ++i)
            {
                Actor target = _actors[i];
                if (target.IsSelectionActive)
                {
                    // The chosen target is selected, and when the skill can take every available
                    // target, all of them on the side its primary targets allow are too: with a
                    // maximum of 3 and 2 available enemies, an enemy skill selects both.
                    target.IsSelected = CurrentSkill != null && (target == CurrentSelectedTarget ||
                                                                 (maxTargets >= availableTargetCount &&
                                                                  // Prefer friend, but double check can't target friend
                                                                  ((target.Team != CurrentAttacker.Team &&
                                                                    CurrentSkill.HasPrimaryTargets(
                                                                        PrimaryTargets.Enemy |
                                                                        PrimaryTargets.EnemyTeam)) ||
                                                                   (target.Team == CurrentAttacker.Team &&
                                                                    CurrentSkill.HasPrimaryTargets(
                                                                        PrimaryTargets.User | PrimaryTargets.UserTeam))
                                                                  )));
                }
            }

            _hud.UpdateAttackSelection(CurrentAttacker, CurrentSelectedTarget, CurrentSkill,
                IsSkillAvailable,
                CurrentAttacker.IsTargetingNextTurn
                    ? (FixedPoint)CurrentAttacker.Stats.EnergyGainPerTurn
                    : (FixedPoint)0);

            // Finished when the HUD or a confirming tap no longer waits and the skill and target
            // are both set and valid.
            TargetingFinished = (!_hud.IsWaitingSelection || !IsWaitingForTarget) &&
                                CurrentSkill != null && CurrentSelectedTarget != null &&
                                IsSkillAvailable(CurrentAttacker, CurrentSelectedTarget, CurrentSkill) &&
                                IsTargetAvailable(CurrentAttacker, CurrentSelectedTarget, CurrentSkill);

            UpdateTargetingSkillPreview();
        }

        /// <summary>
        /// Preview health is current health minus the estimated physical, mental and direct damage,
        /// over max: 100 - 20 - 10 - 5 over 200 gives 0.325.
        /// </summary>
        public void UpdateTargetingHealthPreview(Actor actor)
        {
            if (CurrentSkill != null)
            {
                actor.UI.NormalizedPreviewHealth =
                    (float)((actor.Unit.Stats.Health.FinalValue - actor.DamageEstimate.Physical -
                             actor.DamageEstimate.Mental - actor.DamageEstimate.Direct) /
                            actor.Unit.Stats.MaxHealth.FinalValue);
            }
            else
            {
                actor.UI.NormalizedPreviewHealth = (float)(actor.Unit.Stats.Health.FinalValue /
                                                           actor.Unit.Stats.MaxHealth.FinalValue);
            }
        }

        /// <summary>
        /// The attacker's preview subtracts the skill's energy cost; other actors add their
        /// estimated energy change.
        /// </summary>
        public void UpdateTargetingEnergyPreview(Actor actor)
        {
            if (CurrentSkill != null)
            {
                if (actor == CurrentAttacker)
                {
                    actor.UI.NormalizedPreviewEnergy = (float)((actor.Unit.Stats.Energy.FinalValue -
                                                                CurrentSkill.EnergyCost) /
                                                               actor.Unit.Stats.MaxEnergy.FinalValue);
                }
                else
                {
                    actor.UI.NormalizedPreviewEnergy = (float)((actor.Unit.Stats.Energy.FinalValue +
                                                                actor.EnergyEstimate) /
                                                               actor.Unit.Stats.MaxEnergy.FinalValue);
                }
            }
            else
            {
                actor.UI.NormalizedPreviewEnergy = (float)(actor.Unit.Stats.Energy.FinalValue /
                                                           actor.Unit.Stats.MaxEnergy.FinalValue);
            }
        }

        /// <summary>
        /// Redraws previews for every pool entry.
        /// </summary>
        public void UpdateTargetingSkillPreview()
        {
            foreach (Actor actor in _actors)
            {
                UpdateTargetingHealthPreview(actor);
                UpdateTargetingEnergyPreview(actor);
            }
        }

        /// <summary>
        /// Clears every estimate and redraws, so previews show current values.
        /// </summary>
        public void DisableTargetingSkillPreview()
        {
            foreach (Actor actor in _actors)
            {
                actor.DamageEstimate.SetToZero();
                actor.EnergyEstimate = 0;
            }

            UpdateTargetingSkillPreview();
        }

        /// <summary>
        /// Closes the HUD's attack selection, clears every actor's selection marks and resets the
        /// targeting state; it does nothing when targeting is not open.
        /// </summary>
        public void DisableTargeting()
        {
            if (CurrentAttacker != null)
            {
                _hud.DisableAttackSelection();
                foreach (Actor target in _actors)
                {
                    target.IsSelectionActive = false;
                    target.IsSelected = false;
                }

                CurrentSkill = null;
                CurrentAttacker.IsTargetingNextTurn = false;
                CurrentAttacker.IsCurrent = false;
                CurrentAttacker = null;
                CurrentSelectedTarget = null;
            }
        }

        /// <summary>
        /// Stops dequeuing, hides actors and closes the HUD. In test mode it ends the model combat
        /// and opens the debug picker; otherwise it opens the mission end popup with the reward and
        /// battle data.
        /// </summary>
        private void EndCombat(bool victory)
        {
            _combatRunning = false;
            ActorsEnabled = false;
            SingletonMonoBehaviour<PopupManager>.Instance.Close<CombatHUD>();

            if (RunInTestMode == true)
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                    new EndCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
                SingletonMonoBehaviour<PopupManager>.Instance.Open<BattleDebugSelectionPopup>(PopupManager.OpenFlags
                    .Additive);
            }
            else
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<MissionEndPopup>(PopupManager.OpenFlags.Additive,
                    (popup) =>
                    {
                        CombatModel model = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat;

                        // Later checks override earlier ones, so FTUE beats solo clue, which beats
                        // daily dungeon, which beats case progression.
                        RewardEntry reward = null;
                        if (model.CaseProgression != null)
                        {
                            reward = model.CaseProgression.Ref.GetRewardEntry();
                        }

                        if (model.DailyDungeonModel != null)
                        {
                            reward = model.DailyDungeonModel.Ref.GetRewardEntry();
                        }

                        if (model.SoloClueModel != null)
                        {
                            reward = model.SoloClueModel.Ref.GetRewardEntry();
                        }

                        // FTUE battles take the first reward entry listed for the next FTUE battle
                        // from the cashier.
                        if (model.FTUEBattlesModel != null)
                        {
                            reward = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier
                                .GetRewardEntryById(model.FTUEBattlesModel.Ref.GetRewardEntriesForNextFTUEBattle()[0]);
                        }

                        FpsStatistics.Instance.StopRecording();

                        popup.Init(victory,
                            reward,
                            model.CurrentEncounter.PlayerCharacters,
                            model.CurrentEncounter.PlayerCharacterLevelBeforeBattle,
                            model.CurrentEncounter.PlayerCharacterXpBeforeBattle,
                            model.CurrentEncounter.MaxSimultaneousEnemies(),
                            model.TurnActions, model.Units);
                    });
            }
        }

        /// <summary>
        /// Caches the death dissolve wait, which ActorDie and ActorRevive need.
        /// </summary>
        public void Awake()
        {
            _deathDissolveWaitForSeconds = new WaitForSeconds(_deathDissolveDelay);
        }

        /// <summary>
        /// The first enabled instance becomes Instance and resets the turn and wave counters; any
        /// later instance destroys its own GameObject.
        /// </summary>
        public void OnEnable()
        {
            if (Instance == null)
            {
                Instance = this;
                _turnIndex = 1;
                _currentWaveIndex = -1;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Clears Instance only when it still points at this object.
        /// </summary>
        public void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Static, so it outlives the scene object; OnEnable and OnDisable keep it in step.
        /// </summary>
        public static CombatVisualization Instance { get; private set; }

        private WaitForSeconds _deathDissolveWaitForSeconds;

        /// <summary>
        /// Buffer and cursor passed by ref to DequeueAction, which fills the buffer and moves the
        /// cursor on.
        /// </summary>
        private Pegasus.Model.Combat.CombatModel.TurnAction _turnAction;
        private int _turnActionIndex;

        /// <summary>
        /// Seeded from InitializeCombat's random value; live proxy contexts draw from it.
        /// </summary>
        private Pegasus.Model.RandomModel CombatRandom;

        /// <summary>
        /// Takes at most one turn action per frame and only when no visual action is running, then
        /// refreshes targeting and overlays outside replay. It waits for the HUD, throws when
        /// GameManager is missing, and pauses while an FTUE step holds the combat.
        /// </summary>
        private void Update()
        {
            if (_hud == null)
            {
                return;
            }

            if (SingletonMonoBehaviour<GameManager>.Instance == null)
            {
                throw new Exception("GameManager is null");
            }

            // Cleared while a battle-end FTUE step is shown; nothing more is dequeued until the
            // step's callback runs.
            if (!allowAdvanceCombat)
            {
                return;
            }

            CombatModel combatModel = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat;

            if (_combatRunning && combatModel != null)
            {
                // The idle check is what makes actions play in order.
                if (_totalActionsPlaying <= 0)
                {
                    if (combatModel.DequeueAction(ref _turnActionIndex, ref _turnAction))
                    {
                        if (CombatRandom != null)
                        {
                            // The camera is updated with the random state before the action runs.
                            CombatCamera.UpdateState(CombatRandom.State, _turnAction);
                        }

                        if (_combatRunning) PerformTurnAction(combatModel, _turnAction);
                    }
                }
            }

            // During replay, targeting and overlay refreshes are skipped.
            if (!_playbackOn)
            {
                UpdateTargeting();
                UpdateActors();
            }
        }

        /// <summary>
        /// Dispatches one turn action. Most cases only start coroutines, so the HUD's end
        /// notification arrives when the work has begun, not when it is done.
        /// </summary>
        internal void PerformTurnAction(CombatModel combat, CombatModel.TurnAction action)
        {
            // The HUD is notified before and after each action.
            _hud.OnPerformTurnActionStart(action);

            switch (action.Type)
            {
                case CombatModel.ActionType.InitializeCombat:
                    Log(1, string.Format("Initialize combat: {0}", action.Random));
                    // The seed arrives with InitializeCombat, so that action must precede any
                    // action that uses CombatRandom.
                    CombatRandom = new RandomModel(action.Random);
                    SingletonMonoBehaviour<FTUEManager>.Instance.CurrentCombatTurn = 0;
                    break;
                case CombatModel.ActionType.SetWave:
                    Log(1, string.Format("Set Wave: {0}", action.WaveIndex));
                    _currentWaveIndex = action.WaveIndex;

                    // Before each wave outside replay, moments run before the wave starts.
                    if (!_playbackOn)
                    {
                        HandleMoment(true,
                            combat,
                            false);
                    }

                    break;
                case CombatModel.ActionType.WaveVictory:
                    Log(1, "Wave Victory");

                    // Wave victory outside replay runs post-wave moments.
                    if (!_playbackOn)
                    {
                        HandleMoment(false,
                            combat,
                            false);
                    }

                    break;
                case CombatModel.ActionType.ChangeTeamControl:
                    Log(1,
                        string.Format("Change Team Control: {0} to {1}", action.TeamIndex,
                            action.PlayerControlled ? "Player" : "Ai"));

                    if (!_playbackOn)
                    {
                        _teams[action.TeamIndex].IsPlayerControlled = action.PlayerControlled;
                    }

                    break;
                case CombatModel.ActionType.DefineTeam:
                    Log(1, string.Format("Define team: {0}", _teams.Count));
                    // Team index is its position; the first team is not an NPC.
                    _teams.Add(new Team
                    {
                        Index = _teams.Count,
                        IsNPC = _teams.Count > 0,
                        IsPlayerControlled = action.PlayerControlled
                    });

                    // A regular-rules override switches team 0 to autoplay as soon as a team is
                    // defined.
                    if (SingletonMonoBehaviour<GameManager>.Instance.ShouldOverrideRegularRules(
                            "Combat", "Autoplay"))
                    {
                        ToggleAutoplay(true);
                    }

                    break;
                case CombatModel.ActionType.DefineUnit:
                    Team team = _teams[action.TeamIndex];
                    Log(1,
                        string.Format("Define unit for team: {0} unit index: {1}", action.TeamIndex, team.Units.Count));
                    // The unit's index is the current unit count, which must match the model's
                    // unit order.
                    Unit unit =
                        new Unit
                        {
                            Team = team,
                            IndexWithinTeam = team.Units.Count,
                            Actor = null
                        };
                    // The id is read from the model at the index the unit is about to take.
                    unit.CharacterId = combat.GetCharacterId(_units.Count);
                    _units.Add(unit);
                    _teams[action.TeamIndex].Units.Add(unit);
                    break;
                case CombatModel.ActionType.DefineSkill:
                    // Skills are stored in action order, so positions match the model's skill
                    // indices.
                    Unit definedUnit = _units[action.UnitIndex];
                    ISkill definedSkill = combat.Units[action.UnitIndex].Skills[action.SkillIndex];
                    definedUnit.DefinedSkills.Add(definedSkill);
                    Log(1,
                        string.Format("Define skill for unit: {0} skill: {1} ",
                            LogCharacter(action.UnitIndex), LogSkill(action.UnitIndex, action.SkillIndex)));
                    break;
                case CombatModel.ActionType.UnitSpawn:
                    StartCoroutine(_spawnUnit(combat, action));
                    break;
                // Removes a unit: frees its node, clears any targeting reference to it, releases
                // its actor and unit from the lists, and destroys the character.
                case CombatModel.ActionType.UnitDespawn:
                    Unit despawnedUnit = _units[action.UnitIndex];
                    Log(1,
                        string.Format("Despawning unit: {0} from team: {1}", LogCharacter(action.UnitIndex),
                            action.TeamIndex));

                    // The occupant is removed before the actor is released, so its node is free.
                    UnitNavigation.Instance.Nodes[despawnedUnit.Actor.Navigator.CurrentNode]
                        .RemoveOccupant(despawnedUnit.Actor.Navigator);

                    // References are cleared before the release, which swaps pool slots.
                    if (CurrentAttacker == despawnedUnit.Actor)
                    {
                        CurrentAttacker = null;
                        CurrentSkill = null;
                    }

                    if (CurrentSelectedTarget == despawnedUnit.Actor)
                    {
                        CurrentSelectedTarget = null;
                    }

                    for (int i = 0; i < _teams.Count; ++i)
                    {
                        if (_teams[i].CurrentTarget == despawnedUnit.Actor)
                        {
                            _teams[i].CurrentTarget = null;
                        }
                    }

                    ReleaseActor(despawnedUnit.Actor);
                    // ReleaseActor moved it just past the live range; this removes it from the
                    // pool instead of keeping it for reuse.
                    _actors.Remove(despawnedUnit.Actor);
                    _units.Remove(despawnedUnit);
                    _teams[action.TeamIndex].Units.Remove(despawnedUnit);
                    // The Actor object remains referenced only through the unit removed above.
                    Destroy(despawnedUnit.Actor.Navigator.gameObject);
                    break;
                case CombatModel.ActionType.UnitMoveToCombat:
                    Log(2, string.Format("Move unit to combat: {0}", LogCharacter(action.UnitIndex)));
                    Unit arenaUnit = _units[action.UnitIndex];
                    // Replay places units directly; live play walks them, and only team 0 units
                    // pull the camera.
                    if (_playbackOn)
                    {
                        StartCoroutine(MoveToReadyNode(arenaUnit.Actor));
                    }
                    else
                    {
                        StartCoroutine(TravelToReadyNode(arenaUnit.Actor, arenaUnit.Team.Index == 0));
                    }

                    break;
                case CombatModel.ActionType.WaitForMovingUnits:
                    Log(2, "Wait for moving units");
                    StartCoroutine(WaitForMovingUnits());
                    break;
                case CombatModel.ActionType.UnitSkill:
                    Unit attackingUnit = _units[action.UnitIndex];
                    Log(1,
                        string.Format("Unit use skill (isNPC: {0}): {1} vs {2} skill {3}", attackingUnit.Actor.IsNPC,
                            LogCharacter(action.UnitIndex), LogCharacter(action.TargetIndex),
                            LogSkill(action.UnitIndex, action.SkillIndex)));

                    // Live player-controlled skills were already started by HandlePlayerAttack, so
                    // only AI actions, or any action during replay, are animated here.
                    if (!action.PlayerControlled || _playbackOn)
                    {
                        Unit targetUnit = _units[action.TargetIndex];
                        StartCoroutine(HandleUnitSkill(attackingUnit.Actor, targetUnit.Actor,
                            attackingUnit.AvailableSkills[action.SkillIndex]));
                    }

                    break;
                case CombatModel.ActionType.PlayerInput:
                    Log(1, string.Format("Wait for player input: {0}", LogCharacter(action.UnitIndex)));
                    // Test mode answers player input with autoplay; during replay nothing waits
                    // for input.
                    if (RunInTestMode == true)
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                            new StartAutoplayCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
                    }
                    else if (!_playbackOn)
                    {
                        StartCoroutine(HandlePlayerAttack(_units[action.UnitIndex].Actor));
                    }

                    break;
                case CombatModel.ActionType.SetNextAttacker:
                    Log(2, string.Format("Set next attacker: {0}", LogCharacter(action.UnitIndex)));
                    StartCoroutine(HandleSetNextAttacker(action.UnitIndex));
                    break;
                case CombatModel.ActionType.AdvanceTurn:
                    StartCoroutine(AdvanceTurn());
                    break;
                case CombatModel.ActionType.CombatReady:
                    Log(1, "Combat Ready");
                    // The camera receives the team and unit lists before the combat becomes ready.
                    CombatCamera.SetTeamAndUnits(_teams, _units);

                    StartCoroutine(HandleCombatReady(action.WaveIndex));
                    FpsStatistics.Instance.StartRecording(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CurrentBattleScene);
                    break;
                case CombatModel.ActionType.Victory:
                {
                    Log(1, "Victory");

                    // A battle-end FTUE step pauses dequeuing and starts the result sequence only
                    // from the step's done callback.
                    if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE &&
                        SingletonMonoBehaviour<FTUEManager>.Instance.IsBattleEndStep())
                    {
                        allowAdvanceCombat = false;
                        SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
                        SingletonMonoBehaviour<FTUEManager>.Instance.SetStepDoneCallback(() =>
                        {
                            allowAdvanceCombat = true;
                            StartCoroutine(HandleVictory());
                        });
                    }
                    else
                    {
                        // Post-battle moments run only outside replay and without an FTUE step.
                        if (!_playbackOn)
                        {
                            HandleMoment(false,
                                combat,
                                true);
                        }
                        
                        StartCoroutine(HandleVictory());
                    }
                }
                    break;
                case CombatModel.ActionType.Defeat:
                {
                    Log(1, "Defeat");
                    
                    // Same as victory, but defeat runs no post-battle moment.
                    if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE &&
                        SingletonMonoBehaviour<FTUEManager>.Instance.IsBattleEndStep())
                    {
                        allowAdvanceCombat = false;
                        SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
                        SingletonMonoBehaviour<FTUEManager>.Instance.SetStepDoneCallback(() =>
                        {
                            allowAdvanceCombat = true;
                            StartCoroutine(HandleDefeat());
                        }); 
                    }
                    else
                    {
                        StartCoroutine(HandleDefeat());
                    }
                }
                    break;
                case CombatModel.ActionType.SetActionClock:
                    Log(2, string.Format("Set action clock: {0} to {1}", action.UnitLevel,
                        LogCharacter(action.UnitIndex)));
                    // The clock value travels in the UnitLevel field.
                    _units[action.UnitIndex].Actor.ActionClock = action.UnitLevel;
                    break;
                case CombatModel.ActionType.TurnStart:
                    Log(2, string.Format("Turn Start: {0}", LogCharacter(action.UnitIndex)));

                    // A battle-start FTUE step delays the turn-start work until the step is done.
                    if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE &&
                        SingletonMonoBehaviour<FTUEManager>.Instance.IsBattleStartStep())
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
                        SingletonMonoBehaviour<FTUEManager>.Instance.SetStepDoneCallback(() =>
                        {
                            StartCoroutine(HandleTurnStart(_units[action.UnitIndex].Actor));
                        });
                    }
                    else
                    {
                        StartCoroutine(HandleTurnStart(_units[action.UnitIndex].Actor));
                    }

                    break;
                case CombatModel.ActionType.TurnEnd:
                    Log(2, string.Format("Turn End: {0}", LogCharacter(action.UnitIndex)));
                    StartCoroutine(HandleTurnEnd(_units[action.UnitIndex].Actor));
                    break;
                case CombatModel.ActionType.ClearTargets:
                    Log(3, string.Format("Clear targets: {0}", LogCharacter(action.UnitIndex)));
                    StartCoroutine(HandleClearTargets(action.UnitIndex));
                    break;
                case CombatModel.ActionType.AddTarget:
                    Log(3,
                        string.Format("Add target: {0} vs {1} skill {2}", LogCharacter(action.UnitIndex),
                            LogCharacter(action.TargetIndex), LogSkill(action.UnitIndex, action.SkillIndex)));
                    StartCoroutine(HandleAddTarget(action.UnitIndex, action.SkillIndex, action.TargetIndex));
                    break;
                case CombatModel.ActionType.AutoplaySync:
                    if (_playbackOn)
                    {
                    }
                    else
                    {
                        // Outside replay: if the player switched autoplay off but team 0 is still
                        // AI, autoplay is ended, and the model is then asked to advance.
                        if (_autoplayOn == false && !_teams[0].IsPlayerControlled && !_playbackOn)
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new EndAutoplayCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));

                        if (!_playbackOn)
                        {
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                                new AdvanceCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
                        }
                    }

                    break;
            }

            _hud.OnPerformTurnActionEnd(action);
        }

        /// <summary>
        /// Cleared during FTUE battle-end steps; Update checks it before dequeuing.
        /// </summary>
        private bool allowAdvanceCombat = true;

        /// <summary>
        /// Plays the story moments before (pre) or after a wave. Each moment raises
        /// _totalActionsPlaying until its popup's callback lowers it, which holds back every later
        /// turn action. Case missions read the moments from the wave definition, FTUE battles from
        /// the FTUEBattle row.
        /// </summary>
        private void HandleMoment(bool pre,
            CombatModel combat,
            bool victory)
        {
            // Case progression wave definitions are found by WaveId.
            if (combat.CaseProgression != null)
            {
                StoryBattles waveDefinition = null;
                if (!victory)
                {
                    // Pre-wave uses CurrentWave + 1, post-wave uses CurrentWave: with CurrentWave
                    // 0, pre-wave looks up WaveId 1.
                    waveDefinition = combat.CaseProgression.Ref.GetCurrentMission(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager)
                        .Find(battle => battle.WaveId == combat.CurrentWave + (pre ? 1 : 0));
                }
                else
                {
                    // At battle victory the definition comes from the previous mission with WaveId
                    // CurrentWave + 1.
                    waveDefinition = combat.CaseProgression.Ref.GetPreviousMission(
                            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager)
                        .Find(battle => battle.WaveId == combat.CurrentWave + 1);
                }

                // Moments and narratives are parallel arrays read by the same index.
                int[] moments = pre ? waveDefinition.GetMomentIDPre() : waveDefinition.GetMomentIDPost();

                for (int i = 0; i < moments.Length; ++i)
                {
                    int[] narratives = pre ? waveDefinition.GetNarrativeIDPre() : waveDefinition.GetNarrativeIDPost();
                    int narrativeId = narratives[i];
                    int momentType = moments[i];

                    switch (momentType)
                    {
                        case 1: // Dialogue
                            // Type 1 is dialogue.
                            _totalActionsPlaying++;

                            UnityEngine.Debug.LogFormat("Starting narrative {1} wave, id: {0}", narrativeId,
                                pre ? "before" : "after");

                            // The dialogue camera uses the first spline found in the scene.
                            CameraSpline[] cameraSplines = FindObjectsOfType(typeof(CameraSpline)) as CameraSpline[];

                            CombatCamera.FocusCamera(cameraSplines[0], "Dialogue", 2.0f,
                                AnimationCurve.EaseInOut(0, 0, 1, 1));

                            ActorsEnabled = false;
                            SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(
                                PopupManager.OpenFlags.Additive,
                                delegate(DialoguePopup popup)
                                {
                                    popup.Init(narrativeId, delegate
                                    {
                                        _totalActionsPlaying--;
                                        ActorsEnabled = true;
                                    });
                                });
                            break;

                        case 2: // Evidence gathering
                            // Type 2 is evidence gathering: the HUD is closed and reopened when it
                            // finishes, with limited widgets until FTUE is complete.
                            _totalActionsPlaying++;
                            UnityEngine.Debug.Log("Evidence gathering!");

                            ActorsEnabled = false;
                            SingletonMonoBehaviour<PopupManager>.Instance.Close<CombatHUD>();
                            SingletonMonoBehaviour<PopupManager>.Instance.Open<EvidenceGatheringPopup>(
                                PopupManager.OpenFlags.Additive,
                                popup =>
                                {
                                    popup.Init(narrativeId, waveDefinition.EvidenceId,
                                        _evidenceGatheringCameraController, _evidenceGatheringEntry, () =>
                                        {
                                            SingletonMonoBehaviour<PopupManager>.Instance.Open<CombatHUD>(
                                                PopupManager.OpenFlags.Additive, combatHUD =>
                                                {
                                                    if (!SingletonMonoBehaviour<FTUEManager>.Instance
                                                            .IsFTUEComplete())
                                                    {
                                                        combatHUD.ToggleLimitedWidgets(true);
                                                    }
                                                });
                                            _totalActionsPlaying--;
                                            // Actors reappear after pre-wave evidence and stay
                                            // hidden after post-wave evidence.
                                            ActorsEnabled = pre;
                                        });
                                });
                            break;
                    }
                }
            }
            else if (combat.FTUEBattlesModel != null)
            {
                // FTUE battles read one moment type from the row for the current wave.
                int momentType = pre
                    ? combat.FTUEBattle[combat.CurrentWave].MomentIDPre
                    : combat.FTUEBattle[combat.CurrentWave].MomentIDPost;

                int narrativeId = -1;
                // The narrative id is stored as text; a failed parse leaves 0.
                int.TryParse(pre
                        ? combat.FTUEBattle[combat.CurrentWave].FTUEIDPre
                        : combat.FTUEBattle[combat.CurrentWave].FTUEIdPost,
                    out narrativeId);

                // An id below 1 means no narrative, so the moment is skipped with a warning.
                if (narrativeId < 1)
                {
                    Debug.LogWarning(
                        "Make sure to fill a value either in the FTUEIDPre or FTUEIdPost columns in the FTUEBattles GED sheet.");
                    return;
                }

                switch (momentType)
                {
                    case 1: // Dialogue
                        _totalActionsPlaying++;

                        UnityEngine.Debug.LogFormat("Starting narrative {1} wave, id: {0}", narrativeId,
                            pre ? "before" : "after");

                        CameraSpline[] cameraSplines = FindObjectsOfType(typeof(CameraSpline)) as CameraSpline[];

                        CombatCamera.FocusCamera(cameraSplines[0], "Dialogue", 2.0f,
                            AnimationCurve.EaseInOut(0, 0, 1, 1));

                        ActorsEnabled = false;
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(
                            PopupManager.OpenFlags.Additive,
                            delegate(DialoguePopup popup)
                            {
                                popup.Init(narrativeId, delegate
                                {
                                    _totalActionsPlaying--;
                                    ActorsEnabled = true;
                                });
                            });
                        break;

                    case 2: // Evidence gathering
                        _totalActionsPlaying++;
                        UnityEngine.Debug.Log("Evidence gathering!");

                        ActorsEnabled = false;
                        SingletonMonoBehaviour<PopupManager>.Instance.Close<CombatHUD>();
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<EvidenceGatheringPopup>(
                            PopupManager.OpenFlags.Additive,
                            popup =>
                            {
                                popup.Init(narrativeId, combat.FTUEBattle[combat.CurrentWave].EvidenceID,
                                    _evidenceGatheringCameraController, _evidenceGatheringEntry, () =>
                                    {
                                        SingletonMonoBehaviour<PopupManager>.Instance.Open<CombatHUD>(
                                            PopupManager.OpenFlags.Additive, combatHUD =>
                                            {
                                                if (!SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete())
                                                {
                                                    combatHUD.ToggleLimitedWidgets(true);
                                                }
                                            });
                                        _totalActionsPlaying--;
                                        ActorsEnabled = pre;
                                    });
                            });
                        break;
                }
            }
        }
    }
}
