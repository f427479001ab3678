using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// A trusted command issued by support staff. It arrives as JSON without model refs, so
    /// SetModelRefs binds it to the player's models before it runs.
    /// </summary>
    public abstract class SupportCommand : TrustedCommand
    {
        public Guid Id;

        public virtual void SetModelRefs(ModelManager modelManager)
        {
        }
    }
}
