/*
 * Game session contract. A session loads a model from bytes and returns bytes, executes command
 * bytes with a context and time, saves through a save context, consumes content for a transaction,
 * looks up features by type and creates a shared model manager.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IGameSession
    {
        byte[] LoadModel(string id, byte[] data);

        void ExecuteCommand(ICommandExecutionContext context, long time, byte[] data);

        void Save(ISaveContext context);

        void ConsumeContent(ICommandExecutionContext context, Guid transactionId, string definitionType, string path);

        T GetFeature<T>() where T: class, IFeature;

        ISharedModelManager CreateSharedModelManager();
    }
}
