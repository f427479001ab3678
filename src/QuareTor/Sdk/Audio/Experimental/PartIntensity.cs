namespace QuareTor.Sdk.Audio.Experimental
{
    /// <summary>
    /// Intensity of a music part: Low, Medium and High are 1 to 3, rising. Start marks the part
    /// that opens a track, and Any matches every intensity.
    /// </summary>
    public enum PartIntensity
    {
        Any = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Start = 4
    }
}
