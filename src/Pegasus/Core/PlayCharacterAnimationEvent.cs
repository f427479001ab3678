/*
 * Sends character animation events to PlayAnimationEvent's lookup, choosing the type and group
 * keys for each call. Body events normally use the inherited TypeId and GroupId (GroupId is also
 * exposed as Bodytype). When the event id is listed in BodytypeOverrides, they use
 * BodytypeOverrideTypeId and CharacterId instead, so one character can replace shared bodytype
 * entries. Item events use the constant item type with the item's AnimEventTypeId as the group, or
 * the item's Name when that item lists the event as an override, and are anchored at the item's
 * EffectTransform. SetupItems and EffectPositions must be assigned before the matching Play calls.
 */
using System.Collections.Generic;
using Pegasus.Character;
using UnityEngine;

namespace Pegasus.Core
{
    public static class PlayCharacterAnimationEventExtension
    {
        /// <summary>
        /// Linear scan with string equality; an empty list returns false. Example: "Jump" against
        /// ["Attack", "Jump"] returns true on the second entry.
        /// </summary>
        public static bool HasAnimEventOverride(this string eventId, List<string> overrides)
        {
            for (int i = 0, l = overrides.Count; i < l; i++)
            {
                if (overrides[i] == eventId)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
    
    public class PlayCharacterAnimationEvent : PlayAnimationEvent
    {
        /// <summary>
        /// Either hand may be null; its events are then skipped, not played at the component.
        /// </summary>
        private CharacterItem _rightHandItem;
        private CharacterItem _leftHandItem;
        /// <summary>
        /// Body-part effect methods read this without a null check, so it must be assigned before
        /// any of them runs.
        /// </summary>
        private CharacterEffectPositions _effectPositions;

        /// <summary>
        /// Type id used for every item lookup; only the group varies per item.
        /// </summary>
        private const string _itemTypeId = "Itemtype";

        private string _characterId = "0000";
        private string _bodytypeOverrideTypeId = "Character";
        /// <summary>
        /// Event ids for which this character's own entries replace the bodytype ones. While the
        /// list is empty, no override ever applies.
        /// </summary>
        private List<string> _bodytypeOverrides = new List<string>();

        public CharacterEffectPositions EffectPositions
        {
            set { this._effectPositions = value; }
        }

        public string BodytypeOverrideTypeId
        {
            set {
                if (_bodytypeOverrideTypeId != value)
                {
                    this._bodytypeOverrideTypeId = value;   
                }
            }
        }

        public List<string> BodytypeOverrides
        {
            get { return this._bodytypeOverrides; }
            set
            {
                if (_bodytypeOverrides != value)
                {
                    this._bodytypeOverrides = value;   
                }
            }
        }
        
        public string CharacterId
        {
            get { return this._characterId; }
            set
            {
                if (_characterId != value)
                {
                    this._characterId = value;
                }
            }
        }
        
        public string Bodytype
        {
            get { return this.GroupId; }
            set { this.GroupId = value; }
        }

        /// <summary>
        /// Passing null for a hand clears it, and that hand's item events then do nothing.
        /// </summary>
        public void SetupItems(CharacterItem rightHandItem, CharacterItem leftHandItem)
        {
            if (this._rightHandItem != rightHandItem)
            {
                this._rightHandItem = rightHandItem;
            }

            if (this._leftHandItem != leftHandItem)
            {
                this._leftHandItem = leftHandItem;
            }
        }

        /// <summary>
        /// Right hand plays before left; each hand checks its overrides independently.
        /// </summary>
        public void PlayItemEvent(string eventId)
        {
            this.PlayRightHandItemEvent(eventId);
            this.PlayLeftHandItemEvent(eventId);
        }

        public void PlayRightHandItemEvent(string eventId)
        {
            if (this._rightHandItem != null)
            {
                var hasOverride = eventId.HasAnimEventOverride(this._rightHandItem.AnimEventOverrides);
                
                // Example: an item with AnimEventTypeId "Sword", Name "FireSword" and overrides
                // ["Swing"] looks up ("Itemtype", "FireSword", "Swing") for "Swing" and
                // ("Itemtype", "Sword", "Block") for "Block". base.PlayEvent runs
                // PlayAnimationEvent's own implementation even if a further subclass overrides it.
                base.PlayEvent(eventId, _itemTypeId, hasOverride ? this._rightHandItem.Name : this._rightHandItem.AnimEventTypeId, this._rightHandItem.EffectTransform);
            }
        }

        public void PlayLeftHandItemEvent(string eventId)
        {
            if (this._leftHandItem != null)
            {
                var hasOverride = eventId.HasAnimEventOverride(this._leftHandItem.AnimEventOverrides);
                
                base.PlayEvent(eventId, _itemTypeId, hasOverride ? this._leftHandItem.Name : this._leftHandItem.AnimEventTypeId, this._leftHandItem.EffectTransform);
            }
        }

        public void PlayCharacterEvent(string eventId)
        {
            // With the default fields and overrides ["Jump"], "Jump" looks up ("Character",
            // "0000") and any other id looks up ("Bodytype", "Default"). There is no transform, so
            // the effect plays on this component's object.
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId);
        }

        /// <summary>
        /// Same key choice as PlayCharacterEvent, with the head position as the anchor. The methods
        /// below differ only in which position they pass.
        /// </summary>
        public void PlayHeadEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.Head);
        }

        public void PlayTorsoEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.Torso);
        }

        public void PlayRightHandEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.RightHand);
        }

        public void PlayLeftHandEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.LeftHand);
        }
        
        /// <summary>
        /// The leg methods anchor at the foot positions.
        /// </summary>
        public void PlayRightLegEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.RightFoot);
        }
        
        public void PlayLeftLegEffectEvent(string eventId)
        {
            var hasOverride = eventId.HasAnimEventOverride(this._bodytypeOverrides);
            
            base.PlayEvent(
                eventId, 
                hasOverride ? this._bodytypeOverrideTypeId : this.TypeId, 
                hasOverride ? this._characterId : this.GroupId, 
                this._effectPositions.LeftFoot);
        }

        public void HitEvent()
        {

        }
    }
}
