/*
 * Holds the bytes produced by loading a model, as an array segment.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ILoadModelResult
    {
        ArraySegment<byte> Data { get; }
    }
}
