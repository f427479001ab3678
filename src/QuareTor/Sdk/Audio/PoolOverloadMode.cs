namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// What an audio source pool does when a source is requested and none is free.
    /// </summary>
    public enum PoolOverloadMode
    {
        /// <summary>
        /// Reuses the oldest playing source.
        /// </summary>
        Steal,
        /// <summary>
        /// Adds a new source to the pool.
        /// </summary>
        Expand
    }
}
