using System;

namespace Brivatec.Sdk.Persistence
{
    /// <summary>
    /// Names the discovery collection that a discoverable type is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DiscoverableAttribute : Attribute
    {
        public DiscoverableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
