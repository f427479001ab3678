/*
 * Feature that runs a support command with a support context.
 */
namespace Brivatec.Sdk
{
    public interface ISupportCommandFeature : IFeature
    {
        void ExecuteSupportCommand(ISupportContext context);
    }
}
