/*
 * The child-binding search skips any GameObject carrying this, together with its subtree.
 */
using UnityEngine;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviDoNotBindMarker : MonoBehaviour
    {
    }
}
#pragma warning restore 1591
