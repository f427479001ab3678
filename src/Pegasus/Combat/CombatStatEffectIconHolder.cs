using Pegasus.UX;
using Pegasus.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    /// <summary>
    /// We implement a Holder for Individual UI Combat Data by keying on individua UI types
    /// Note that (due to PEG-318) this cannot be inherited from!
    /// </summary>
    [CreateAssetMenu(fileName = "CombatStatEffectIconHolder.asset", menuName = "Pegasus/Combat Stat Effect Icon Holder")]
    public class CombatStatEffectIconHolder : DataHolderAssetBundle<CombatStatEffectIconHolder, ColorIconData>
    {
        /// <summary>
        /// Icon sprite and background tint are applied in the callback, only after the holder
        /// instance is available.
        /// </summary>
        public static void AsyncSetStatEffectIcon(Image icon, Image background, string id)
        {
            Async((instance) =>
            {
                ColorIconData icd = instance[id];

                icon.ImageSetSprite(icd.Icon);
                // The background takes only a colour from the entry, unlike the skill holder,
                // which assigns a background sprite.
                background.ImageSetColor(icd.Color);
            });
        }
    }
}
