using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Character
{
    /// <summary>
    /// A held item prefab (weapon, prop) spawned into a character's hand. Its animation events are
    /// looked up under AnimEventTypeId, or under Name for the event ids listed as overrides.
    /// </summary>
    public class CharacterItem : MonoBehaviour
    {
        [SerializeField] private string _name;

        [SerializeField] private string _animEventTypeId;

        [SerializeField] private List<string> _animEventOverrides = new List<string>();

        [SerializeField] private Transform _effectTransform;

        [SerializeField] private Renderer _renderer;

        public string Name
        {
            get => _name;
        }

        public string AnimEventTypeId
        {
            get => _animEventTypeId;
        }

        public List<string> AnimEventOverrides
        {
            get => _animEventOverrides;
        }

        public Transform EffectTransform
        {
            get => _effectTransform;
        }

        public Renderer Renderer
        {
            get => _renderer;
        }
    }
}
