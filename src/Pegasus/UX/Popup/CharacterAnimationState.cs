/*
 * Popup character animation states, implicitly numbered from Reset at 0 through Unlock at 3.
 */
using UnityEngine;
using UEui = UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public enum CharacterAnimationState
    {
        Reset,
        Idle,
        Walk,
        Unlock,
    }
}
