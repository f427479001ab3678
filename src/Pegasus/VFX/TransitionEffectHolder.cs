/*
 * Holds serialized transition definitions and per-popup default transitions, and answers lookups
 * through two lazily built dictionaries. The indexer fills _cache from _transitions on first use
 * and returns the entry whose Type equals the key, or null. GetPopupData<T> fills _typeCache on
 * first use by resolving each entry's Intro and Outro enum names through the indexer, then looks
 * up the popup's class name. Once a cache holds entries it is not rebuilt, so later edits to the
 * lists are not seen by lookups.
 */
using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.VFX
{
    [CreateAssetMenu(fileName = "TransitionEffectHolder.asset", menuName = "Pegasus/Editor/TransitionEffectHolder")]
    public class TransitionEffectHolder : AssetHolder<TransitionEffectHolder>
    {
        [SerializeField]
        private List<TransitionData> _transitions;

        [SerializeField]
        private List<DefaultTransitions> _defaultTransitions;

        /// <summary>
        /// Keyed by TransitionData.Type and filled by InitCache, where the first entry with a given
        /// Type wins.
        /// </summary>
        public Dictionary<string, TransitionData> _cache = new Dictionary<string, TransitionData>();

        /// <summary>
        /// Keyed by the Popup string, which GetPopupData compares with typeof(T).Name, the class
        /// name without its namespace.
        /// </summary>
        public Dictionary<string, DefaultTransitions> _typeCache = new Dictionary<string, DefaultTransitions>();

        [Serializable]
        public class TransitionData
        {
            public string Type = "New Transition";

            [Tooltip("Material used for transition. If there's no material, other method of fading is used.")]
            public Material Material;
            [Tooltip("Will the effect directly fade into the next screen by crossfading.")]
            public bool CrossFade = false;

            public Color FadeColor = Color.black;

            [Tooltip("Duration of the transition effect. This will be applied for both fade in/out if not crossfading.")]
            public float Duration = 0.5f;

            public Texture2D FadeTexture;
        }

        [Serializable]
        public struct DefaultTransitions
        {
            public string Popup;
            public TransitionEffectType Intro;
            public TransitionEffectType Outro;

            /// <summary>
            /// Filled only on the copies stored in _typeCache; the entries in _defaultTransitions
            /// keep null here.
            /// </summary>
            [NonSerialized]
            public TransitionData IntroData;
            [NonSerialized]
            public TransitionData OutroData;

            /// <summary>
            /// Returned for popups without an entry; its Popup, IntroData and OutroData are null.
            /// </summary>
            public static DefaultTransitions Empty => _empty;
            private static DefaultTransitions _empty = new DefaultTransitions() {Intro = TransitionEffectType.None, Outro = TransitionEffectType.None};
        }

        public List<string> GetTransitionNames()
        {
            // "None" comes first, so index 0 means no transition and index i+1 maps to
            // _transitions[i]; duplicate Types appear twice.
            List<string> result = new List<string>() {"None"};

            for (int i = 0; i < _transitions.Count; i++)
            {
                result.Add(_transitions[i].Type);
            }

            return result;
        }

        public TransitionData this[string type]
        {
            get
            {
                // With an empty _transitions list the cache stays empty and InitCache runs again
                // on every lookup.
                if (_cache.Count == 0)
                {
                    InitCache();
                }

                if (_cache.ContainsKey(type))
                {
                    return _cache[type];
                }

                return null;
            }
        }

        public DefaultTransitions GetPopupData<T>() where T : PopupBase
        {
            if (_typeCache.Count == 0)
            {
                InitDefaultTransitions();
            }

            string type = typeof(T).Name;

            if (_typeCache.ContainsKey(type))
            {
                return _typeCache[type];
            }

            return DefaultTransitions.Empty;
        }

        private void InitCache()
        {
            for (int i = 0; i < _transitions.Count; i++)
            {
                if (_cache.ContainsKey(_transitions[i].Type) == false)
                {
                    _cache.Add(_transitions[i].Type, _transitions[i]);
                }
            }
        }

        private void InitDefaultTransitions()
        {
            if (_cache.Count == 0)
            {
                InitCache();
            }

            for (int i = 0; i < _defaultTransitions.Count; i++)
            {
                // Duplicate Popup names keep the first entry; because DefaultTransitions is a
                // struct, data is a copy and the resolved fields never reach the list.
                if (_typeCache.ContainsKey(_defaultTransitions[i].Popup) == false)
                {
                    DefaultTransitions data = _defaultTransitions[i];
                    // Enum names are matched against Type in _transitions exactly; a name with no
                    // entry, such as None, resolves to null data.
                    data.IntroData = this[data.Intro.ToString()];
                    data.OutroData = this[data.Outro.ToString()];
                    _typeCache.Add(data.Popup, data);
                }
            }
        }
    }
}
