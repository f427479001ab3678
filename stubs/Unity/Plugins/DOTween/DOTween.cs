// Stand-in for DOTween (namespace DG.Tweening): tweens, sequences and the DOTweenAnimation
// component, kept by id. Nothing is animated: a tween that plays finishes on the next frame and
// its sequence's callbacks run then.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        /// <summary>What the tween animates (for a DOTweenAnimation, its GameObject).</summary>
        public object target;

        public object id;

        /// <summary>Removed from DOTween's list once complete.</summary>
        internal bool autoKill;

        private int _playCount;

        internal Tween()
        {
        }

        /// <summary>
        /// Starts playing: the tween completes on the next frame, forward or back to its start.
        /// Playing again before then restarts the wait.
        /// </summary>
        internal void Start(bool forward)
        {
            int play = ++_playCount;
            Engine.Post(() =>
            {
                if (play != _playCount)
                {
                    return;
                }
                if (forward)
                {
                    Complete();
                }
                if (autoKill)
                {
                    DOTween.Kill(this);
                }
            });
        }

        /// <summary>Stops a pending play; the tween stands at its start.</summary>
        internal void Reset()
        {
            _playCount++;
        }

        /// <summary>Stops a pending play and completes the tween at once.</summary>
        internal void Complete()
        {
            _playCount++;
            OnComplete();
        }

        protected virtual void OnComplete()
        {
        }
    }

    /// <summary>Tweens and callbacks run in order; completing it completes them all.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<object> _steps = new List<object>();

        internal Sequence()
        {
        }

        internal void Add(object step)
        {
            _steps.Add(step);
        }

        protected override void OnComplete()
        {
            foreach (object step in _steps.ToArray())
            {
                if (step is TweenCallback callback)
                {
                    callback();
                }
                else
                {
                    ((Tween)step).Complete();
                }
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        /// <summary>A new sequence; it plays from the next frame unless rewound first.</summary>
        public static Sequence Sequence()
        {
            var sequence = new Sequence { autoKill = true };
            _tweens.Add(sequence);
            sequence.Start(true);
            return sequence;
        }

        /// <summary>The live tweens with this id, or null when there are none.</summary>
        public static List<Tween> TweensById(object id)
        {
            List<Tween> found = _tweens.FindAll(t => Equals(t.id, id));
            return found.Count == 0 ? null : found;
        }

        public static int Play(object id)
        {
            return ForEach(id, t => t.Start(true));
        }

        public static int PlayBackwards(object id)
        {
            return ForEach(id, t => t.Start(false));
        }

        public static int Rewind(object id)
        {
            return ForEach(id, t => t.Reset());
        }

        internal static void Add(Tween tween)
        {
            _tweens.Add(tween);
        }

        internal static void Kill(Tween tween)
        {
            tween.Reset();
            _tweens.Remove(tween);
        }

        private static int ForEach(object id, System.Action<Tween> action)
        {
            List<Tween> found = TweensById(id);
            if (found == null)
            {
                return 0;
            }
            foreach (Tween tween in found)
            {
                action(tween);
            }
            return found.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.Add(callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Plays the tween again from its start.</summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            t.Reset();
            t.Start(true);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            t.Reset();
        }
    }

    /// <summary>
    /// A tween set up on a GameObject, found and played by its id. Its tween exists from Awake
    /// until the component is destroyed, and waits to be played.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public string id = string.Empty;

        private Tween _tween;

        private void Awake()
        {
            _tween = new Tween { target = gameObject, id = id };
            DOTween.Add(_tween);
        }

        private void OnDestroy()
        {
            if (_tween != null)
            {
                DOTween.Kill(_tween);
            }
        }
    }
}
