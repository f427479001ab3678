namespace Pegasus.Gacha
{
    /// <summary>
    /// Special values of Gacha.RefreshTime (seconds between free draws); Never (0) means the draw
    /// is never free.
    /// </summary>
    public enum TimeToRefresh
    {
        Never = 0,
    }
}
