using System;
using Newtonsoft.Json.Serialization;

namespace Brivatec.Sdk.Serializers
{
    /// <summary>
    /// Writes the "$type" of game and SDK types as the bare full name, e.g.
    /// "Pegasus.Model.Character.CharacterModel", and resolves names through SdkTypeResolver.
    /// Other types keep Json.NET's assembly-qualified names.
    /// </summary>
    public sealed class SdkSerializationBinder : ISerializationBinder
    {
        private readonly DefaultSerializationBinder _default = new DefaultSerializationBinder();

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            if (SdkTypeResolver.Resolve(serializedType.FullName) == serializedType)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
                return;
            }

            _default.BindToName(serializedType, out assemblyName, out typeName);
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            return SdkTypeResolver.Resolve(typeName) ?? _default.BindToType(assemblyName, typeName);
        }
    }
}
