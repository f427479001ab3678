/*
 * Helpers for animation event lookup: building the slash-joined key that the manager indexes by,
 * testing whether an event has neither an audio id nor a VFX id, and searching an event list by id
 * in order.
 */
using System.Collections.Generic;

namespace Pegasus.Core
{
    public static class AnimationEventTypeDataExtensions
    {
        /// <summary>
        /// Example: "Hit".ToAnimEventKey("Melee", "Swing") gives "Hit/Melee/Swing".
        /// </summary>
        public static string ToAnimEventKey(this string typeId, string groupId, string eventId) =>
            typeId + "/" + groupId + "/" + eventId;

        public static bool IsEmpty(this AnimationEventTypeData.AnimEvent animEvent) =>
            string.IsNullOrEmpty(animEvent.Audio.Id) && string.IsNullOrEmpty(animEvent.Vfx.Id);

        public static AnimationEventTypeData.AnimEvent FindAnimEvent(this List<AnimationEventTypeData.AnimEvent> events,
            string Id)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Id == Id)
                    return events[i];
            }

            return default;
        }

        /// <summary>
        /// Stops at the first matching id. The event is returned through the out value even when it
        /// is empty, but the result is then false, so a later non-empty event with the same id is
        /// never reached.
        /// </summary>
        public static bool TryGetValue(this List<AnimationEventTypeData.AnimEvent> events, string Id,
            out AnimationEventTypeData.AnimEvent animEvent)
        {
            for (int i = 0; i < events.Count; i++)
            {
                var tmpEvent = events[i];
                if (tmpEvent.Id == Id)
                {
                    animEvent = tmpEvent;
                    return !tmpEvent.IsEmpty();
                }
            }

            animEvent = new AnimationEventTypeData.AnimEvent();
            return false;
        }
    }
}
