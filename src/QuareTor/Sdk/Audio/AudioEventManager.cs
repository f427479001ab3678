using QuareTor.Sdk.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// Only one instance exists per scene; each component registers here when it plays and is
    /// removed through OnEventStopped.
    /// </summary>
    [RequireComponent(typeof(AudioManager))]
    public class AudioEventManager : SingletonMonoBehaviour<AudioEventManager>
    {
        /// <summary>
        /// Holds the instances created by PlayEvent, not the definitions, so the same definition
        /// can appear several times and lookups by definition return the wrong object here.
        /// </summary>
        private List<AudioEvent> _playingEvents = new List<AudioEvent>();

        private float _parameterUpdateMs;
        private bool _parameterUpdateStarted;

        /// <summary>
        /// Every ParameterType name must match AudioEvent properties named X, TargetX and
        /// TargetXSeek; CacheRuntimeProperties throws on the first missing one.
        /// </summary>
        string[] _parameterTypes = Enum.GetNames(typeof(ParameterType));

        private Dictionary<string, PropertyInfo> _targetValueProperties;
        private Dictionary<string, PropertyInfo> _valueProperties;
        private Dictionary<string, PropertyInfo> _seekValueProperties;

        public List<AudioEvent> PlayingEvents { get { return _playingEvents; } }

        /// <summary>
        /// Returns true if the passed AudioEvent instance exists in the event manager
        /// </summary>
        public bool IsEventPlaying(AudioEvent audioEvent)
        {
            if (_playingEvents.Contains(audioEvent))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if an event instance exists in event manager with the given event name
        /// </summary>
        public bool IsEventPlaying(string eventName)
        {
            // Matches the playing copies by their definition name, since the stored definition
            // itself is never added to the playing list.
            bool result = _playingEvents.Exists(e => e != null && e.DefinitionID == eventName);
            return result;
        }

        /// <summary>
        /// Update is used to update the values of the runtime parameters
        /// This will keep events values at where they should be at that point in time.
        /// </summary>
        public void Update()
        {
            // Starts the parameter coroutine once, on the first frame, so it is never started
            // twice.
            if (!_parameterUpdateStarted)
            {
                _parameterUpdateStarted = true;
                StartCoroutine(UpdateParameters());
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(this);
            Init();
        }

        public void Init()
        {
            // Read before caching, so the update interval is fixed from here on; a zero rate makes
            // the coroutine wait zero seconds, so it runs every frame.
            _parameterUpdateMs = AssetHolder<AudioConfigurationData>.Instance.RuntimeParameterUpdateRateMs;
            CacheRuntimeProperties();
        }

        private void CacheRuntimeProperties()
        {
            _targetValueProperties = new Dictionary<string, PropertyInfo>();
            _valueProperties = new Dictionary<string, PropertyInfo>();
            _seekValueProperties = new Dictionary<string, PropertyInfo>();

            for (int i = 0; i < _parameterTypes.Length; i++)
            {
                var parameterType = _parameterTypes[i];
                // GetProperty returns null for a missing name, and the Name access below then
                // throws, so a renamed property fails here rather than later.
                PropertyInfo targetValueProp = typeof(AudioEvent).GetProperty("Target" + parameterType);
                PropertyInfo valueProp = typeof(AudioEvent).GetProperty(parameterType);
                PropertyInfo seekValueProp = typeof(AudioEvent).GetProperty("Target" + parameterType + "Seek");

                _targetValueProperties.Add(targetValueProp.Name, targetValueProp);
                _valueProperties.Add(valueProp.Name, valueProp);
                _seekValueProperties.Add(seekValueProp.Name, seekValueProp);
            }
        }

        /// <summary>
        /// Updates runtime parameter runtime values to their Target values over time.
        /// </summary>
        private IEnumerator UpdateParameters()
        {
            // Runs until the flag is cleared and uses real time, so parameters keep easing while
            // the game is paused or the time scale is zero.
            while (_parameterUpdateStarted)
            {
                for (int i = 0; i < _playingEvents.Count; i++)
                {
                    AudioEvent evt = _playingEvents[i];

                    if (evt.ActiveParameters.Count > 0)
                    {
                        // UpdateParameter can remove the current entry from ActiveParameters, so
                        // the next one shifts into this index and is skipped until the next tick.
                        for (int j = 0; j < evt.ActiveParameters.Count; j++)
                        {
                            UpdateParameter(evt, evt.ActiveParameters[j]);
                        }
                    }
                }

                yield return new WaitForSecondsRealtime(_parameterUpdateMs / 1000.0f);
            }
        }

        private void UpdateParameter(AudioEvent audioEvent, RuntimeParameter parameter)
        {
            string parameterName = parameter.Type.ToString();

            PropertyInfo targetValueProperty;
            PropertyInfo valueProperty;
            PropertyInfo seekProperty;

            try
            {
                targetValueProperty = _targetValueProperties["Target" + parameterName];
                valueProperty = _valueProperties[parameterName];
                seekProperty = _seekValueProperties["Target" + parameterName + "Seek"];
            }
            catch (KeyNotFoundException) //If the name of the parameter changes or something goes wrong key won't be found
            {
                Debug.LogWarning("Failed to update parameter " + parameterName + ". Key not found in dictionary!");
                return;
            }

            if (targetValueProperty == null || valueProperty == null || seekProperty == null)
            {
                Debug.LogWarning("Could not find all properties for parameter " + parameterName);
                return;
            }

            float parameterTargetValue = (float)targetValueProperty.GetValue(audioEvent, null);
            float parameterValue = (float)valueProperty.GetValue(audioEvent, null);
            float seek = (float)seekProperty.GetValue(audioEvent, null);

            if (parameterValue != parameterTargetValue)
            {
                if (parameterTargetValue > parameterValue) //If the target value is greater than value, than parameter is increasing...
                {
                    if (parameterValue != parameterTargetValue) //...until value reaches target value
                    {
                        // Seek is a rate in units per second; with seek 2 and a 0.05 s frame the
                        // value moves 0.1 toward the target on each tick.
                        parameterValue += Time.unscaledDeltaTime * seek;
                        // Clamps so the step never overshoots; without it the value would bounce
                        // around the target and never be equal to it.
                        if (parameterValue > parameterTargetValue)
                        {
                            parameterValue = parameterTargetValue;
                        }
                    }
                }
                else //If the target value is smaller than value than parameter is decreasing...
                {
                    parameterValue -= Time.unscaledDeltaTime * seek;
                    if (parameterValue < parameterTargetValue) //...until value is smaller than target value
                    {
                        parameterValue = parameterTargetValue;
                    }
                }

                valueProperty.SetValue(audioEvent, parameterValue, null);
                seekProperty.SetValue(audioEvent, seek, null);
            }
            // Exact equality holds only after the clamp, so a parameter stays active until it
            // lands on its target.
            if (parameterValue == parameterTargetValue)
            {
                audioEvent.ActiveParameters.Remove(parameter);
            }
        }

        /// <summary>
        /// Plays an audio event.
        /// </summary>
        /// <param name="eventName">The exact name of the audio event that will be played.</param>
        public void PlayEvent(string eventName, GameObject target = null)
        {
            AudioEvent eventDef = AssetHolder<AudioEventHolder>.Instance.FindEventByDefinitionId(eventName);

            if (eventDef == null)
            {
                return;
            }

            // Each play gets its own copy, so parameters and components belong to this instance
            // and not to the shared definition.
            AudioEvent instance = new AudioEvent(eventDef);

            if (target != null)
            {
                instance.Target = target;
            }

            // Added before the components start, so a component that stops at once can still find
            // and remove the instance.
            _playingEvents.Add(instance);

            instance.OnEventStopped += OnEventStopped;

            for (int i = 0; i < instance.Components.Count; i++)
            {
                AudioComponentReference componentReference = instance.Components[i];
                AudioComponent componentDef = AssetHolder<AudioComponentHolder>.Instance.FindComponentByGuidHash(componentReference.GuidHash);

                if (componentDef == null)
                {
                    Debug.LogWarning("Event " + eventName + " contains false component references!");
                    continue;
                }

                if (target != null)
                {
                    AudioComponentManager.Instance.PlayComponent(componentDef, componentReference.Delay, instance, target);
                }
                else
                {
                    AudioComponentManager.Instance.PlayComponent(componentDef, componentReference.Delay, instance, null);
                }
            }
        }

        /// <summary>
        /// Plays an audio event with a delay.
        /// </summary>
        public void PlayEvent(string eventName, float delay, GameObject target = null)
        {
            // The delay is in real seconds, and the event name is looked up only when it fires, so
            // a definition missing by then does nothing.
            StartCoroutine(PlayEventDelayed(eventName, delay, target));
        }

        private IEnumerator PlayEventDelayed(string eventName, float delay, GameObject target = null)
        {
            yield return new WaitForSecondsRealtime(delay);
            PlayEvent(eventName, target);
        }

        /// <summary>
        /// Stops the first playing instance of the audio event with the given name that has no target gameobject,
        /// or every instance of it when stopAllInstances is set.
        /// </summary>
        public void StopEvent(string eventName, bool stopAllInstances = false)
        {
            for (int i = 0; i < _playingEvents.Count; i++)
            {
                AudioEvent audioEvent = _playingEvents[i];

                if (audioEvent != null && audioEvent.DefinitionID == eventName)
                {
                    // Without stopAllInstances, only untargeted instances stop; targeted ones need
                    // the GameObject overload.
                    if (!stopAllInstances && audioEvent.Target != null)
                    {
                        continue;
                    }

                    // Stopping only marks the instance and stops its components; removal comes
                    // later through OnEventStopped, so the list is not changed during this loop.
                    StopEvent(audioEvent);

                    if (!stopAllInstances)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Stops only the first instance whose definition and target match; a null target matches
        /// untargeted instances.
        /// </summary>
        public void StopEvent(string eventName, GameObject target)
        {
            for (int i = 0; i < _playingEvents.Count; i++)
            {
                AudioEvent audioEvent = _playingEvents[i];

                if (audioEvent != null && audioEvent.DefinitionID == eventName && audioEvent.Target == target)
                {
                    StopEvent(audioEvent);
                    return;
                }
            }
        }

        /// <summary>
        /// Stops a playing audio event by stopping all its playing components.
        /// </summary>
        private void StopEvent(AudioEvent eventToStop)
        {
            if (eventToStop == null)
            {
                Debug.LogWarning("AudioEventManager trying to stop null event");
                return;
            }

            // Set first so the component manager can tell a stop from a natural end while it
            // processes each component.
            eventToStop.Stopping = true;

            // Start stopping event by stopping all its components
            for (int i = 0; i < eventToStop.PlayingComponents.Count; i++)
            {
                AudioSourceAndComponent audioSourceAndComponent = eventToStop.PlayingComponents[i];
                AudioComponentManager.Instance.StopComponent(audioSourceAndComponent);
            }
        }

        /// <summary>
        /// Applies a runtime parameter to the first playing event with the given name
        /// </summary>
        public void ApplyParameter(string eventName, string parameterName, bool reverse = false)
        {
            RuntimeParameter parameter = AssetHolder<RuntimeParameterHolder>.Instance.FindParameterByDefinitionId(parameterName);
            AudioEvent instance = null;

            for (int i = 0; i < _playingEvents.Count; i++)
            {
                AudioEvent audioEventInstance = _playingEvents[i];
                if (audioEventInstance.DefinitionID == eventName)
                {
                    instance = audioEventInstance;
                    break;
                }
            }

            if (parameter == null || instance == null)
            {
                Debug.LogWarning("Failed to apply runtime parameter!");
                return;
            }

            float currentValue = 0;
            if (reverse)
            {
                // Reverse divides the target by the value instead of multiplying; a value of 0
                // gives infinity.
                currentValue = 1f / parameter.Value;
            }
            else
            {
                currentValue = parameter.Value;
            }

            PropertyInfo targetValueProperty;
            PropertyInfo valueProperty;
            PropertyInfo seekValueProperty;
            string type = parameter.Type.ToString();

            try
            {
                targetValueProperty = _targetValueProperties["Target" + type];
                valueProperty = _valueProperties[type];
                seekValueProperty = _seekValueProperties["Target" + type + "Seek"];
            }
            catch (KeyNotFoundException) //If the name of the parameter changes or something goes wrong key won't be found
            {
                Debug.LogWarning("Failed to apply parameter " + type + ". Key not found in dictionary!");
                return;
            }

            float targetValue = (float)targetValueProperty.GetValue(instance, null);
            float playingValue = (float)valueProperty.GetValue(instance, null);
            float playingSeek = (float)seekValueProperty.GetValue(instance, null);
            // The factor builds on the current target, so applying a value of 2 twice turns a
            // target of 1 into 4.
            targetValue *= currentValue;

            // Picks the rate used for easing; the target is reached in about Seek^10 frames,
            // assuming the current frame time stays the same.
            playingSeek = Mathf.Abs(targetValue - playingValue) / (Time.unscaledDeltaTime / Mathf.Pow(parameter.Seek, 10));

            targetValueProperty.SetValue(instance, targetValue, null);
            seekValueProperty.SetValue(instance, playingSeek, null);

            // Adding the same parameter again while it is still active lists it twice, and each
            // entry moves the value once per tick.
            instance.ActiveParameters.Add(parameter);
        }

        /// <summary>
        /// Removes event from event manager
        /// </summary>
        public void OnEventStopped(AudioEvent stoppedEvent)
        {
            // Remove event from playing events
            if (_playingEvents.Contains(stoppedEvent))
            {
                _playingEvents.Remove(stoppedEvent);
            }

            // Unsubscribes so that this manager does not keep the stopped instance alive, and so a
            // later stop does not call here twice.
            stoppedEvent.OnEventStopped -= OnEventStopped;
        }
    }
}
