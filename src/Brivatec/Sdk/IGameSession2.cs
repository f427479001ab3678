namespace Brivatec.Sdk
{
    /// <summary>
    /// The second revision of the session interface; IGameSession3 builds on it.
    /// </summary>
    public interface IGameSession2 : IGameSession
    {
    }
}
