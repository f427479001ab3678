namespace QuareTor.Sdk.Audio.Experimental
{
    /// <summary>
    /// The role of a music part in a track.
    /// </summary>
    public enum PartType
    {
        Transition,
        Percussion
    }
}
