/*
 * Looks up an animation event by type id, group id and event id in AnimationEventTypeManager and,
 * when one is found, plays its audio through AudioEventManager and its visual effect through
 * EffectManager. The one-argument PlayEvent uses the serialized _typeId and _groupId. The
 * four-argument overload lets callers pick another table and an anchor transform. Audio is bound
 * to the transform's GameObject and effects to the transform itself, falling back to this
 * component's own object when no transform is given. An empty audio or effect id skips that half,
 * so an event may play sound only, an effect only, or nothing.
 */
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.UX.Effect;
using UnityEngine;

namespace Pegasus.Core
{
    public class PlayAnimationEvent : PlayAnimationAudio
    {
        [SerializeField] private string _typeId = "Bodytype";
        [SerializeField] private string _groupId = "Default";

        public string TypeId
        {
            get { return this._typeId; }
            set
            {
                if (_typeId != value)
                {
                    this._typeId = value;
                }
            }
        }

        public string GroupId
        {
            get { return this._groupId; }
            set
            {
                if (_groupId != value)
                {
                    this._groupId = value;
                }
            }
        }

        public virtual void PlayEvent(string eventId)
        {
            this.PlayEvent(eventId, this._typeId, this._groupId);
        }

        public virtual void PlayEvent(string eventId, string typeId, string groupId, Transform transform = null)
        {
            // A failed lookup is silent: nothing plays and no error is logged.
            if (AnimationEventTypeManager.Instance.TryGetAnimEvent(typeId, groupId, eventId, out var animEvent))
            {
                var audioId = animEvent.Audio.Id;
                var effectId = animEvent.Vfx.Id;

                var gameObject = transform != null ? transform.gameObject : base.gameObject;
                
                if (!string.IsNullOrEmpty(audioId))
                {
                    AudioEventManager.Instance.PlayEvent(audioId, gameObject);
                }

                if (!string.IsNullOrEmpty(effectId))
                {
                    // PlayEffect repeats the empty check and the transform fallback, so calling it
                    // directly behaves the same as this path.
                    PlayEffect(animEvent.Vfx.Id,
                        transform != null ? transform : base.gameObject.transform);
                }
            }
        }

        public override void PlayAudio(string eventAudio)
        {
            base.PlayAudio(eventAudio);
        }

        public override void PlayPositionalAudio(string eventName)
        {
            base.PlayPositionalAudio(eventName);
        }

        /// <summary>
        /// An empty or null effect id plays nothing; the final true argument is passed to
        /// EffectManager on every call.
        /// </summary>
        public virtual void PlayEffect(string eventEffect, Transform transform = null)
        {
            if (!string.IsNullOrEmpty(eventEffect))
            {
                var effectTransform = transform != null ? transform : base.gameObject.transform;
            
                EffectManager.Instance.PlayEffect(eventEffect, effectTransform, true);
            }
        }
    }
}
