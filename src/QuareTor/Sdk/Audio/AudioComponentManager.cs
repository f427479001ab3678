/*
 * Plays AudioComponents on pooled AudioSources and tracks each one until it ends. Init keeps or
 * creates exactly one AudioListener and builds a one-shot pool and a looping pool from
 * AudioConfigurationData. PlayComponent copies the component, applies the delay, instance and
 * probability checks, picks a clip and a pool, and records the playing pair in one of two lists. A
 * coroutine started on the first Update calls ProcessSources at a fixed real-time interval to
 * release finished sources, re-trigger randomized loops, and push the instigating event's volume,
 * pitch, pan and position onto live sources. StopComponent and the fade coroutines coordinate
 * through the pair's IsFadingIn and IsFadingOut flags.
 */
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// A manager for playing AudioComponents given from the AudioEvent.
    /// </summary>
    [RequireComponent(typeof(AudioManager))]
    public class AudioComponentManager : SingletonMonoBehaviour<AudioComponentManager>
    {
        private AudioSourcePool _oneShotSourcePool; // the source pool for non-looping and randomized looping components
        private AudioSourcePool _loopingSourcePool; // the source pool for guaranteed looping components
        
        /// <summary>
        /// Pairs playing from the one-shot pool; ProcessSources ends each one once DSP time reaches
        /// its EndTime.
        /// </summary>
        private List<AudioSourceAndComponent> _playingOneShotSources;
        /// <summary>
        /// Pairs playing from the looping pool; each ends only when its AudioSource stops playing.
        /// </summary>
        private List<AudioSourceAndComponent> _playingLoopingSources;

        /// <summary>
        /// Milliseconds between ProcessSources passes; it is divided by 1000 for
        /// WaitForSecondsRealtime, so the 50 ms default waits 0.05 s.
        /// </summary>
        private float _updateIntervalMs;
        
        /// <summary>
        /// Set by the first Update so the evaluation coroutine starts only once; the coroutine
        /// keeps looping while this stays true.
        /// </summary>
        private bool _sourceEvaluationStarted;

        #region MonoBehaviour Methods

        void Awake()
        {
            DontDestroyOnLoad(this);
            // Init runs here, so the pools and the listener are ready before any Update starts
            // evaluation.
            Init();
        }

        public void Init()
        {
            // Re-running Init replaces both lists, so pairs that are already playing are no longer
            // tracked or released.
            _playingOneShotSources = new List<AudioSourceAndComponent>();
            _playingLoopingSources = new List<AudioSourceAndComponent>();

            AudioConfigurationData audioConfigurationData = AssetHolder<AudioConfigurationData>.Instance;

            // find the audio listener
            AudioListener listener = null;
            // With none found, a listener is added to the main camera, or to this object when
            // there is no main camera. With several, the main camera's listener is kept when it
            // has one, otherwise the first found, and all others are destroyed.
            var listeners = FindObjectsOfType<AudioListener>();

            if (listeners.Length == 1)
            {
                listener = listeners[0];
            }
            else if (listeners.Length < 1)
            {
                if (Camera.main != null)
                {
                    listener = Camera.main.gameObject.AddComponent<AudioListener>();
                }
                else
                {
                    listener = gameObject.AddComponent<AudioListener>();
                }
            }
            else
            {
                if (Camera.main != null && Camera.main.GetComponent<AudioListener>() != null)
                {
                    listener = Camera.main.GetComponent<AudioListener>();
                }
                else
                {
                    listener = listeners[0];
                }

                for (int i = 0; i < listeners.Length; i++)
                {
                    if (listeners[i] != listener)
                    {
                        Destroy(listeners[i]);
                    }
                }
            }

            // The chosen listener is enabled even if it was found disabled, and it is then handed
            // to both pools.
            listener.enabled = true;
            AudioSourceSettings audioSourceSettings = audioConfigurationData.AudioSourceSettings;

            // Pools are built only while null, so a repeated Init keeps the existing sources.
            if (_oneShotSourcePool == null)
            {
                _oneShotSourcePool = new AudioSourcePool(gameObject, listener, audioConfigurationData.OneShotPoolOverload);
                _oneShotSourcePool.CreateSources(audioConfigurationData.OneShotAudioSourcePoolSize, audioConfigurationData.DefaultOneShotMixerGroup, audioSourceSettings);
            }
            if (_loopingSourcePool == null)
            {
                _loopingSourcePool = new AudioSourcePool(gameObject, listener, audioConfigurationData.LoopingPoolOverload);
                _loopingSourcePool.CreateSources(audioConfigurationData.LoopingAudioSourcePoolSize, audioConfigurationData.DefaultLoopingMixerGroup, audioSourceSettings);
            }

            _updateIntervalMs = audioConfigurationData.AudioSourceEvaluationRateMs;
        }

        void Update()
        {
            if (!_sourceEvaluationStarted)
            {
                _sourceEvaluationStarted = true;
                // The coroutine is started from Update, after Awake has run Init, so the lists and
                // the evaluation rate are already set.
                StartCoroutine(EvaluateSources());
            }
        }

        private IEnumerator EvaluateSources()
        {
            while (_sourceEvaluationStarted)
            {
                ProcessSources();
                // Real-time waiting keeps the evaluation rate independent of Time.timeScale,
                // including when the game is paused with a scale of 0.
                yield return new WaitForSecondsRealtime(_updateIntervalMs / 1000f);
            }
        }

        /// <summary>
        /// Finished pairs return their source to the pool, passing DynamicUnload along, leave their
        /// list and notify their event. Pairs still playing get the event's current parameters.
        /// </summary>
        private void ProcessSources()
        {
            // evaluate the status of the one shot sources and update their property runtime parameters
            for (int i = 0; i < _playingOneShotSources.Count; i++)
            {
                AudioSourceAndComponent source = _playingOneShotSources[i];

                AudioEvent evt = source.Instigator;
                // EndTime is the scheduled start plus the clip length unless Stop fixed it: a 2 s
                // clip requested at DSP 10 with a 0.5 s delay ends at 12.5.
                if (AudioManager.DspTime >= source.EndTime)
                {
                    //Release the source
                    AudioComponent component = source.Component;
                    _oneShotSourcePool.ReleaseSource(source.Source, component.DynamicUnload);
                    _playingOneShotSources.Remove(source);
			
                    // For example, a minimum of 1 and a maximum of 3 schedule the next random clip
                    // 1 to 3 seconds after this one finished.
                    float repeatedSoundTime = Random.Range(component.DelayBetweenLoopsMin, component.DelayBetweenLoopsMax);
                    //Replay another random component when enabled
                    if (component.Type == AudioComponentType.Random && component.RandomizeLoops && evt != null && !evt.Stopping)
                    {
                        // The replay goes through PlayComponent again, so MinimumDelay,
                        // MaximumInstance and Probability are checked on every loop. The finished
                        // pair was removed just before, so it does not count toward
                        // MaximumInstance.
                        PlayComponent(component, repeatedSoundTime, evt, evt.Target);
                    }
                    // Any replay has already registered its new pair with the event through
                    // SetComponentStarted before this pair is reported as stopped.
                    if (evt != null) evt.SetComponentStopped(source);
                }
                else if (evt != null)
                {
                    UpdateProperties(source, evt);
                }
            }
            // evaluate the status of the looping sources and update their property runtime parameters
            for (int i = 0; i < _playingLoopingSources.Count; i++)
            {
                AudioSourceAndComponent source = _playingLoopingSources[i];

                AudioEvent evt = source.Instigator;
                // Looping pairs have no end time; they finish when their source stops, for example
                // after AudioSourceAndComponent.Stop.
                if (!source.Source.isPlaying)
                {
                    _loopingSourcePool.ReleaseSource(source.Source, source.Component.DynamicUnload);

                    if (evt != null) evt.SetComponentStopped(source);
                    _playingLoopingSources.Remove(source);
                }
                else if (evt != null)
                {
                    UpdateProperties(source, evt);
                }
            }
        }

        /// <summary>
        /// Volume is the component volume times the event volume, for example 0.8 × 0.5 = 0.4. It
        /// is left alone while a fade runs, so the fade coroutines own it then. Pitch is multiplied
        /// the same way.
        /// </summary>
        private void UpdateProperties(AudioSourceAndComponent source, AudioEvent instigator)
        {
            // update source if it's not fading
            if (!source.IsFading)
            {
                source.Source.volume = (source.Component.Volume) * instigator.Volume;
            }
            source.Source.pitch = (source.Component.Pitch) * instigator.Pitch;
            // With an event Pan of 1 the component pan is kept unchanged; component pan 0 and
            // event pan 0.5 give (0 + 2) × 0.5 − 2 = −1.
            source.Source.panStereo = (source.Component.Pan + 2) * instigator.Pan - 2f;

            if (instigator.Target != null)
            {
                // The source follows the event's target on each pass, so positional sound tracks a
                // moving object.
                source.Source.transform.position = instigator.Target.transform.position;
            }
        }

        public void PlayComponent(string definitionId)
        {
            // Lookup is by DefinitionID in the AudioComponentHolder asset; an unknown id gives
            // null, which the overload below ignores.
            AudioComponent component = AssetHolder<AudioComponentHolder>.Instance.FindComponentByDefinitionId(definitionId);
            PlayComponent(component);
        }

        /// <summary>
        /// Play an AudioComponent.
        /// </summary>
        /// <param name="componentModel"></param>
        /// <param name="delay"></param>
        /// <param name="instigator"></param>
        /// <param name="target"></param>
        public void PlayComponent(AudioComponent componentModel, float delay = 0f, AudioEvent instigator = null, GameObject target = null)
        {
            // we don't play null components
            if (componentModel == null)
            {
                return;
            }

            // Playing a copy keeps the per-play Pitch and Pan out of the stored component;
            // LastStarted is still read from componentModel and written back to it.
            AudioComponent component = new AudioComponent(componentModel);

            //MinimumDelay check	
            bool noCheckDelay = AudioManager.DspTime - componentModel.LastStarted < component.MinimumDelay;
            //MaximumInstance	
            bool maxIstanceCheck = GetPlayCount(component) >= component.MaximumInstance;
            //Probability	
            bool probabilityCheck = (component.Probability == 0 || (Random.Range(0.0f, 1.0f) > component.Probability));

            // A play is refused when fewer than MinimumDelay seconds have passed since the model
            // last started, when GetPlayCount already reaches MaximumInstance, or when Probability
            // is 0 or a roll in [0, 1] exceeds it (Probability 0.25 with a roll of 0.6 is
            // refused). The event is then notified with a null pair.
            if (noCheckDelay || maxIstanceCheck || probabilityCheck)
            {
                if (instigator != null)
                {
                    instigator.SetComponentStopped(null);
                }
                return;
            }

            AudioClip clip = null; ;
            // A Random component with an empty Clips array, a Single component without a Clip, or
            // any other type leaves clip null, and nothing is taken from a pool.
            if (component.Type == AudioComponentType.Random && component.Clips.Length > 0)
            {
                // Truncating a value in [0, Length − 0.7] gives an index from 0 to Length − 1:
                // with 3 clips the range 0 to 2.3 yields 0, 1 or 2.
                int randomIndex = (int)Random.Range(0.0f, component.Clips.Length - 0.7f);
                clip = component.Clips[randomIndex];
            }
            else if (component.Type == AudioComponentType.Single)
            {
                clip = component.Clip;
            }

            if (clip == null)
            {
                return;
            }

            // The caller's delay, for example a loop gap, adds to the component's own Delay; the
            // total also shifts StartedTime and therefore EndTime.
            float startDelay = delay + component.Delay;
            AudioSource aSource;
            AudioSourceAndComponent soundSource = null;

            // Non-looping components, and Random components with RandomizeLoops (which loop by
            // being re-triggered in ProcessSources), use the one-shot pool. Other looping
            // components use the looping pool and get loop set on the source.
            if (!component.Loop || (component.Type == AudioComponentType.Random && component.RandomizeLoops))
            {
                AudioSourceSettings audioSourceSettings = AssetHolder<AudioConfigurationData>.Instance.AudioSourceSettings;
                // A component's own AudioSourceSettings replace the configured defaults only when
                // OverrideAudioSourceSettings is set.
                if (component.OverrideAudioSourceSettings)
                {
                    audioSourceSettings = component.AudioSourceSettings;
                }

                // get the source from the OneShot Pool
                aSource = _oneShotSourcePool.GetSource(audioSourceSettings);

                // The pair is created before the source plays; its constructor registers it with
                // the instigator, and StartedTime is the scheduled start in DSP time.
                soundSource = new AudioSourceAndComponent(component, aSource, AudioManager.DspTime + startDelay, instigator);
                _playingOneShotSources.Add(soundSource);

                // An override mixer group on the component wins; otherwise the pool's group is
                // used.
                if (component.OverrideMixerGroup != null)
                {
                    aSource.outputAudioMixerGroup = component.OverrideMixerGroup;
                }
                else
                {
                    aSource.outputAudioMixerGroup = _oneShotSourcePool.MixerGroup;
                }
            }
            else
            {
                AudioSourceSettings audioSourceSettings = AssetHolder<AudioConfigurationData>.Instance.AudioSourceSettings;
                if (component.OverrideAudioSourceSettings)
                {
                    audioSourceSettings = component.AudioSourceSettings;
                }

                // get a source from the looping pool
                aSource = _loopingSourcePool.GetSource(audioSourceSettings);
                // Only looping-pool sources are set to loop here.
                aSource.loop = true;

                soundSource = new AudioSourceAndComponent(component, aSource, AudioManager.DspTime + startDelay, instigator);
                _playingLoopingSources.Add(soundSource);

                if (component.OverrideMixerGroup != null)
                {
                    aSource.outputAudioMixerGroup = component.OverrideMixerGroup;
                }
                else
                {
                    aSource.outputAudioMixerGroup = _loopingSourcePool.MixerGroup;
                }
            }

            // we set all the other fields normally now
            aSource.clip = clip;

            // FadeIn of 0 sets the component volume at once. Otherwise the source starts silent
            // and the FadeIn coroutine raises it while IsFadingIn holds. The event volume is
            // applied by the next ProcessSources pass that finds no fade running.
            if (component.FadeIn == 0)
            {
                aSource.volume = component.Volume;
            }
            else
            {
                aSource.volume = 0;
                soundSource.IsFadingIn = true;
                StartCoroutine(FadeIn(soundSource, component.FadeIn));
            }

            // Equal bounds give a fixed pitch; otherwise a random value in the range is used. The
            // result is stored in the copy's Pitch, which UpdateProperties later multiplies by the
            // event pitch.
            if (component.PitchMin == component.PitchMax)
            {
                aSource.pitch = component.PitchMin;
            }
            else
            {
                aSource.pitch = Random.Range(component.PitchMin, component.PitchMax);
            }
            component.Pitch = aSource.pitch;

            // Pan follows the same rule, and the stored Pan feeds the formula in UpdateProperties.
            if (component.PanMin == component.PanMax)
            {
                aSource.panStereo = component.PanMin;
            }
            else
            {
                aSource.panStereo = Random.Range(component.PanMin, component.PanMax);
            }
            component.Pan = aSource.panStereo;

            aSource.priority = component.Priority;
            // With a target the pool's target overload of PlaySource is used; both calls pass the
            // combined startDelay.
            if (target != null)
            {
                AudioSourcePool.PlaySource(aSource, target, startDelay);
            }
            else
            {
                AudioSourcePool.PlaySource(aSource, startDelay);
            }

            // Stamped on the model, not the copy, so the next MinimumDelay check sees it; refused
            // or clipless calls return earlier and leave it unchanged.
            componentModel.LastStarted = AudioManager.DspTime;
        }

        /// <summary>
        /// Stop an AudioComponent.
        /// </summary>
        /// <param name="component"></param>
        public void StopComponent(AudioSourceAndComponent component)
        {
            // With FadeOut 0 the source stops at once, and ProcessSources runs immediately so the
            // pair is released now rather than at the next interval.
            if (component.Component.FadeOut == 0)
            {
                component.Stop();
                ProcessSources();
            }
            else
            {
                // adjust state if still fading in
                if (component.IsFadingIn)
                {
                    // Clearing IsFadingIn ends a running FadeIn loop on its next frame.
                    component.IsFadingIn = false;
                }
                // The guard stops a repeated stop call from starting a second FadeOut coroutine
                // for the same pair.
                if (!component.IsFadingOut)
                {
                    component.IsFadingOut = true;
                    StartCoroutine(FadeOut(component, component.Component.FadeOut));
                }
            }
        }

        /// <summary>
        /// Coroutine for fading out a sound
        /// </summary>
        /// <param name="source"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator FadeOut(AudioSourceAndComponent source, float time)
        {
            // Volume falls by (component volume × event volume) / time per second: 0.8 × 1 over
            // 0.4 s falls 2 per second and reaches 0 after 0.4 s. Clearing IsFadingOut ends the
            // loop early.
            while (source.Source.volume > 0 && source.IsFadingOut)
            {
                source.Source.volume -= Time.unscaledDeltaTime * (source.Component.Volume * source.Instigator.Volume / time);
                yield return new WaitForEndOfFrame();
            }
            source.IsFadingOut = false;
            // Whether the fade finished or was cut short, the source is stopped and ProcessSources
            // runs at once to release it.
            source.Stop();
            ProcessSources();
        }

        /// <summary>
        /// Coroutine for fading in a sound
        /// </summary>
        /// <param name="source"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator FadeIn(AudioSourceAndComponent source, float time)
        {
            // Without an event the event volume is taken as 1.
            float eventVolume = source.Instigator != null ? source.Instigator.Volume : 1f;
            // Volume rises at the matching rate toward component volume × event volume: 1 × 0.5
            // over 2 s adds 0.25 per second.
            while (source.Source.volume < source.Component.Volume * eventVolume && source.IsFadingIn)
            {
                source.Source.volume += Time.unscaledDeltaTime * (source.Component.Volume * eventVolume / time);
                yield return new WaitForEndOfFrame();
            }
            source.IsFadingIn = false;
            // After the loop, IsFading is false, so UpdateProperties takes over volume on its next
            // pass.
            source.Source.volume = source.Component.Volume;
        }

        /// <summary>
        /// Get the amount of which the specified component is played.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public int GetPlayCount(AudioComponent component)
        {
            int count = 0;

            List<AudioSourceAndComponent> targetList = new List<AudioSourceAndComponent>();
            // Random looping components with RandomizeLoops play from the one-shot list and are
            // counted there.
            if (component.Loop && !(component.Type == AudioComponentType.Random && component.RandomizeLoops))
            {
                // This uses the same split as PlayComponent, so the count comes from the list the
                // new pair would join.
                targetList = _playingLoopingSources;
            }
            else
            {
                targetList = _playingOneShotSources;
            }

            // Pairs are matched by clip, not by component identity, so two components that share a
            // clip count toward each other's MaximumInstance.
            for (int i = 0; i < targetList.Count; i++)
            {
                AudioSourceAndComponent ass = targetList[i];

                // Matches by Clip; Random components are matched by any of their Clips.
                if (component.Type == AudioComponentType.Random
                    ? System.Array.IndexOf(component.Clips, ass.Source.clip) >= 0
                    : ass.Source.clip == component.Clip)
                {
                    count += 1;
                }
            }

            return count;
        }
        #endregion
    }
}
