/*
 * Holds the names of up to 31 navigation tags, where name i stands for bit 1 << i of a node's tag
 * mask, and converts between names and masks. The asset is loaded from Resources on first use of
 * Instance, which also sets DefaultTags to the first bit. UnitNavigationTags wraps a mask as a
 * serializable value.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pegasus
{
    [System.Serializable]
    public class UnitNavigationTagNames : ScriptableObject
    {
        /// <summary>
        /// 31 keeps every 1 &lt;&lt; i positive in a signed int, which is why kAll is int.MaxValue.
        /// </summary>
        public const int kTagsCount = 31;

		public const int kNone = 0;
		public const int kAll = int.MaxValue;

        public string[] Tags = new string[kTagsCount];

        public static UnitNavigationTagNames Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = UnitNavigationTagNames.Load();
                }


                return _instance;
            }
        }

        public int DefaultTags { get; protected set; }

        /// <summary>
        /// Returns the first slot whose name matches, or -1.
        /// </summary>
        protected int FindTag(string tagName)
        {
            int tagCount     = this.Tags.Length;
            for (int i = 0; i < tagCount; ++i)
            {
                if (this.Tags[i] == tagName)
                {
                    return i;
                }
            }

            return -1;
        }

        public int TagsListToMask(IEnumerable<string> tags)
        {
            int value = 0;
            foreach (var tagName in tags)
            {
                value |= this.TagToMask(tagName);
            }
            return value;
        }

        /// <summary>
        /// Unknown names give 0, so TagsListToMask ignores them; a name in slot 3 gives 8.
        /// </summary>
        public int TagToMask(string tag)
        {
            int index = this.FindTag(tag);
            if (index != -1)
                return 1 << index;
            else
                return 0;
        }

        /// <summary>
        /// Reverse of TagsListToMask: each set bit below the slot count adds that slot's name.
        /// </summary>
        public List<string> MaskToTagsList(uint value)
        {
            var tagNames  = new List<string>();
            int tagCount  = this.Tags.Length;
            for (int i    = 0; i < tagCount; i++)
            {
                if ((value & (1 << i)) != 0)
                {
                    tagNames.Add(this.Tags[i]);
                }
            }

            return tagNames;
        }

        private static UnitNavigationTagNames _instance = null;

        public static UnitNavigationTagNames Load()
        {
            var tags = Resources.Load<UnitNavigationTagNames>("UnitNavigationTags");
            tags.DefaultTags = 1;
            return tags;
        }
    }

    [System.Serializable]
    public struct UnitNavigationTags
    {
        public uint Value;

        public UnitNavigationTags(uint mask)
        {
            Value = mask;
        }

        public UnitNavigationTags(int mask)
        {
            // The cast keeps the bit pattern, so -1 becomes a mask with all 32 bits set.
            Value = (uint)mask;
        }

        public static UnitNavigationTags GetMask(params string[] tagNames)
        {
            return new UnitNavigationTags(UnitNavigationTagNames.Instance.TagsListToMask(tagNames));
        }

        public static UnitNavigationTags NameToNavigationTag(string layerName)
        {
            return GetMask(layerName);
        }
    }

    public class UnitNavigationTagsAttribute : PropertyAttribute
    {
    }
}
