namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// The runtime parameters of an audio event. Each name matches the AudioEvent properties X,
    /// TargetX and TargetXSeek.
    /// </summary>
    public enum ParameterType
    {
        Volume,
        Pitch,
        Pan
    }
}
