using System.Collections.Generic;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Holds the deserialized content of a session by content path, e.g. the ConfigList under
    /// "BinaryGed/ConfigList". The ContentDefinition whose Type matches decides how the bytes are
    /// read.
    /// </summary>
    public class ContentManager : IContentManager
    {
        private readonly Dictionary<string, ContentDefinition> _definitions = new Dictionary<string, ContentDefinition>();
        private readonly Dictionary<string, object> _content = new Dictionary<string, object>();

        public ContentManager(ContentDefinition[] contentDefinitions)
        {
            foreach (var definition in contentDefinitions)
            {
                _definitions[definition.Type] = definition;
            }
        }

        /// <summary>
        /// Null when nothing is stored under the path or the content is not a T.
        /// </summary>
        public T GetContent<T>(string path) where T : class
        {
            object content;
            _content.TryGetValue(path, out content);
            return content as T;
        }

        public bool ReleaseContent(string path)
        {
            return _content.Remove(path);
        }

        /// <summary>
        /// Reads bytes with the definition registered for the type; throws for an unknown type.
        /// </summary>
        public object GetContentForDefinitionType(string definitionType, byte[] data)
        {
            ContentDefinition definition;
            if (!_definitions.TryGetValue(definitionType, out definition))
            {
                throw new SdkException("No content definition for type " + definitionType);
            }

            return definition.Deserialize(data, this);
        }

        /// <summary>
        /// Reads the bytes and stores the result under the path, replacing what was there.
        /// </summary>
        public void ConsumeContent(string definitionType, string path, byte[] data)
        {
            _content[path] = GetContentForDefinitionType(definitionType, data);
        }
    }
}
