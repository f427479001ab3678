using UnityEngine;

namespace QuareTor.Sdk.UX.Input
{
    /// <summary>
    /// One pressed pointer (a touch or the mouse) in screen pixels, with its move since the last
    /// frame.
    /// </summary>
    public class PointerData
    {
        public Vector2 Pos;
        public Vector2 Delta;
    }
}
