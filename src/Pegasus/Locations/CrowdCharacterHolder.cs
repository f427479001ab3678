/*
 * Looks up crowd character prefabs by object name through a dictionary built from the serialized
 * list on the first lookup. For a duplicate name the first entry wins, and an unknown name returns
 * null.
 */
namespace Pegasus.Locations
{
    using QuareTor.Sdk.Core;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AI;

    public class CrowdCharacterHolder : AssetHolder<CrowdCharacterHolder>
    {
        [SerializeField]
        private List<CrowdCharacter> _characters;
        private Dictionary<string, CrowdCharacter> _cache = new Dictionary<string, CrowdCharacter>();

        private void Init()
        {
            for (int index = 0; index < _characters.Count; index++)
            {
                if (!_cache.ContainsKey(_characters[index].name))
                {
                    _cache.Add(_characters[index].name, _characters[index]);
                }
            }
        }

        public CrowdCharacter this[string name]
        {
            get
            {
                // The cache is built only while it is empty, so an empty list is rescanned on
                // every lookup.
                if (_cache.Count == 0)
                {
                    Init();
                }
                if (_cache.ContainsKey(name))
                {
                    return _cache[name];
                }

                return null;
            }
        }
    }
}
