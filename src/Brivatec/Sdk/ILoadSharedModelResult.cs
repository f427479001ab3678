/*
 * Holds the bytes produced by loading a shared model, as an array segment.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ILoadSharedModelResult
    {
        ArraySegment<byte> Data { get; }
    }
}
