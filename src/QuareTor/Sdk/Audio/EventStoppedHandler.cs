namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// Raised when the last playing component of an audio event has stopped.
    /// </summary>
    public delegate void EventStoppedHandler(AudioEvent audioEvent);
}
