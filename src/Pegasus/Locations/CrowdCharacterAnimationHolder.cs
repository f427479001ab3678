/*
 * Holds inspector-authored animation data for crowd characters: parameter lists, named animation
 * states, named prop states with a prop object, and named sequences of weighted animation sets.
 * Lookups by name go through dictionaries that are built on first use. State and prop entries are
 * stored as copies with each parameter's Animator name hash filled in. An unknown name returns the
 * matching Empty value rather than null, and the Empty values also seed each serialized list with
 * one placeholder entry.
 */
namespace Pegasus.Locations
{
    using QuareTor.Sdk.Core;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AI;

    [System.Serializable]
    public struct AnimationParameters
    {
        public string Name;
        public AnimatorControllerParameterType Type;
        public bool Bool;
        public float Float;
        public int Int;

        /// <summary>
        /// Set by GenerateNameHashesForParameterList from Name through Animator.StringToHash, on
        /// cached copies only; Empty leaves it 0.
        /// </summary>
        public int NameHash;

        public static AnimationParameters Empty
        {
            get
            {
                return new AnimationParameters
                {
                    Name = string.Empty,
                    Type = AnimatorControllerParameterType.Bool,
                    Bool = false,
                    Float = 0f,
                    Int = 0,
                };
            }
        }
    }

    [System.Serializable]
    public struct AnimationStateParameters
    {
        public string Name;
        public List<AnimationParameters> Parameters;

        /// <summary>
        /// Returned by the indexer for unknown names; its empty Name also keeps it out of the cache
        /// when InitAnims runs.
        /// </summary>
        public static AnimationStateParameters Empty
        {
            get
            {
                return new AnimationStateParameters
                {
                    Name = string.Empty,
                    Parameters = new List<AnimationParameters>() { AnimationParameters.Empty },
                };
            }
        }
    }

    [System.Serializable]
    public struct AnimationPropStateParameters
    {
        public string Name;
        public List<AnimationParameters> Parameters;
        public GameObject Prop;

        public static AnimationPropStateParameters Empty
        {
            get
            {
                return new AnimationPropStateParameters
                {
                    Name = string.Empty,
                    Parameters = new List<AnimationParameters>() { AnimationParameters.Empty },
                    Prop = null,
                };
            }
        }
    }

    [System.Serializable]
    public struct CrowdCharacterAnimationSetEntry
    {
        public string Animation;
        public int Weight;

        public static CrowdCharacterAnimationSetEntry Empty
        {
            get
            {
                return new CrowdCharacterAnimationSetEntry
                {
                    Animation = string.Empty,
                    Weight = 0,
                };
            }
        }
    }

    [System.Serializable]
    public struct CrowdCharacterAnimationSet
    {
        public List<CrowdCharacterAnimationSetEntry> Entries;

        public static CrowdCharacterAnimationSet Empty
        {
            get
            {
                return new CrowdCharacterAnimationSet
                {
                    Entries = new List<CrowdCharacterAnimationSetEntry>() { CrowdCharacterAnimationSetEntry.Empty },
                };
            }
        }
    }

    [System.Serializable]
    public struct CrowdCharacterAnimationSetSequence
    {
        public string Name;
        public string PropName;
        public float MaxStartOffset;
        public bool StartAtRandomStep;
        public List<CrowdCharacterAnimationSet> AnimationSets;

        /// <summary>
        /// Default for unknown names: a 0.3 maximum start offset, a random starting step, and one
        /// set holding a single empty entry.
        /// </summary>
        public static CrowdCharacterAnimationSetSequence Empty
        {
            get
            {
                return new CrowdCharacterAnimationSetSequence
                {
                    Name = string.Empty,
                    PropName = string.Empty,
                    MaxStartOffset = 0.3f,
                    StartAtRandomStep = true,
                    AnimationSets = new List<CrowdCharacterAnimationSet>() { CrowdCharacterAnimationSet.Empty },
                };
            }
        }
    }

    public class CrowdCharacterAnimationHolder : AssetHolder<CrowdCharacterAnimationHolder>
    {
        /// <summary>
        /// Each serialized list starts with one Empty placeholder until the asset's saved data
        /// replaces it.
        /// </summary>
        [SerializeField]
        private List<AnimationParameters> _baseParams = new List<AnimationParameters>() { AnimationParameters.Empty };
        [SerializeField]
        private List<AnimationParameters> _basePropParams = new List<AnimationParameters>() { AnimationParameters.Empty };

        [SerializeField]
        private List<AnimationStateParameters> _animations = new List<AnimationStateParameters>() { AnimationStateParameters.Empty };

        [SerializeField]
        private List<AnimationPropStateParameters> _propParams = new List<AnimationPropStateParameters>() { AnimationPropStateParameters.Empty };

        [SerializeField]
        private List<CrowdCharacterAnimationSetSequence> _sequences = new List<CrowdCharacterAnimationSetSequence>() { CrowdCharacterAnimationSetSequence.Empty };

        /// <summary>
        /// Name-keyed caches built from the lists on the first lookup and not rebuilt afterwards,
        /// even if a setter later replaces a list.
        /// </summary>
        private Dictionary<string, AnimationStateParameters> _cache = new Dictionary<string, AnimationStateParameters>();
        private Dictionary<string, CrowdCharacterAnimationSetSequence> _setCache = new Dictionary<string, CrowdCharacterAnimationSetSequence>();
        private Dictionary<string, AnimationPropStateParameters> _propCache = new Dictionary<string, AnimationPropStateParameters>();

        public List<AnimationParameters> BaseParameters
        {
            get
            {
                return _baseParams;
            }
            set
            {
                if(_baseParams != value)
                {
                    _baseParams = value;
                }
            }
        }

        public List<AnimationParameters> BasePropParameters
        {
            get
            {
                return _basePropParams;
            }
            set
            {
                if (_basePropParams != value)
                {
                    _basePropParams = value;
                }
            }
        }

        public List<AnimationStateParameters> Animations
        {
            get
            {
                return _animations;
            }
            set
            {
                if(_animations != value)
                {
                    _animations = value;
                }
            }
        }
        
        public List<AnimationPropStateParameters> PropParameters
        {
            get
            {
                return _propParams;
            }
            set
            {
                if(_propParams != value)
                {
                    _propParams = value;
                }
            }
        }

        public List<CrowdCharacterAnimationSetSequence> Sequences
        {
            get
            {
                return _sequences;
            }
        }

        /// <summary>
        /// Builds the cache only while it is empty. Unnamed entries are skipped, and for a
        /// duplicate name the first entry wins; e.g. two entries named "Idle" keep the first. Each
        /// stored value is a struct copy with a freshly hashed parameter list, so _animations
        /// itself is left unchanged.
        /// </summary>
        private void InitAnims()
        {
            if(_cache.Count == 0)
            {
                for(int index = 0; index < _animations.Count; index++)
                {
                    var anim = _animations[index];
                    if (!string.IsNullOrEmpty(anim.Name) && !_cache.ContainsKey(anim.Name))
                    {
                        anim.Parameters = GenerateNameHashesForParameterList(anim.Parameters);
                        _cache.Add(anim.Name, anim);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as InitAnims, but sequences are stored as they are, without
        /// hashing. Sequence calls this on every lookup, and the empty check makes later calls skip
        /// the scan.
        /// </summary>
        private void InitSequences()
        {
            if (_setCache.Count == 0)
            {
                for (int index = 0; index < _sequences.Count; index++)
                {
                    var anim = _sequences[index].Name;
                    if (!string.IsNullOrEmpty(_sequences[index].Name) && !_setCache.ContainsKey(anim))
                    {
                        _setCache.Add(_sequences[index].Name, _sequences[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as InitAnims for prop states; the copy keeps its Prop reference.
        /// </summary>
        private void InitProps()
        {
            if(_propCache.Count == 0)
            {
                for(int index = 0; index < _propParams.Count; index++)
                {
                    var prop = _propParams[index];
                    if (!string.IsNullOrEmpty(prop.Name) && !_propCache.ContainsKey(prop.Name))
                    {
                        prop.Parameters = GenerateNameHashesForParameterList(prop.Parameters);
                        _propCache.Add(prop.Name, prop);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list of struct copies with NameHash computed from Name, leaving the input
        /// list's elements as they were.
        /// </summary>
        private static List<AnimationParameters> GenerateNameHashesForParameterList(List<AnimationParameters> parameters)
        {
            var result = new List<AnimationParameters>();
            for (int jndex = 0; jndex < parameters.Count; jndex++)
            {
                var parm = parameters[jndex];
                parm.NameHash = Animator.StringToHash(parm.Name);
                result.Add(parm);
            }
            return result;
        }

        public AnimationStateParameters this[string name]
        {
            get
            { 
                if(_cache.Count == 0)
                {
                	InitAnims();
                }

                // An unknown name gives AnimationStateParameters.Empty, whose single parameter has
                // NameHash 0.
                return _cache.ContainsKey(name) ? _cache[name] : AnimationStateParameters.Empty;
            }
        }

        public CrowdCharacterAnimationSetSequence Sequence(string name)
        {
            InitSequences();
            return _setCache.ContainsKey(name) ? _setCache[name] : CrowdCharacterAnimationSetSequence.Empty;
        }

        public AnimationPropStateParameters Prop(string name)
        {
            InitProps();
            return _propCache.ContainsKey(name) ? _propCache[name] : AnimationPropStateParameters.Empty;
        }
    }
}
