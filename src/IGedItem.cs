/// <summary>
/// Contract for an item that exposes a string Id and an Active flag.
/// </summary>
public interface IGedItem
{
    string Id { get; }
    bool Active { get; }
}
