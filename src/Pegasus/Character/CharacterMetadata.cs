using System;
using System.Collections.Generic;
using Pegasus.Character.Item;
using Pegasus.Core;
using UnityEngine;
using static Pegasus.Character.CharacterDefaultItems;

namespace Pegasus.Character
{
    /// <summary>
    /// Per-character visual data: body type, animation-event overrides, and the items held in
    /// combat, at a location and per item type.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterMetadata", menuName = "Pegasus/Character Metadata")]
    public class CharacterMetadata : ScriptableObject
    {
        /// <summary>
        /// Items of one type. The list may repeat a type.
        /// </summary>
        [Serializable]
        public struct TypedItemPair
        {
            public Types Key;

            public ItemPair Value;
        }

        [SerializeField] private string _bodytype;

        [SerializeField] private AnimationEventTypeData.EventGroup _animEventOverride;

        [SerializeField] private ItemPair _combatItems;

        [SerializeField] private ItemPair _locationItems;

        [SerializeField] private List<TypedItemPair> _characterItems = new List<TypedItemPair>();

        public string Bodytype
        {
            get => _bodytype;
        }

        /// <summary>
        /// Id is the character id; Events replace the body type's events of the same id.
        /// </summary>
        public AnimationEventTypeData.EventGroup AnimEventOverride
        {
            get => _animEventOverride;
        }

        public ItemPair CombatItems
        {
            get => _combatItems;
        }

        public ItemPair LocationItems
        {
            get => _locationItems;
        }

        public List<TypedItemPair> CharacterItems
        {
            get => _characterItems;
        }
    }
}
