/*
 * Drives the main camera in combat with two independent timers: a focus blend that eases between
 * two poses, and spline playback that samples a CombatCameraConfig path. Each frame, unless
 * playback mode is on, the focus step runs before the spline step, so an active spline overrides
 * the focus pose. Attack paths are chosen by rerunning the skill against a proxy context seeded
 * with the model's random state. The run collects the damage and status effects the skill reports,
 * and the first one picks a matching camera entry. Public coroutines let other code wait for the
 * focus, the spline, or a named point on the spline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk.Math;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Navigation;
using Pegasus.Utils;
using UnityEngine;

namespace Pegasus.Combat
{
    public class CombatCameraController : MonoBehaviour
    {
        /// <summary>
        /// Spline playback state; _timer counts down from _duration. A zeroed struct counts as
        /// finished, so nothing plays until a path is assigned.
        /// </summary>
        private struct SplineData
        {
            public float _timer;
            public float _duration;

            public CombatCameraConfig.CameraData _cameraData;
            public bool _quickDefaultPosition;
            public bool _endWhenAttackEnds;
            public Vector3 _defaultPosition;
            public Quaternion _defaultRotation;

            public bool Finished
            {
                get
                {
                    return _timer <= 0f;
                }
            }
        }

        /// <summary>
        /// Focus blend state; _timer counts down from _duration while the camera blends from the
        /// old pose to the new one.
        /// </summary>
        private struct FocusData
        {
            public float _timer;
            public float _duration;

            public Vector3 _oldPosition;
            public Vector3 _newPosition;
            public Quaternion _oldRotation;
            public Quaternion _newRotation;
            public AnimationCurve _easing;
        }

        #region Fields

        [SerializeField] private CombatCameraConfig _cameraConfig;
        [SerializeField] private AnimationCurve _cameraFocusDefaultEasing = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        /// <summary>
        /// Node focus uses this value unless the node's camera settings override duration and
        /// easing.
        /// </summary>
        [SerializeField] private float _cameraFocusDefaultDuration = 0.8f;

        private FocusData _focusData;
        private SplineData _splineData;

        private List<CombatVisualization.Team> _teams;
        private List<CombatVisualization.Unit> _units;
        /// <summary>
        /// Its state is set from the model before each proxy run, so proxy draws follow from that
        /// state.
        /// </summary>
        private RandomModel _randomGenerator;
        /// <summary>
        /// Effects reported during proxy runs, added by DamageApplier and StatusApplier and cleared
        /// by CheckEffects.
        /// </summary>
        private List<Tuple<ISkillContext, Damage>> _effects;
        
        #endregion

        #region Methods

        /// <summary>
        /// Draws from the seeded generator with bounds 0 and 65536; proxy contexts use it as their
        /// random source.
        /// </summary>
        private int GetNextRandomNumber()
        {
            return _randomGenerator.GetRandomInRange(0, 65536);
        }

        private void Awake()
        {
            _effects = new List<Tuple<ISkillContext, Damage>>();
            _randomGenerator = new RandomModel();
        }

        /// <summary>
        /// Path time already played. For a 3-second path with 2 seconds left, (1 - 2/3) * 3 = 1.
        /// Because _duration is set from TotalLength, this equals the elapsed seconds.
        /// </summary>
        private float SplineTimerDelta
        {
            get
            {
                return (1f - _splineData._timer / _splineData._duration) * _splineData._cameraData.TotalLength;
            }
        }

        /// <summary>
        /// Eased progress of the focus blend; with duration 0.8 and 0.2 seconds left, the curve is
        /// read at 0.75.
        /// </summary>
        private float FocusTimerDelta
        {
            get
            {
                return _focusData._easing.Evaluate(1f - _focusData._timer / _focusData._duration);
            }
        }

        /// <summary>
        /// Nothing moves while playback mode is on. Focus runs first, so the spline pose wins in a
        /// frame where both are active.
        /// </summary>
        private void Update()
        {
            if (CombatVisualization.Instance.PlaybackOn)
            {
                return;
            }

            UpdateCameraFocus();
            UpdateCameraSpline();
        }

        private void UpdateCameraFocus()
        {
            if (_focusData._timer > 0f)
            {
                var camera = MainCamera.Instance;
                // Clamped at zero so the last frame reaches progress 1 and the wait coroutines see
                // the timer end.
                _focusData._timer = Mathf.Max(0f, _focusData._timer - Time.deltaTime);
                var elapsedTimer = FocusTimerDelta;
                camera.Position = Vector3.Lerp(_focusData._oldPosition, _focusData._newPosition, elapsedTimer);
                camera.Rotation = Quaternion.Lerp(_focusData._oldRotation, _focusData._newRotation, elapsedTimer);
            }
        }

        private void UpdateCameraSpline()
        {
            // After a path flagged for quick default ends, the camera snaps once to the stored
            // pose, and the flag is cleared so later frames leave the camera alone.
            if (_splineData.Finished && _splineData._quickDefaultPosition)
            {
                MainCamera.Instance.Position = _splineData._defaultPosition;
                MainCamera.Instance.Rotation = _splineData._defaultRotation;
                _splineData._quickDefaultPosition = false;
            }
            if (_splineData.Finished)
            {
                return;
            }

            var camera = MainCamera.Instance;
            // The frame in which the timer reaches zero still samples the path end; Finished then
            // stops further updates.
            _splineData._timer = Mathf.Max(0f, _splineData._timer - Time.deltaTime);
            var splineTimer = SplineTimerDelta;
            camera.Position = _splineData._cameraData.EvaluatePosition(splineTimer);
            camera.Rotation = _splineData._cameraData.EvaluateRotation(splineTimer);
        }
        
        /// <summary>
        /// Unity's approximate equality skips a focus that would not move the camera. A positive
        /// duration starts a blend from the current pose and replaces any blend in progress;
        /// otherwise the camera jumps at once.
        /// </summary>
        private void FocusCamera(Vector3 position, Quaternion rotation, float focusDuration, AnimationCurve focusEasing)
        {
            var camera = MainCamera.Instance;

            if (camera.Position == position && camera.Rotation == rotation)
            {
                return;
            }

            if (focusDuration > 0)
            {
                _focusData = new FocusData
                {
                    _oldPosition = camera.Position,
                    _oldRotation = camera.Rotation,
                    _newPosition = position,
                    _newRotation = rotation,
                    _timer = focusDuration,
                    _duration = focusDuration,
                    _easing = focusEasing
                };
                return;
            }

            camera.Position = position;
            camera.Rotation = rotation;
        }

        /// <summary>
        /// A NaN distance leaves both the camera and the focus state untouched.
        /// </summary>
        private void FocusCamera(CameraSpline spline, float splineDistance, float focusDuration, AnimationCurve focusEasing)
        {
            if (float.IsNaN(splineDistance))
            {
                return;
            }
            
            FocusCamera(spline.GetPosition(splineDistance), spline.GetRotation(splineDistance), focusDuration, focusEasing);
        }

        /// <summary>
        /// Runs for each node the unit enters; nodes without a camera spline are ignored.
        /// </summary>
        private void FocusCameraFollowUnitNodeReached(UnitNavigator unit, UnitNavigation.Node node)
        {
            if (node.Camera.Spline != null)
            {
                var duration = node.Camera.FocusOverride ? node.Camera.FocusDuration : _cameraFocusDefaultDuration;
                var easing = node.Camera.FocusOverride ? node.Camera.FocusEasing : _cameraFocusDefaultEasing;

                FocusCamera(node.Camera.Spline, node.Camera.Name, duration, easing);
            }
        }

        /// <summary>
        /// Focuses on the final node, then removes both listeners so the camera stops following at
        /// the destination.
        /// </summary>
        private void FocusCameraFollowUnitDestinationReached(UnitNavigator unit, UnitNavigation.Node node)
        {
            FocusCameraFollowUnitNodeReached(unit, node);
            unit.OnEnterNode.RemoveListener(FocusCameraFollowUnitNodeReached);
            unit.DestinationReached.RemoveListener(FocusCameraFollowUnitDestinationReached);
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Proxy runs and attack selection look units up in these lists, so this must be called
        /// before attack cameras are used.
        /// </summary>
        public void SetTeamAndUnits(List<CombatVisualization.Team> teams, List<CombatVisualization.Unit> units)
        {
            _teams = teams;
            _units = units;
        }

        /// <summary>
        /// Resolves the named point to a distance along the spline; a null spline or an empty name
        /// does nothing.
        /// </summary>
        public void FocusCamera(CameraSpline spline, string name, float focusDuration, AnimationCurve focusEasing)
        {
            if (spline != null && !string.IsNullOrEmpty(name))
            {
                FocusCamera(spline, spline.FindDistanceByName(name), focusDuration, focusEasing);
            }
        }

        /// <summary>
        /// Focuses on the camera pose of the actor's current node; an actor without a navigator, or
        /// at node -1, is ignored.
        /// </summary>
        public void FocusCamera(CombatVisualization.Actor actor)
        {
            var navigator = actor.Navigator;
            var unitNavigation = UnitNavigation.Instance;

            if (navigator != null && navigator.CurrentNode != -1)
            {
                UnitNavigation.Node node = unitNavigation.Nodes[navigator.CurrentNode];
                var duration = node.Camera.FocusOverride ? node.Camera.FocusDuration : _cameraFocusDefaultDuration;
                var easing = node.Camera.FocusOverride ? node.Camera.FocusEasing : _cameraFocusDefaultEasing;

                FocusCamera(node.Camera.Spline, node.Camera.Name, duration, easing);
            }
        }

        /// <summary>
        /// Subscribes to the navigator so the camera refocuses on each node entered until the
        /// destination listener unsubscribes.
        /// </summary>
        public void FocusCameraFollowUnitUntilDestination(CombatVisualization.Actor actor)
        {
            UnitNavigator navigator = actor.Navigator;

            navigator.OnEnterNode.AddListener(FocusCameraFollowUnitNodeReached);
            navigator.DestinationReached.AddListener(FocusCameraFollowUnitDestinationReached);
        }

        /// <summary>
        /// Each wait ends at once in playback mode; otherwise it yields one frame at a time until
        /// its timer reaches zero.
        /// </summary>
        public IEnumerator WaitForCameraFocus()
        {
            if (CombatVisualization.Instance.PlaybackOn)
            {
                yield break;
            }
            while (_focusData._timer > 0f)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForCameraMovement()
        {
            if (CombatVisualization.Instance.PlaybackOn)
            {
                yield break;
            }
            while (_splineData._timer > 0f)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForCameraFocusAndMovement()
        {
            if (CombatVisualization.Instance.PlaybackOn)
            {
                yield break;
            }
            while (_splineData._timer > 0f || _focusData._timer > 0f)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Waits only while a path is playing and one of its sections has the named point. Each
        /// frame it recomputes the played time the same way as SplineTimerDelta and checks the
        /// active section.
        /// </summary>
        public IEnumerator WaitForCameraSplinePoint(string pointName)
        {
            if (CombatVisualization.Instance.PlaybackOn)
            {
                yield break;
            }
            if (!_splineData.Finished && _splineData._cameraData.HasSplineControlPoint(pointName))
            {
                while (!_splineData._cameraData.PassedControlPoint(pointName, (1f - _splineData._timer / _splineData._duration) * _splineData._cameraData.TotalLength))
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Sets the generator from the model's state, then either replays a unit skill to pick an
        /// attack camera or starts the intro pan. The intro pan sets only timer, duration and data,
        /// so the quick-default and end-with-attack flags are off, and it replaces any playback in
        /// progress. Other action types are ignored, and nothing happens without a config.
        /// </summary>
        public void UpdateState(int randomModelState, CombatModel.TurnAction turnAction)
        {
            if (_cameraConfig == null)
            {
                return;
            }

            _randomGenerator.State = randomModelState;
            switch(turnAction.Type)
            {
                case CombatModel.ActionType.UnitSkill:
                    ExecuteProxyContext(GetNextRandomNumber, turnAction);
                    break;

                case CombatModel.ActionType.InitializeCombat:
                    if (_cameraConfig.IntroPan == null || _cameraConfig.IntroPan.IsEmpty)
                    {
                        break;
                    }

                    _splineData = new SplineData
                    {
                        _duration = _cameraConfig.IntroPan.TotalLength,
                        _timer = _cameraConfig.IntroPan.TotalLength,
                        _cameraData = _cameraConfig.IntroPan,
                    };

                    break;
            }
        }

        /// <summary>
        /// Out-of-range user indices and users on player-controlled teams are skipped. The enemy
        /// team is the next team index with wrap-around: with two teams, team 1's enemy is team 0.
        /// </summary>
        private void ExecuteProxyContext(RandomGenerator NextRandomNumber, CombatModel.TurnAction turnAction)
        {
            if(_units == null || turnAction.UnitIndex >= _units.Count)
            {
                return;
            }

            var user = _units[turnAction.UnitIndex].Actor;
            if(user.Team.IsPlayerControlled)
            {
                return;
            }

            var target = _units[turnAction.TargetIndex].Actor;
            var enemyTeam = _teams[(_units[turnAction.UnitIndex].Actor.Team.Index + 1) % _teams.Count];

            // The context routes damage and status through this controller's collectors, and it is
            // released only after the collected effects are read.
            var context = ProxyContext.Allocate(NextRandomNumber, SkillInvoker, StatusApplier, DamageApplier,
                user.Stats, user.Team.UnitStats, target.Stats, target.Team.UnitStats, enemyTeam.UnitStats, true);
            
            var skillIndex = _units[turnAction.UnitIndex].AvailableSkills[turnAction.SkillIndex];

            // The skill's enumerator is stepped until it ends, all within this call, before the
            // effects are checked.
            var applyingSkillRoutine = skillIndex.Apply(context, true);
            while (applyingSkillRoutine.MoveNext())
            {
            }

            // Force check for effects here since the coroutine could be stuck in a single step and the Stop routine could be called
            CheckEffects();

            ProxyContext.Release(context);
        }

        /// <summary>
        /// Same proxy run as for unit skill actions, for callers that already know the actors,
        /// skill and non-target team; player-controlled users are not filtered out here.
        /// </summary>
        public void UpdateAttackCamera(int randomModelState, CombatVisualization.Actor actor, 
            CombatVisualization.Actor target, Model.Combat.ISkill skill, CombatVisualization.Team nonTarget)
        {
            if (_cameraConfig == null)
            {
                return;
            }

            _randomGenerator.State = randomModelState;

            var context = ProxyContext.Allocate(new RandomGenerator(GetNextRandomNumber), SkillInvoker, StatusApplier,
                DamageApplier, actor.Stats, actor.Team.UnitStats, target.Stats, target.Team.UnitStats, nonTarget.UnitStats, true);

            var applyingSkillRoutine = skill.Apply(context, true);
            while (applyingSkillRoutine.MoveNext())
            {
            }

            // Force check for effects here since the coroutine could be stuck in a single step and the Stop routine could be called
            CheckEffects();

            ProxyContext.Release(context);
        }

        /// <summary>
        /// Stops the current path at once only if its entry asked to end with the attack; otherwise
        /// playback goes on.
        /// </summary>
        public void OnAttackEnded()
        {
            _splineData._timer = _splineData._endWhenAttackEnds ? 0f : _splineData._timer;
        }

        private void DamageApplier(ISkillContext context, Damage damage)
        {
            _effects.Add(new Tuple<ISkillContext, Damage>(context, damage));
        }

        /// <summary>
        /// Only the status effect's damage is recorded; the apply chance is not used.
        /// </summary>
        private void StatusApplier(ISkillContext context, FixedPoint applyChance, StatusEffect effect)
        {
            _effects.Add(new Tuple<ISkillContext, Damage>(context, effect.Damage));
        }

        /// <summary>
        /// Only the first collected effect chooses the camera. Clearing discards the rest, so the
        /// next run starts empty.
        /// </summary>
        private void CheckEffects()
        {
            if(_effects.Count <= 0)
            {
                return;
            }

            SetAttackCameraData(_effects[0].Item1, _effects[0].Item2);

            _effects.Clear();
        }

        /// <summary>
        /// A path already playing is never interrupted. The damage's critical flag picks which list
        /// to search, and the target counts as an NPC when it is found and its team is not
        /// player-controlled.
        /// </summary>
        private void SetAttackCameraData(ISkillContext context, Damage damage)
        {
            if(!_splineData.Finished)
            {
                return;
            }

            var unit = _units.FirstOrDefault(x => x.Stats == context.User);
            var target = _units.FirstOrDefault(x => x.Stats == context.Target);
            var useAttackSequence = context.Parent.CurrentSkill.Sequence;
            var attackSplineData = GetCameraData(damage.IsCriticalAttack ? _cameraConfig.CriticalAttack : _cameraConfig.Attack, 
                                    context.Parent.CurrentSkill.PrimaryTarget, useAttackSequence,
                                    target != null && !target.Actor.Team.IsPlayerControlled,
                                    unit.CharacterId);

            // A missing path, a path with no length, or a target not found in the unit list leaves
            // the current state as it is.
            if (attackSplineData == null || attackSplineData.TotalLength <= 0f || target == null)
            {
                return;
            }

            // The target unit is known to be present here; a missing target returns above.
            attackSplineData._target = target.Actor.Navigator.transform;
            // These transforms are written onto the config entry itself. Sections read them when
            // spawning and aiming, and the camera transform lets focusing sections aim from the
            // camera's current position.
            attackSplineData._user = unit.Actor.Navigator.transform;
            attackSplineData._camera = MainCamera.Instance.transform;

            _splineData = new SplineData
            {
                _timer = attackSplineData.TotalLength,
                _duration = attackSplineData.TotalLength,
                _cameraData = attackSplineData,
                _quickDefaultPosition = attackSplineData._quickDefaultPosition,
                _endWhenAttackEnds = attackSplineData._endWhenAttackEnds,
            };

            // Stores the pose at the named camera point of the user's current node, so
            // UpdateCameraSpline can snap back to it when the path ends.
            if(attackSplineData._quickDefaultPosition)
            {
                var nodeInfo = UnitNavigation.Instance.Nodes[unit.Actor.Navigator.CurrentNode];
                var cameraInfo = nodeInfo.Camera.Spline;

                var distance = cameraInfo.FindDistanceByName(nodeInfo.Camera.Name);
                _splineData._defaultPosition = cameraInfo.GetPosition(distance);
                _splineData._defaultRotation = cameraInfo.GetRotation(distance);
            }
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Given to proxy contexts for nested skill calls; it only applies the given skill.
        /// </summary>
        private IEnumerator SkillInvoker(ISkillContext context, Model.Combat.ISkill skill, bool triggerUseSkill)
        {
            yield return skill.Apply(context, triggerUseSkill);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// An entry matches when every flag in its targets is in the given targets, the sequence
        /// and NPC flag are equal, and its character list is empty or contains the id. The first
        /// non-randomized match in array order wins; otherwise a weighted draw picks among the
        /// matches, all of which are randomized at that point.
        /// </summary>
        private CombatCameraConfig.AttackCameraData GetCameraData(CombatCameraConfig.AttackCameraData[] datas, PrimaryTargets targets, SkillSequence sequence, bool npcTarget, string characterId)
        {
            if(datas == null || datas.Length == 0)
            {
                return null;
            }

            var searchFunc = new Func<CombatCameraConfig.AttackCameraData, bool>(x => (x._targets & targets) == x._targets 
                                  && sequence == x._type && x._npcTarget == npcTarget
                                  && (x._characterIds == null || x._characterIds.Length == 0 || x._characterIds.Contains(characterId) )
            );

            var result = datas.FirstOrDefault(x => !x._randomized && searchFunc(x));
            if(result != null)
            {
                return result;
            }

            CombatCameraConfig.AttackCameraData[] availablePaths = datas.Where(searchFunc).ToArray();
            if(availablePaths.Length == 0)
            {
                return null;
            }

            // The draw uses Unity's global random, not the seeded generator. With weights 0.5,
            // 0.25 and 0.25 and a draw of 0.6, the first entry is skipped, 0.1 remains, and the
            // second entry is picked.
            var totalRandomWeight = availablePaths.Sum(x => x._randomChance);
            var randomWeight = UnityEngine.Random.Range(0f, totalRandomWeight);
            for(int i = 0; i < availablePaths.Length; ++i)
            {
                if(randomWeight < availablePaths[i]._randomChance)
                {
                    return availablePaths[i];
                }

                randomWeight -= availablePaths[i]._randomChance;
            }

            Debug.LogError("Something has gone seriously wrong randomizing camera spline, panic abort");

            return null;
        }
        
        #endregion
    }
}
