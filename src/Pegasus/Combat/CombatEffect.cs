using Brivatec.Sdk.Math;
using Pegasus.Core;
using UnityEngine;

namespace Pegasus.Combat
{
    /// <summary>
    /// Base class for visual effect spawned during a Combat Sim. These instances *are* Pegasus pooled
    /// </summary>
    /// <typeparam name="T">The type of the derived class (used to disambiguate reused pooled instances)</typeparam>
    public class CombatEffect<T>
        : PooledBehaviour<T>
        where T : CombatEffect<T>
    {
        /// <summary>
        /// Formats a 16.16 fixed-point value as a double, e.g. raw 98304 / 65536 gives 1.5;
        /// formatString needs a {0} slot.
        /// </summary>
        protected string FPString(string formatString, FixedPoint f)
        {
            return string.Format(formatString, (f.Value / 65536.0));
        }

        [SerializeField]
        private float _duration = 3.0f;             //! How long we persist before being destroyed
        private float _endTime;                     //! The Time.time when we will be destroyed

        public float Duration { get { return _duration; } }
        /// <summary>
        /// Clamped at zero so callers never see a negative remaining time once the deadline has
        /// passed.
        /// </summary>
        public float LifeTime { get { return Mathf.Max(0, _endTime - Time.time); } }

        public virtual void Update()
        {
            // Strictly later than _endTime, so an effect lasts at least _duration seconds before
            // it is released back to the pool.
            if (Time.time > _endTime)
                Release();
        }

        protected override void OnCreateInstance()
        {
            base.OnCreateInstance();
            // The deadline is reset each time an instance is handed out, so a reused pooled
            // instance gets a full lifetime.
            _endTime = Time.time + _duration;
        }
    }
}
