/*
 * Manages shared models keyed by Guid. It loads them from bytes, authorizes a context, executes
 * command bytes from a broker and sender, reads their data, returns a typed model and unloads
 * them.
 */
using System;

namespace Brivatec.Sdk
{
    public interface ISharedModelManager
    {
        void LoadModel(Guid id, byte[] data);

        bool Authorize(Guid id, ICommandExecutionContext context);

        void ExecuteCommand(Guid brokerId, Guid senderId, byte[] data, ICommandExecutionContext context);

        byte[] GetData(Guid id);

        T GetModel<T>(Guid id) where T : SharedModel;

        void UnloadModel(Guid id);
    }
}
