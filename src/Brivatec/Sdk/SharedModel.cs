using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Base of models shared between players, such as a guild; each is loaded by its Guid and
    /// changed only through shared commands.
    /// </summary>
    public abstract class SharedModel
    {
        /// <summary>
        /// Whether the player may use this model; a refused model is unloaded. Open to all unless
        /// overridden.
        /// </summary>
        public virtual bool Authorize(Guid publicId)
        {
            return true;
        }
    }
}
