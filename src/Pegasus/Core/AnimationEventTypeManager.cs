/*
 * Keeps a runtime index from "type/group/event" keys to animation events, built from a serialized
 * list of event type assets. On first access, the static Instance loads the asset from Resources
 * by its class name and fills the index. Later lookups go through the indexer, Exists or
 * TryGetAnimEvent; TryGetAnimEvent falls back to the Default group. Empty events are never
 * indexed. The first event added under a key is kept, and later events with the same key are
 * dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using static Pegasus.Core.AnimationEventTypeData;

namespace Pegasus.Core
{
    [CreateAssetMenu(fileName = "AnimationEventTypeManager", menuName = "Pegasus/Animation Event Type Manager")]
    [HelpURL("https://docs.studio.example/display/PGS/Animation+Event+Type+System")]
    public class AnimationEventTypeManager : ScriptableObject
    {
        #region Private Variables

        [SerializeField] private List<AnimationEventTypeData> _eventTypeDatas;

        /// <summary>
        /// Unity does not serialize a Dictionary, so this index starts empty whenever the object is
        /// created and stays empty until ImportEvents or AddEvent fills it.
        /// </summary>
        private readonly Dictionary<string, AnimEvent>
            _eventKeyPairs = new Dictionary<string, AnimEvent>(); // Used to find events faster at runtime.

        internal static readonly string s_assetName = nameof(AnimationEventTypeManager);

        /// <summary>
        /// Used as the group segment for every DefaultEventGroup entry, whatever that group's own
        /// Id is, and as the fallback group in TryGetAnimEvent.
        /// </summary>
        internal static readonly string s_defaultGroupId = "Default";


        private static AnimationEventTypeManager s_instance;

        #endregion Private Variables


        #region Public Methods & Properties

        public static AnimationEventTypeManager Instance
        {
            get
            {
                // Loads the asset and indexes it once, on first access. Passing true clears any
                // entries before the import.
                if (s_instance == null)
                {
                    s_instance = Resources.Load<AnimationEventTypeManager>(s_assetName);
                    s_instance.ImportEvents(true);
                }

                return s_instance;
            }
        }

        /// <summary>
        /// A missing key gives a default AnimEvent with null ids instead of throwing; use Exists to
        /// tell a missing key apart from a stored event.
        /// </summary>
        public AnimEvent this[string dictionaryKey]
        {
            get =>
                _eventKeyPairs.TryGetValue(dictionaryKey, out var animEvent)
                    ? animEvent
                    : new AnimEvent(); //default value for animation event tyoe
        }

        #region Methods

        /// <summary>
        /// Example: typeId "Hit", groupId "Melee" and eventId "Swing" first try "Hit/Melee/Swing",
        /// then "Hit/Default/Swing". If both miss, it returns false with a default event.
        /// </summary>
        public bool TryGetAnimEvent(string typeId, string groupId, string eventId, out AnimEvent animEvent)
        {
            if (_eventKeyPairs.TryGetValue(typeId.ToAnimEventKey(groupId, eventId), out var outAnimationEvent))
            {
                animEvent = outAnimationEvent;
                return true;
            }

            if (_eventKeyPairs.TryGetValue(typeId.ToAnimEventKey(s_defaultGroupId, eventId), out outAnimationEvent))
            {
                animEvent = outAnimationEvent;
                return true;
            }

            animEvent = new AnimEvent();
            return false;
        }

        public bool Exists(string dictionaryKey) => _eventKeyPairs.ContainsKey(dictionaryKey);

        /// <summary>
        /// Without refreshEvents, existing keys keep their old events, because AddEvent skips
        /// duplicates. Within one import, a type's named groups are added before its
        /// DefaultEventGroup, so a named group whose Id is "Default" wins for the same event id.
        /// </summary>
        public void ImportEvents(bool refreshEvents = false)
        {
            if (refreshEvents)
            {
                _eventKeyPairs.Clear();
            }

            for (int i = 0, cLength = _eventTypeDatas.Count; i < cLength; i++)
            {
                var data = _eventTypeDatas[i];
                for (int pg = 0; pg < data.EventGroups.Count; pg++)
                {
                    var group = data.EventGroups[pg];
                    var groupEvents = group.Events;
                    for (int pe = 0; pe < groupEvents.Count; pe++)
                    {
                        var animEvent = groupEvents[pe];
                        var id = animEvent.Id;

                        // Empty events are left out, so a lookup for one misses its own group and
                        // can fall back to the Default group.
                        if (animEvent.IsEmpty())
                            continue;

                        var eventKey = data.TypeId.ToAnimEventKey(group.Id, id);
                        AddEvent(eventKey, animEvent);
                    }
                }

                var defaultGroupEvents = data.DefaultEventGroup.Events;
                for (int pe = 0; pe < defaultGroupEvents.Count; pe++)
                {
                    var animEvent = defaultGroupEvents[pe];
                    var id = animEvent.Id;
                    if (animEvent.IsEmpty())
                        continue;

                    var eventKey = data.TypeId.ToAnimEventKey(s_defaultGroupId, id);
                    AddEvent(eventKey, animEvent);
                }
            }
        }

        #region Utils

        /// <summary>
        /// Keeps the first value stored for a key; to replace an event, call RemoveEvent first.
        /// </summary>
        public void AddEvent(string eventKey, AnimEvent animEvent) //Used to add events at runtime
        {
            if (_eventKeyPairs.ContainsKey(eventKey))
                return;

            _eventKeyPairs.Add(eventKey, animEvent);
        }

        /// <summary>
        /// Removing an absent key does nothing.
        /// </summary>
        public void RemoveEvent(string eventKey)
        {
            if (_eventKeyPairs.ContainsKey(eventKey))
                _eventKeyPairs.Remove(eventKey);
        }

        #endregion Utils

        #endregion Methods

        #endregion Public Methods & Properties
    }
}
