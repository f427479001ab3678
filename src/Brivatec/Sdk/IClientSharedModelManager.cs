/*
 * Client shared-model manager that adds registration of callbacks for executed shared commands,
 * per shared model, and a check of whether a model id is loaded. Unregister takes the same model
 * and delegate pair as Register.
 */
using System;

namespace Brivatec.Sdk
{
    public interface IClientSharedModelManager : ISharedModelManager2, ISharedModelManager
    {
        void RegisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted);

        void UnregisterOnSharedCommandExecuted(SharedModel sharedModel, SharedCommandExecutedDelegate onExecuted);

        bool IsLoaded(Guid id);
    }
}
