namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// How an audio component picks its clip.
    /// </summary>
    public enum AudioComponentType
    {
        /// <summary>
        /// Always the same clip.
        /// </summary>
        Single,
        /// <summary>
        /// A random clip of its list each time.
        /// </summary>
        Random
    }
}
