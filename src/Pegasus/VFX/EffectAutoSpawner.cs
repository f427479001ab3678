/*
 * Repeatedly asks the shared effect manager to attach a named effect to this object: first after a
 * start delay, then at a fixed interval, with each copy given a lifetime.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Effect;
using UnityEngine;


namespace Pegasus.VFX
{
    public class EffectAutoSpawner : MonoBehaviour
    {
        [SerializeField, Range(0.0f, 10.0f)]                    private float _startDelay;
        private float _timeToNextSpawn;
        
        [SerializeField] private string _effectToSpawn = string.Empty;
        [SerializeField, Range(0.1f, 10.0f)] private float _spawnEveryXSecond = 5.0f;
        [SerializeField, Range(0.1f, 10.0f)] private float _autoDestroyAfter = 5.0f;
        
        private void Start()
        {
            // The countdown starts at zero, so with no delay the first spawn happens on the first
            // Update.
            _timeToNextSpawn += _startDelay;
        }

        private void Update()
        {
            _timeToNextSpawn -= Time.deltaTime;
            if (_timeToNextSpawn <= 0)
            {
                // Adding the interval instead of resetting to it keeps the schedule from drifting:
                // with a 5 s interval and a countdown at -0.02, the next spawn comes 4.98 s later.
                _timeToNextSpawn += _spawnEveryXSecond;
                AssetHolder<EffectManager>.Instance.AttachEffect(_effectToSpawn, gameObject, _autoDestroyAfter, Vector3.zero);
            }
        }
    }
}
