/*
 * A popup with no members of its own, so all its behaviour comes from PopupBase.
 */
using QuareTor.Sdk.UX;
using UnityEngine;
using Pegasus.Utils;

namespace Pegasus.UX.Popup
{
    public class InputBlocker : QuareTor.Sdk.UX.Popup.PopupBase
    {
    }
}
