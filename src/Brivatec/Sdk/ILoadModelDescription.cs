/*
 * Describes a model to load with a string id, a model type and a byte segment of data.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ILoadModelDescription
    {
        string Id { get; }

        ModelType Type { get; }

        ArraySegment<byte> Data { get; }
    }
}
