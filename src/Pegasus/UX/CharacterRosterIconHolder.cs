using Pegasus.Utils;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// Character portrait icons, keyed by character visual id.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterRosterIconHolder.asset", menuName = "Pegasus/Character Roster Icon Holder")]
    public class CharacterRosterIconHolder : IconHolderAssetBundle<CharacterRosterIconHolder, BaseIconData>
    {
    }
}
