/*
 * Describes a shared model to load with an id, a sequence number and a byte segment.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ILoadSharedModelDescription
    {
        string Id { get; }

        long Sequence { get; }

        ArraySegment<byte> Data { get; }
    }
}
