/*
 * Each time the object is enabled, plays a named effect through the shared effect manager after an
 * optional delay. The effect appears at a chosen transform or at this object, optionally parented
 * there. The stored controller is handed to Destroy on disable.
 */
using System.Collections;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Effect;
using UnityEngine;

namespace Pegasus.VFX
{
    public class EffectContainer : MonoBehaviour
    {
        public string effectName;
        public bool autoDestroy = true;
        [Range(0f, 10f)]
        public float autoDestroyAfter = 2f;
        [Range(0f, 5f)]
        public float delay;

        public bool useSpawnLocationAsParent;
        public Transform spawnLocation;

        WaitForSeconds _waitForSecondsBeforeSpawn;

        private EffectController _spawnedEffect;

        private void Awake()
        {
            // Built once from delay, so changing delay after Awake does not change later waits.
            _waitForSecondsBeforeSpawn = new WaitForSeconds(delay);

        }

        void OnEnable()
        {
            // Runs on every enable, so each re-enable spawns a new effect and overwrites the
            // stored reference.
            StartCoroutine(InstantiateEffect());
        }

        void OnDisable()
        {
            // Acts on the controller kept from the most recent spawn.
            Destroy(_spawnedEffect);
        }

        IEnumerator InstantiateEffect()
        {
            yield return _waitForSecondsBeforeSpawn;

            // Four cases: parenting with a location uses that location. Parenting without one
            // falls back to this object. A location without parenting only supplies the position.
            // Otherwise, this object's position is used with no parent.
            if (useSpawnLocationAsParent && spawnLocation != null)
            {
                _spawnedEffect = AssetHolder<EffectManager>.Instance.PlayEffect(effectName, spawnLocation.position, autoDestroyAfter);
                _spawnedEffect.transform.parent = spawnLocation;

            }
            else if (useSpawnLocationAsParent && spawnLocation == null)
            {
                _spawnedEffect = AssetHolder<EffectManager>.Instance.PlayEffect(effectName, gameObject.transform.position, autoDestroyAfter);
                _spawnedEffect.transform.parent = gameObject.transform;
            }
            else if (!useSpawnLocationAsParent && spawnLocation != null)
            {
                _spawnedEffect = AssetHolder<EffectManager>.Instance.PlayEffect(effectName, spawnLocation.transform.position, autoDestroyAfter);
            }
            else
            {
                _spawnedEffect = AssetHolder<EffectManager>.Instance.PlayEffect(effectName, gameObject.transform.position, autoDestroyAfter);
            }
        }
    }
}
