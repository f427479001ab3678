using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Invoked after a shared command has run against a shared model, with the id of the player
    /// who sent it.
    /// </summary>
    public delegate void SharedCommandExecutedDelegate(Guid senderId, ISharedCommand command);
}
