/*
 * Shared model operations reachable from commands: execute a sender's payload on a model, and
 * create, load and unload models.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ISharedModelService
    {
        void Execute(Guid id, Guid senderId, byte[] payload);

        void CreateSharedModel(byte[] data);

        void LoadSharedModel(Guid id);

        void UnloadSharedModel(Guid id);
    }
}
