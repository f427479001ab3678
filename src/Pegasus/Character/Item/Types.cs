namespace Pegasus.Character.Item
{
    /// <summary>
    /// Kind of held item a character shows at a street spot. The Animator reads the value as its
    /// ItemId; Undefined (0) hides every per-type item.
    /// </summary>
    public enum Types
    {
        Undefined = 0
    }
}
