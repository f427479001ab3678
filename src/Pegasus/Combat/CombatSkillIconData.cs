/*
 * Maps a skill id to its icon set in two steps: find the skill in the loaded SkillsList content to
 * read its SkillIconID, then resolve that icon id through a dictionary. The dictionary is built
 * lazily from the serialized list and held in a static field, so every instance shares it and
 * runtime additions live only there. The asset itself is loaded once from Resources by name and
 * cached. An empty SkillIconID or an unknown icon id resolves to _missingIcon.
 */
using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using UnityEngine;

namespace Pegasus.Combat
{

public class CombatSkillIconData : ScriptableObject
{
        internal static readonly string s_assetName = "CombatSkillIconData";
        internal static readonly string s_assetPath = "Assets/Resources/";

        [Serializable]
        public struct SkillIconData
        {
                public string Id;
                public Sprite Icon;
                public Sprite Background;
                public Color IconColor;
        }

        /// <summary>
        /// Null until the first IsIconSet (with a non-empty icon id), indexer lookup or AddToIcons
        /// call triggers InitIcons.
        /// </summary>
        private static Dictionary<string, SkillIconData> _icons;
        [SerializeField] private List<SkillIconData> _skillIconsData;
        [SerializeField] private SkillIconData _missingIcon;

        private static CombatSkillIconData s_instance;
        public static CombatSkillIconData Instance
        {
                get
                {
                        if (s_instance == null)
                        {
                                s_instance = Resources.Load<CombatSkillIconData>(s_assetName);
                        }
                        return s_instance;
                }
        }

        public int Count { get { return _skillIconsData.Count; } }

        public bool IsIconSet(string skillId)
        {
                // Searches the whole skill list for the first skill whose Id equals skillId
                // exactly, on every call.
                Skills skillKey = (GameManager.Instance.Pipeline.ContentManager.GetContent<SkillsList>("BinaryGed/SkillsList")).Find(delegate (Skills skill) { return skill.Id == skillId; });

                string icon = skillKey.SkillIconID;
                // A null or empty icon id counts as not set and skips building the dictionary.
                if (!string.IsNullOrEmpty(icon))
                {
                        if (_icons == null)
                                InitIcons();

                        if (_icons.ContainsKey(icon))
                                return true;
                }

                return false;
        }

        public SkillIconData this[string skillId]
        {
                get
                {
                        // Same skill lookup as IsIconSet; the icon id found here is then passed to
                        // GetFromIcons.
                        Skills skillKey = (GameManager.Instance.Pipeline.ContentManager.GetContent<SkillsList>("BinaryGed/SkillsList")).Find(delegate (Skills skill) { return skill.Id == skillId; });

                        string icon = skillKey.SkillIconID;
                        if (!string.IsNullOrEmpty(icon))
                        {
                                return GetFromIcons(skillKey.SkillIconID);
                        }
                        return _missingIcon;
                }
        }

        /// <summary>
        /// Builds the dictionary in list order; when two entries share an Id, such as two "fire"
        /// rows, the first is kept and later ones are skipped.
        /// </summary>
        private void InitIcons()
        {
                _icons = new Dictionary<string, SkillIconData>();
                var length = _skillIconsData.Count;
                for (int i = 0; i < length; i++)
                {
                        var iconData = _skillIconsData[i];
                        if (!_icons.ContainsKey(iconData.Id))
                                _icons.Add(iconData.Id, iconData);
                }
        }

        private SkillIconData GetFromIcons(string iconId)
        {
                if (_icons == null)
                        InitIcons();

                if (_icons.ContainsKey(iconId))
                        return _icons[iconId];

                return _missingIcon;
        }

        /// <summary>
        /// Without replace, an existing key keeps its data and the call does nothing; with replace,
        /// the old entry is removed and the new one stored. The dictionary is built first so that
        /// serialized entries are present and the replace flag applies to them as well.
        /// </summary>
        public void AddToIcons(string iconId, SkillIconData iconData, bool replace = false)
        {
                if (_icons == null)
                        InitIcons();

                if (!_icons.ContainsKey(iconId))
                        _icons.Add(iconId, iconData);
                else if (replace)
                {
                        _icons.Remove(iconId);
                        _icons.Add(iconId, iconData);
                }
        }
}

} // namespace Pegasus.Combat
