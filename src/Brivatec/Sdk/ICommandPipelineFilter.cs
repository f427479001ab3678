/*
 * Hook points on the command pipeline. They cover creating a session from a device token, setup
 * with options, and one filter for each builder kind (command, content load, model load,
 * discovery, discoverable lookup), plus one for incoming shared models.
 */
namespace Brivatec.Sdk
{
    public interface ICommandPipelineFilter
    {
        byte[] CreateSession(byte[] deviceToken);

        void Setup(PipelineOptions options);

        void FilterCommand(CommandBuilder builder);

        void FilterContentLoad(ContentLoadBuilder builder);

        void FilterModelLoad(ModelLoadBuilder builder);

        void FilterDiscovery(DiscoveryBuilder builder);

        void FilterGetDiscoverable(GetDiscoverableBuilder builder);

        void FilterIncomingSharedModel(ModelWrapper model);
    }
}
