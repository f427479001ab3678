using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using UnityEngine;

namespace QuareTor.Sdk.UX.Effect
{
    /// <summary>
    /// The visual effects by name. Playing one instantiates its prefab with an EffectController;
    /// a name without an entry plays a blank effect of that name.
    /// </summary>
    [CreateAssetMenu(fileName = "EffectManager", menuName = "Effect Manager")]
    public class EffectManager : AssetHolder<EffectManager>
    {
        private static readonly ILog _log = LogManager.GetLogger<EffectManager>();

        public List<EffectDefinition> Effects;

        [Serializable]
        public class EffectDefinition
        {
            public string Name;
            public GameObject Prefab;
            /// <summary>
            /// Seconds until the effect is destroyed when the caller gives no time.
            /// </summary>
            public float Lifetime = 5f;
        }

        /// <summary>
        /// Plays the effect on the transform: attached, it follows it; otherwise it stays where the
        /// transform was. Null for an empty name or no transform.
        /// </summary>
        public EffectController PlayEffect(string effectName, Transform target, bool attach = true)
        {
            if (target == null)
            {
                return null;
            }

            var effect = Spawn(effectName, target.position, -1f);
            if (effect != null && attach)
            {
                effect.transform.SetParent(target, true);
            }

            return effect;
        }

        /// <summary>
        /// Plays the effect at the position and destroys it after autoDestroyAfter seconds. Null
        /// for an empty name.
        /// </summary>
        public EffectController PlayEffect(string effectName, Vector3 position, float autoDestroyAfter)
        {
            return Spawn(effectName, position, autoDestroyAfter);
        }

        /// <summary>
        /// Plays the effect as a child of parent, offset from it, and destroys it after
        /// autoDestroyAfter seconds.
        /// </summary>
        public EffectController AttachEffect(string effectName, GameObject parent, float autoDestroyAfter, Vector3 offset)
        {
            var effect = Spawn(effectName, parent.transform.position, autoDestroyAfter);
            if (effect != null)
            {
                effect.transform.SetParent(parent.transform, false);
                effect.transform.localPosition = offset;
            }

            return effect;
        }

        /// <summary>
        /// A negative lifetime takes the definition's own.
        /// </summary>
        private EffectController Spawn(string effectName, Vector3 position, float lifetime)
        {
            if (string.IsNullOrEmpty(effectName))
            {
                return null;
            }

            var definition = Effects != null ? Effects.Find(e => e.Name == effectName) : null;

            GameObject go;
            if (definition != null && definition.Prefab != null)
            {
                go = Instantiate(definition.Prefab, position, Quaternion.identity);
            }
            else
            {
                _log.Warn(() => "No effect " + effectName);
                go = new GameObject();
                go.transform.position = position;
            }

            go.name = effectName;

            var effect = go.GetComponent<EffectController>();
            if (effect == null)
            {
                effect = go.AddComponent<EffectController>();
            }

            effect.Lifetime = lifetime >= 0f ? lifetime : (definition != null ? definition.Lifetime : 5f);
            return effect;
        }
    }
}
