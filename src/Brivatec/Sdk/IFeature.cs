namespace Brivatec.Sdk
{
    /// <summary>
    /// Marks an optional capability of a session, fetched with IGameSession.GetFeature.
    /// </summary>
    public interface IFeature
    {
    }
}
