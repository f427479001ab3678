namespace Pegasus.VFX
{
    /// <summary>
    /// The screen transitions; each name other than None is the Type of an entry in
    /// TransitionEffectHolder.
    /// </summary>
    public enum TransitionEffectType
    {
        None = 0,
        Fade = 1,
        CrossFade = 2
    }
}
