namespace Brivatec.Sdk
{
    /// <summary>
    /// Base for commands run against a shared model through SharedCommandContext.
    /// </summary>
    public abstract class SharedCommand : ISharedCommand
    {
        public abstract void Execute(SharedCommandContext context);
    }
}
