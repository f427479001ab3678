namespace Brivatec.Sdk
{
    /// <summary>
    /// Marks a record that is saved to a discovery sink and found again by queries.
    /// </summary>
    public interface IDiscoverable
    {
    }
}
