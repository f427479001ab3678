/*
 * Holds the camera paths used in combat: an intro pan and two lists of attack camera entries, one
 * for critical hits and one for ordinary hits. Each path is a sequence of sections played back to
 * back. Each section points at a spline asset and has its own duration and easing. Given a time
 * from the start of the whole path, a path finds the active section, copies that section's spline
 * on first use, caches the copy, and samples position and rotation along it. Attack paths can
 * anchor their spline copy at the attacking or target unit and turn the camera toward one of them,
 * using transforms the caller assigns before playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Model.Combat;
using Pegasus.Model.Character;
using Pegasus.Navigation;
using UnityEngine;
using RangeAttribute = UnityEngine.RangeAttribute;

namespace Pegasus.Combat
{
    /// <summary>
    /// Created as an asset, and the nested data classes are serialized objects inside it. Runtime
    /// state written into them, such as cached spline copies and assigned transforms, lives on
    /// those instances and is seen by every user of the loaded config.
    /// </summary>
    [CreateAssetMenu]
    public class CombatCameraConfig : ScriptableObject
    {
        /// <summary>
        /// Played when combat initializes; the controller skips it when it has no sections.
        /// </summary>
        [SerializeField] private RegularCameraData _introPan;
        /// <summary>
        /// Candidates for critical hits, filtered by target flags, skill sequence, NPC flag and
        /// character id.
        /// </summary>
        [SerializeField] private AttackCameraData[] _criticalAttack;
        /// <summary>
        /// Candidates for non-critical damage, filtered the same way as the critical list.
        /// </summary>
        [SerializeField] private AttackCameraData[] _attack;

        #region Properties

        /// <summary>
        /// Exposed as the base type, so callers sample it only through the CameraData members.
        /// </summary>
        public CameraData IntroPan
        {
            get
            {
                return _introPan;
            }
        }

        public AttackCameraData[] CriticalAttack
        {
            get
            {
                return _criticalAttack;
            }
        }

        public AttackCameraData[] Attack
        {
            get
            {
                return _attack;
            }
        }

        #endregion

        #region Camera data

        /// <summary>
        /// Base for a timed camera path made of consecutive sections. Subclasses supply the section
        /// array and may change how spline copies are spawned and keyed.
        /// </summary>
        public abstract class CameraData
        {
            public string _name;
            /// <summary>
            /// When set, the entry can only be chosen by the weighted draw, which runs only if no
            /// non-randomized entry matched.
            /// </summary>
            [Header("Appear conditions")]
            public bool _randomized;

            /// <summary>
            /// Weight relative to the other matching entries; the draw uses their sum, so the
            /// weights need not add up to one.
            /// </summary>
            [Range(0f, 1f)]
            public float _randomChance = 1f;
            /// <summary>
            /// Spline copies are created lazily, one per key. They are added on first sampling and
            /// never removed here, so later sampling with the same key reuses the same copy.
            /// </summary>
            protected readonly Dictionary<CameraDictKey, CameraSpline> _spawnedSplines = new Dictionary<CameraDictKey, CameraSpline>();
            
            protected abstract CameraSection[] Sections { get; }

            /// <summary>
            /// Sum of all section durations in seconds, recomputed on each read; sections of 1.5
            /// and 2 give 3.5.
            /// </summary>
            public float TotalLength
            {
                get
                {
                    return Sections.Sum(x => x._duration);
                }
            }

            public bool IsEmpty
            {
                get
                {
                    return Sections.Length == 0;
                }
            }

            /// <summary>
            /// Searches the control points of each section's spline asset rather than the spawned
            /// copies, so it can answer before anything has been sampled.
            /// </summary>
            public bool HasSplineControlPoint(string name)
            {
                return Sections.Select(x => x._spline).SelectMany(x => x.ControlPoints).Any(x => x.Name == name);
            }

            /// <summary>
            /// The copy is parented under the navigation singleton, so its world placement follows
            /// that object.
            /// </summary>
            protected virtual void SpawnSpline(CameraDictKey cameraDictKey)
            {
                var spline = UnityEngine.Object.Instantiate<CameraSpline>(cameraDictKey.section._spline, UnitNavigation.Instance.transform);
                _spawnedSplines.Add(cameraDictKey, spline);
            }

            /// <summary>
            /// Maps a path time to a section and the time inside it. With durations 1 and 2, t =
            /// 2.5 passes the first section and gives the second with 1.5. t = 4 is past the total
            /// of 3, so it gives the last section with 4 - 3 + 2 = 3. A t of 0 or less gives the
            /// first section with 0. With no sections it returns false, and callers then return a
            /// default pose.
            /// </summary>
            protected bool FindCameraSection(float t, out CameraSection section, out float elapsed)
            {
                section = null;
                elapsed = t;

                if (Sections.Length == 0)
                {
                    return false;
                }


                if (t > TotalLength)
                {
                    section = Sections[Sections.Length - 1];
                    elapsed = t - TotalLength + section._duration;

                    return true;
                }

                if (t <= 0)
                {
                    section = Sections[0];
                    elapsed = (elapsed - t);

                    return true;
                }

                // Subtracts each duration in turn until the remaining time fits inside a section;
                // a time exactly on a boundary stays in the earlier section.
                for (int i = 0; i < Sections.Length; i++)
                {
                    if (t <= Sections[i]._duration)
                    {
                        elapsed = t;
                        section = Sections[i];
                        return true;
                    }

                    t -= Sections[i]._duration;
                }

                return false;
            }

            /// <summary>
            /// Spawns the section's spline on first need, then turns the in-section time into a
            /// fraction clamped to 0..1, eases it and scales it by the spline length. At 1.5
            /// seconds into a 2-second section with linear easing, the camera sits at 75% of the
            /// spline's distance. With no sections the result is the origin.
            /// </summary>
            public virtual Vector3 EvaluatePosition(float t)
            {
                CameraSection current;
                float delta;

                if (FindCameraSection(t, out current, out delta))
                {
                    var dictionaryKey = GetCameraDictKey(current);

                    if (!_spawnedSplines.ContainsKey(dictionaryKey))
                    {
                        SpawnSpline(dictionaryKey);
                    }

                    var spline = _spawnedSplines[dictionaryKey];
                    var timer = Mathf.Clamp01(delta / current._duration);
                    return spline.GetPosition(current._positionEasing.Evaluate(timer) * spline.TotalDistance);
                }

                return Vector3.zero;
            }

            /// <summary>
            /// Samples at the plain fraction of the section's duration, without position easing or
            /// clamping, so rotation and position can move at different rates along the same
            /// spline.
            /// </summary>
            public virtual Quaternion EvaluateRotation(float t)
            {
                CameraSection current;
                float delta;

                if (FindCameraSection(t, out current, out delta))
                {
                    var dictionaryKey = GetCameraDictKey(current);

                    if (!_spawnedSplines.ContainsKey(dictionaryKey))
                    {
                        SpawnSpline(dictionaryKey);
                    }

                    var spline = _spawnedSplines[dictionaryKey];
                    var timer = delta / current._duration;


                    return spline.GetRotation(timer * spline.TotalDistance);
                }

                return Quaternion.identity;
            }

            /// <summary>
            /// True once the plain fraction of the active section's spline length is past the named
            /// point's distance. The comparison is strict, so standing exactly on the point does
            /// not count, and only the active section's spline is checked.
            /// </summary>
            public bool PassedControlPoint(string controlPoint, float t)
            {
                CameraSection current;
                float delta;

                if (FindCameraSection(t, out current, out delta))
                {
                    var dictionaryKey = GetCameraDictKey(current);

                    if (!_spawnedSplines.ContainsKey(dictionaryKey))
                    {
                        SpawnSpline(dictionaryKey);
                    }

                    var value = (delta / current._duration) * _spawnedSplines[dictionaryKey].TotalDistance;
                    return _spawnedSplines[dictionaryKey].FindDistanceByName(controlPoint) < value;
                }

                return false;
            }

            /// <summary>
            /// The base key depends only on the section, so each section gets at most one spawned
            /// copy.
            /// </summary>
            protected virtual CameraDictKey GetCameraDictKey(CameraSection section)
            {
                return new CameraDictKey
                {
                    section = section,
                    position = null,
                    lookAt = null,
                };
            }

            /// <summary>
            /// Cache key. As a struct with default equality, two keys match when the section and
            /// both transforms are the same objects, so one section used with different unit pairs
            /// spawns a separate copy for each pair.
            /// </summary>
            protected struct CameraDictKey
            {
                public CameraSection section;
                public Transform position;
                public Transform lookAt;
            }
        }

        /// <summary>
        /// Path whose section splines are placed by the base spawning; the config uses it for the
        /// intro pan.
        /// </summary>
        [Serializable]
        public class RegularCameraData : CameraData
        {
            [Header("Camera splines")]
            [SerializeField] protected CameraSection[] _sections;

            protected override CameraSection[] Sections
            {
                get
                {
                    return _sections;
                }
            }
        }

        /// <summary>
        /// Attack path: filter fields read by the controller, plus sections that can anchor their
        /// spline to a unit and aim the camera at a unit.
        /// </summary>
        [Serializable]
        public class AttackCameraData : CameraData
        {
            /// <summary>
            /// Every flag set here must also be set in the skill's primary targets, so an entry
            /// with no flags matches any target.
            /// </summary>
            public PrimaryTargets _targets;
            public SkillSequence _type;
            public bool _npcTarget;
            /// <summary>
            /// Tells the controller to snap back to the user's node camera pose once the path ends.
            /// </summary>
            public bool _quickDefaultPosition;
            /// <summary>
            /// Lets the controller cut the path short when the attack finishes.
            /// </summary>
            public bool _endWhenAttackEnds;
            /// <summary>
            /// Limits the entry to these character ids; a null or empty array matches every
            /// character.
            /// </summary>
            public string[] _characterIds;

            [Header("Camera splines")]
            [SerializeField] protected AttackCameraSection[] _sections;

            /// <summary>
            /// Assigned at runtime before playback; for translating sections they also become part
            /// of the cache key.
            /// </summary>
            [HideInInspector]
            public Transform _user;
            [HideInInspector]
            public Transform _target;
            [HideInInspector]
            public Transform _camera;

            protected override CameraSection[] Sections
            {
                get
                {
                    return _sections;
                }
            }

            /// <summary>
            /// Sections with translation None use the base placement. For Target or User, a helper
            /// object is placed at the anchor unit and turned to face the other unit, and the
            /// spline copy is parented to it, so the authored spline is laid out relative to that
            /// pair. The Target case reads the transforms from the key; the User case reads the
            /// fields, which GetCameraDictKey puts into the key with the same values.
            /// </summary>
            protected override void SpawnSpline(CameraDictKey sectionData)
            {
                CameraSpline spline;
                var attackSection = (AttackCameraSection) sectionData.section;
                var dynamicSpline = attackSection._translation != CameraTarget.None;
                var helper = dynamicSpline ? new GameObject("CameraSpline") : null;
                switch (attackSection._translation)
                {
                    default:
                        spline = UnityEngine.Object.Instantiate<CameraSpline>(sectionData.section._spline, UnitNavigation.Instance.transform);
                        break;
                    case CameraTarget.Target:
                        helper.transform.position = sectionData.position.position;
                        helper.transform.LookAt(sectionData.lookAt);
                        spline = UnityEngine.Object.Instantiate<CameraSpline>(sectionData.section._spline, helper.transform);
                        break;
                    case CameraTarget.User:
                        helper.transform.position = _user.position;
                        helper.transform.LookAt(_target);
                        spline = UnityEngine.Object.Instantiate<CameraSpline>(sectionData.section._spline, helper.transform);
                        break;
                }

                _spawnedSplines.Add(sectionData, spline);
            }

            /// <summary>
            /// Position still comes from the base; only rotation changes here. The in-section time
            /// is divided by the focus time, not the duration, then clamped and eased, so a focus
            /// time of 0.5 completes the turn halfway through a 1-second section.
            /// </summary>
            public override Quaternion EvaluateRotation(float t)
            {
                CameraSection current;
                float delta;

                if (FindCameraSection(t, out current, out delta))
                {
                    var section = (AttackCameraSection)current;
                    var dictionaryKey = GetCameraDictKey(section);

                    if (!_spawnedSplines.ContainsKey(dictionaryKey))
                    {
                        SpawnSpline(dictionaryKey);
                    }

                    var spline = _spawnedSplines[dictionaryKey];
                    var timer = Mathf.Clamp01(delta / section._focusTime);
                    timer = section._rotationEasing.Evaluate(timer);
                    // None follows the spline copy's own rotation at the eased fraction; a missing
                    // target unit falls back to the same rotation.
                    switch (section._target)
                    {
                        case CameraTarget.None:
                            return spline.GetRotation(timer * spline.TotalDistance);
                        case CameraTarget.Target:
                        case CameraTarget.User:
                            var target = section._target == CameraTarget.Target ? _target : _user;
                            if (target == null)
                            {
                                return spline.GetRotation(timer * spline.TotalDistance);
                            }
                            // A focus time of zero or less snaps straight to looking from the
                            // camera's current position at the unit's position plus the offset.
                            if (section._focusTime <= 0f)
                            {
                                var overrideTarget = target.position - _camera.position + section._focusOffset;
                                return Quaternion.LookRotation(overrideTarget);
                            }

                            // Otherwise the camera turns from the start rotation of the section's
                            // spline asset toward that look direction, arriving when the eased
                            // fraction reaches 1. The direction is recomputed from the camera's
                            // current position on each call, so it tracks both camera and unit.
                            var temporalTarget = target.position - _camera.position + section._focusOffset;
                            var targetRotation = Quaternion.LookRotation(temporalTarget);
                            var startRotation = section._spline.GetRotation(0f);
                            return Quaternion.Slerp(startRotation, targetRotation, timer);
                    }
                }

                return Quaternion.identity;
            }

            /// <summary>
            /// Non-attack sections keep the base key. Sections translated to Target or User add the
            /// anchor and look-at transforms, so their placement is cached per unit pair; any other
            /// translation uses only the section.
            /// </summary>
            protected override CameraDictKey GetCameraDictKey(CameraSection section)
            {
                if (!(section is AttackCameraSection))
                {
                    return base.GetCameraDictKey(section);
                }

                switch (((AttackCameraSection)section)._translation)
                {
                    default:
                        return new CameraDictKey
                        {
                            section = section
                        };
                    case CameraTarget.Target:
                        return new CameraDictKey
                        {
                            section = section,
                            position = _target,
                            lookAt = _user
                        };
                    case CameraTarget.User:
                        return new CameraDictKey
                        {
                            section = section,
                            position = _user,
                            lookAt = _target
                        };
                }

            }
        }

        /// <summary>
        /// One leg of a path: the spline asset to copy, the seconds spent on it, and the curve that
        /// maps elapsed fraction to distance fraction.
        /// </summary>
        [Serializable]
        public class CameraSection
        {
            public CameraSpline _spline;
            public float _duration = 1f;
            public AnimationCurve _positionEasing = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        /// <summary>
        /// Adds which unit to look at, an offset added to that unit's position, which unit anchors
        /// the spline, and how long the turn takes with its own curve.
        /// </summary>
        [Serializable]
        public class AttackCameraSection : CameraSection
        {
            public CameraTarget _target;
            public Vector3 _focusOffset;
            public CameraTarget _translation;

            [Header("Focusing settings")]
            public float _focusTime = 1f;
            public AnimationCurve _rotationEasing = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        #endregion
    }
}
