/*
 * Creates and saves discoverables in a chosen sink, with Guid and string id overloads for each.
 * TryCreateDiscoverable reports success as a bool, while SaveDiscoverable returns nothing.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IDiscoveryService
    {
        bool TryCreateDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable);

        bool TryCreateDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable);

        void SaveDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable);

        void SaveDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable);
    }
}
