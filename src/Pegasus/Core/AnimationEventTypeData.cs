/*
 * Defines an asset for one animation event type: a type id, a list of base event names, named
 * groups of events and a default group. Each event has an audio entry and a VFX entry, each with
 * an id and a delay. The constructor puts one base event name in place and adds an event with that
 * id to a starter group and to the default group. Lookups scan the named groups in order, matching
 * first the group id and then the event id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Core
{
    [CreateAssetMenu(fileName = "AnimationEventTypeData", menuName = "Pegasus/AnimationEventTypeData")]
    [HelpURL("https://docs.studio.example/display/PGS/Animation+Event+Type+System")]
    public class AnimationEventTypeData : ScriptableObject
    {
        #region Constructor

        /// <summary>
        /// AnimEvent is a struct, so the starter group and the default group each store their own
        /// copy of defaultEvent.
        /// </summary>
        public AnimationEventTypeData()
        {
            var baseEvent = "NewBaseEvent";
            _baseEvents = new List<string>() { baseEvent };
            var defaultEvent = new AnimEvent() { Id = baseEvent };
            EventGroups = new List<EventGroup>()
            {
                // Note that this is valuable proper initialization as well due to being serialized object
                new EventGroup()
                {
                    Id = "New Group",
                    Events = new List<AnimEvent>() { defaultEvent }
                }
            };

            DefaultEventGroup = new EventGroup() { Id = "Default", Events = new List<AnimEvent>() { defaultEvent } };
        }

        #endregion Constructor


        #region Public Methods & Properties
        
        #region Properties

        public string TypeId
        {
            get => _typeId;
            set
            {
                // The equality check only skips an assignment that would change nothing, so the
                // field always ends up equal to value.
                if (_typeId != value)
                    _typeId = value;
            }
        }

        public List<string> BaseEvents
        {
            get => _baseEvents;
            set
            {
                if(_baseEvents != value) 
                    _baseEvents = value;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the first event with a matching id from any group whose Id matches, and keeps
        /// searching later groups with the same Id. It does not search DefaultEventGroup. On a miss
        /// it returns a default AnimEvent with a null Id and empty Audio and Vfx entries.
        /// </summary>
        public AnimEvent FindAnimationEventData(string eventGroupId, string eventName)
        {
            for (int i = 0; i < EventGroups.Count; i++)
            {
                var group = EventGroups[i];
                if (eventGroupId != EventGroups[i].Id) continue;
                for (int j = 0; j < group.Events.Count; j++)
                {
                    if (group.Events[j].Id == eventName)
                        return group.Events[j];
                }
            }

            return default;
        }

        /// <summary>
        /// Runs the same scan as FindAnimationEventData but returns whether a match exists, so a
        /// caller does not have to inspect a default struct to detect a miss.
        /// </summary>
        public bool FindIfEventDataExists(string eventGroupId, string eventName)
        {
            for (int i = 0; i < EventGroups.Count; i++)
            {
                var group = EventGroups[i];
                if (eventGroupId != EventGroups[i].Id) continue;
                for (int j = 0; j < group.Events.Count; j++)
                {
                    if (group.Events[j].Id == eventName)
                        return true;
                }
            }

            return false;
        }

        #endregion Methods

        #endregion Public Methods & Properties

        #region Private Variables

        /// <summary>
        /// Serialized backing field for TypeId, which the manager uses as the first segment of
        /// every lookup key.
        /// </summary>
        [SerializeField] private string _typeId = "New Animation Event Type Data";
        [SerializeField] private List<string> _baseEvents = new List<string>();

        #endregion Private Variables

        #region Internal Types

        /// <summary>
        /// EventGroup is a struct, so reading EventGroups[i] copies Id and the Events list
        /// reference. Edits made to Events through that copy reach the stored list, but assigning a
        /// new Id to the copy does not change the stored group.
        /// </summary>
        [Serializable]
        public struct EventGroup
        {
            public string Id;
            public List<AnimEvent> Events;
        }

        [Serializable]
        public struct AnimEvent
        {
            public string Id;
            public Data Audio;
            public Data Vfx;
        }

        /// <summary>
        /// An empty or null Id marks this audio or VFX entry as unused. An event with both entries
        /// unused counts as empty under IsEmpty.
        /// </summary>
        [Serializable]
        public struct Data
        {
            public string Id;
            public float Delay;
        }

        #endregion Internal Types

        #region Asset Bound

        /// <summary>
        /// The manager indexes these groups under their own Id, and indexes DefaultEventGroup under
        /// the fixed group id "Default".
        /// </summary>
        public List<EventGroup> EventGroups;
        public EventGroup DefaultEventGroup;

        #endregion Asset Bound
    }
}
