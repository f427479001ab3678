using Pegasus.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pegasus.UX;

namespace Pegasus.Combat
{
    /// <summary>
    /// We implement a Holder for Individual UI Combat Data by keying on individua UI types
    /// Note that (due to PEG-318) this cannot be inherited from!
    /// </summary>
    [CreateAssetMenu(fileName = "CombatSkillIconHolder.asset", menuName = "Pegasus/Combat Skill Icon Holder")]
    public class CombatSkillIconHolder : IconHolderAssetBundle<CombatSkillIconHolder, CombatSkillIconHolder.SkillIconData>
    {
        static Dictionary<string, SkillIconData> _icons;

        [System.Serializable]
        public struct SkillIconData
            : IIconData
        {
            [SerializeField]
            private string _id;
            [SerializeField]
            private Sprite _icon;
            public Sprite Background;

            public string Id { get { return _id; } set { _id = value; } }
            public Sprite Icon { get { return _icon; } set { _icon = value; } }
        }

        /// <summary>
        /// The sprites are applied only once the holder instance is available, so both images may
        /// keep their old sprites until then.
        /// </summary>
        public static void AsyncSetSkillIcon(Image image, Image background, string id)
        {
            Async((instance) =>
            {
                // Looked up by skill icon id on the loaded instance; the struct's Background
                // sprite goes to the second image.
                SkillIconData icd = instance[id];

                image.ImageSetSprite(icd.Icon);
                background.ImageSetSprite(icd.Background);
            });
        }
    }
}
