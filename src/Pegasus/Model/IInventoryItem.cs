/*
 * Requires each inventory item to report its ID as a string.
 */
namespace Pegasus.Model
{
    public interface IInventoryItem
    {
        string GetId();
    }
}
