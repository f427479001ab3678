namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    /// <summary>
    /// The unit of an MviController's update interval; None turns interval checks off.
    /// </summary>
    public enum IntervalUpdateUnit
    {
        None,
        Frames,
        Milliseconds
    }
}
