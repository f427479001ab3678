namespace QuareTor.Sdk.Containers
{
    /// <summary>
    /// A first-in first-out queue that several threads may use at once.
    /// </summary>
    public class ConcurrentQueue<T> : System.Collections.Concurrent.ConcurrentQueue<T>
    {
    }
}
