/*
 * A command executed against a SharedCommandContext.
 */
namespace Brivatec.Sdk
{
    public interface ISharedCommand
    {
        void Execute(SharedCommandContext context);
    }
}
