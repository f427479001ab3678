/*
 * Resolves stat effect icons by id with a linear scan over a serialized array, with no cache. A
 * single asset is loaded from Resources by name and kept in a static field. Exists and the indexer
 * use the same matching rule: null or empty ids never match, and comparison is exact and
 * case-sensitive. Lookups that find nothing fall back to _missingIcon.
 */
using System;
using Pegasus.Model;
using UnityEngine;

namespace Pegasus.Combat
{
        public class CombatStatEffectIconData : ScriptableObject
        {
                internal static readonly string s_assetName = "CombatStatEffectIconData";
                internal static readonly string s_assetPath = "Assets/Resources/";
                [Serializable]
                public struct EffectIconData
                {
                        public string Id;
                        public Sprite Icon;
                        public Color Color;

                        /// <summary>
                        /// Lets code build an entry directly; all three fields must be assigned in
                        /// a struct constructor.
                        /// </summary>
                        public EffectIconData(string id, Sprite icon, Color color)
                        {
                                Id = id;
                                Icon = icon;
                                Color = color;
                        }
                }

                [SerializeField] private EffectIconData[] _effectIconsData;
                [SerializeField] private EffectIconData _missingIcon;

                private static CombatStatEffectIconData s_instance;
                public static CombatStatEffectIconData Instance
                {
                        get
                        {
                                if (s_instance == null)
                                {
                                        s_instance = Resources.Load<CombatStatEffectIconData>(s_assetName);
                                }
                                return s_instance;
                        }
                }

                public int Count { get { return _effectIconsData.Length; } }

                /// <summary>
                /// Returns true on the first entry whose Id equals the argument with ordinal,
                /// case-sensitive comparison; each call costs one pass over the array.
                /// </summary>
                public bool Exists(string effectIconID)
                {
                        if (string.IsNullOrEmpty(effectIconID))
                                return false;

                        for (int i = 0; i < _effectIconsData.Length; i++)
                        {
                                if (_effectIconsData[i].Id == effectIconID)
                                        return true;
                        }
                        return false;
                }

                public EffectIconData this[string effectIconID]
                {
                        get
                        {
                                // Guarding here means an entry stored with an empty Id can never
                                // be returned.
                                if (string.IsNullOrEmpty(effectIconID))
                                        return _missingIcon;

                                // If ids repeat, the earliest entry in the array wins.
                                for (int i = 0; i < _effectIconsData.Length; i++)
                                {
                                        if (_effectIconsData[i].Id == effectIconID)
                                                return _effectIconsData[i];
                                }
                                return _missingIcon;
                        }
                }

        }

} // namespace Pegasus.Combat
