/*
 * Targets for discoverable entries, player, shared or world, numbered from 1.
 */
namespace Brivatec.Sdk
{
    public enum DiscoverySink
    {
        Player  = 1,
        Shared  = 2,
        World   = 3
    }
}
