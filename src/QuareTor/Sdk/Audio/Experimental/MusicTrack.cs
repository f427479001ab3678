/*
 * Plays a layered music track from a MusicTrackDefinition on its own GameObject. Setup builds a
 * shared AudioSourcePool and one MusicPart component per part definition; StartTrack then fades in
 * and runs a Metronome coroutine that polls AudioManager.DspTime and fires OnBar at each bar
 * boundary. On each bar, parts that have played their ActiveBars are swapped for randomly chosen
 * parts of the same PartType. Intensity requests from SetIntensity are held in RequestedIntensity
 * and RequestedRapidChange, queued as a transition part, and applied by OnBar. CurrentParts is the
 * list of scheduled parts that the metronome, scheduling and stop methods all read and change.
 * Setup must run before StartTrack, because StartTrack reads CurrentParts.
 */
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio.Experimental
{
    public class MusicTrack : MonoBehaviour
    {
        #region Serialized fields

        /// <summary>
        /// Every wrapping property below reads this definition, and the AudioMixerGroup and
        /// _trackPartDefinitions setters write into it.
        /// </summary>
        public MusicTrackDefinition _trackData;
        /// <summary>
        /// Keeps the Metronome loop running; StopImmediate clears it.
        /// </summary>
        private bool _playTrack = false;
        /// <summary>
        /// Makes the next bar tick schedule the Start-intensity parts instead of running the normal
        /// OnBar.
        /// </summary>
        private bool _startRequested = false;
        /// <summary>
        /// The same pool is handed to every MusicPart in CreateParts, so all parts draw from one
        /// set of sources.
        /// </summary>
        private AudioSourcePool _sourcePool;
        /// <summary>
        /// Kept so that FadeOut can cancel a fade-in that is still running.
        /// </summary>
        private Coroutine _fadeInCoroutine;

        #endregion

        #region Debug Fields

        public bool DrawDebug = false;

        #endregion

        /// <summary>
        /// Fade coroutines wait 1 / 100 = 0.01 s of real time between volume steps.
        /// </summary>
        private float _fadeResolution = 100;
        /// <summary>
        /// In milliseconds: Metronome polls DSP time every 10 / 1000 = 0.01 s of real time.
        /// </summary>
        private float _loopTime = 10;

        #region Properties

        public string DefinitionId
        {
            get { return _trackData.DefinitionId; }
        }

        public AudioMixerGroup AudioMixerGroup
        {
            get { return _trackData.AudioMixerGroup; }
            private set { _trackData.AudioMixerGroup = value; }
        }

        private List<MusicPartDefinition> _trackPartDefinitions
        {
            get { return _trackData.TrackPartDefinitions; }
            set { _trackData.TrackPartDefinitions = value; }
        }

        /// <summary>
        /// Holds the MusicPart components made in CreateParts; it stays null until then, or if the
        /// track has no part definitions.
        /// </summary>
        private List<MusicPart> _trackParts { get; set; }

        private float _initialFadeIn { get { return _trackData.InitialFadeIn; } }

        private float _initialFadeOut { get { return _trackData.InitialFadeOut; } }

        private float _trackVolume { get { return _trackData.TrackVolume; } }

        private bool _allowConsequtivePlays { get { return _trackData.AllowConsequtivePlays; } }

        private bool _singleIntensity { get { return _trackData.SingleIntensity; } }

        public List<MusicPart> CurrentParts { get; private set; }

        /// <summary>
        /// Time in DSP seconds of the next bar boundary; new parts and transitions are scheduled at
        /// this time.
        /// </summary>
        public double NextBarTime { get; private set; }

        public float CurrentVolume { get; private set; }

        public float CurrentTempo { get; private set; }

        public int CurrentBeatsPerBar { get; private set; }

        public int CurrentBar { get; private set; }

        public PartIntensity CurrentIntensity { get; private set; }

        /// <summary>
        /// PartIntensity.Any means no request is pending; OnBar sets it back to Any after a rapid
        /// change.
        /// </summary>
        public PartIntensity RequestedIntensity { get; private set; }

        public bool RequestedRapidChange { get; private set; }

        #endregion


        #region Lifecycle

        /// <summary>
        /// Falls back to the configured default music mixer group and writes it into _trackData.
        /// Sources are created before parts because each part's Setup receives the pool.
        /// </summary>
        public void Setup()
        {
            if (AudioMixerGroup == null)
            {
                if (AssetHolder<AudioConfigurationData>.Instance != null)
                {
                    AudioMixerGroup = AssetHolder<AudioConfigurationData>.Instance.DefaultMusicAudioMixerGroup;
                }
            }
            CurrentParts = new List<MusicPart>();
            CreateAudioSources();
            CreateParts();
        }

        #endregion
        #region MusicPart Methods

        /// <summary>
        /// Sizes the pool at four sources per distinct PartType. For example, definitions of
        /// Percussion, Percussion and Transition give 2 types and 8 sources.
        /// </summary>
        private void CreateAudioSources()
        {
            // get number of different part kinds from track data
            List<PartType> sourceCount = new List<PartType>();
            foreach (var item in _trackPartDefinitions)
            {
                if (!sourceCount.Contains(item.PartType))
                { sourceCount.Add(item.PartType); }
            }
            // The first listener Unity finds is handed to the pool; this is null if the scene has
            // no listener.
            AudioListener listener = FindObjectOfType<AudioListener>();
            _sourcePool = new AudioSourcePool(this.gameObject, listener);
            _sourcePool.CreateSources(sourceCount.Count * 4, AudioMixerGroup);
        }

        /// <summary>
        /// Each definition gets its own MusicPart component on this GameObject, set up with this
        /// track and the shared pool.
        /// </summary>
        private void CreateParts()
        {
            if (_trackPartDefinitions != null)
            {
                _trackParts = new List<MusicPart>();
                foreach (var partData in _trackPartDefinitions)
                {
                    MusicPart part = this.gameObject.AddComponent<MusicPart>();
                    part.PartData = partData;
                    part.Setup(this, _sourcePool);
                    _trackParts.Add(part);
                }
            }
        }

        #endregion
        #region Public Track Methods

        /// <summary>
        /// Restarts cleanly when already playing: StopImmediate(true) stops the old metronome and
        /// fade coroutines and the current parts, and keeps the object alive. Tempo, beats per bar
        /// and intensity come from the Start-intensity percussion part; if there are several, the
        /// last one wins. StartMetronome divides by CurrentTempo, so these values must come from
        /// such a part or from an earlier play.
        /// </summary>
        public void StartTrack()
        {
            if (CurrentParts.Count > 0)
            { StopImmediate(true); }
            FadeIn();
            if (_trackParts == null)
            {
                Debug.LogWarning("Trying to start a music track with no parts defined!");
                return;
            }
            for (int i = 0; i < _trackParts.Count; i++)
            {
                if (_trackParts[i].PartIntensity == PartIntensity.Start
                    && _trackParts[i].PartType == PartType.Percussion)
                {
                    CurrentTempo = _trackParts[i].Tempo;
                    CurrentBeatsPerBar = _trackParts[i].BeatsPerBar;
                    CurrentIntensity = _trackParts[i].PartIntensity;
                }
            }
            _startRequested = true;
            StartMetronome(AudioManager.DspTime);
        }

        /// <summary>
        /// The track is destroyed only when FadeOutCoroutine finishes and calls StopImmediate().
        /// </summary>
        public void StopTrack()
        {
            FadeOut();
        }

        /// <summary>
        /// With keepAlive false, destroys the pool's sources and the GameObject. With true, it
        /// stops and clears the current parts so StartTrack can run again. StopAllCoroutines also
        /// ends the metronome and any fade.
        /// </summary>
        public void StopImmediate(bool keepAlive = false)
        {
            StopAllCoroutines();
            _playTrack = false;
            if (!keepAlive)
            {
                _sourcePool.DestroySources();
                Destroy(this.gameObject);
            }
            else
            {
                for (int i = 0; i < CurrentParts.Count; i++)
                {
                    CurrentParts[i].StopAllImmediate();
                }
                CurrentParts.Clear();
            }
        }

        /// <summary>
        /// Ignored when the intensity is already current or the track is single-intensity.
        /// Otherwise it records the request and queues a transition at the next bar; the actual
        /// part swap happens later in OnBar.
        /// </summary>
        public void SetIntensity(PartIntensity intensity, bool rapidChange = false)
        {
            if (intensity == CurrentIntensity || _singleIntensity) return;
            RequestedIntensity = intensity;
            RequestedRapidChange = rapidChange;
            ScheduleTransition(intensity, NextBarTime);
        }

        #endregion
        #region Fade Methods

        /// <summary>
        /// A fade-in time of 0 sets full track volume at once, with no coroutine.
        /// </summary>
        private void FadeIn()
        {
            if (_initialFadeIn == 0)
            {
                CurrentVolume = _trackVolume;
                return;
            }
            CurrentVolume = 0;
            _fadeInCoroutine = StartCoroutine(FadeInCoroutine());
        }

        /// <summary>
        /// After cancelling the fade-in, the volume jumps back to the full _trackVolume, so the
        /// fade-out always ramps down from full volume.
        /// </summary>
        private void FadeOut()
        {
            if (_fadeInCoroutine != null)
                StopCoroutine(_fadeInCoroutine);
            CurrentVolume = _trackVolume;
            StartCoroutine(FadeOutCoroutine());
        }

        /// <summary>
        /// Each step adds _trackVolume * unscaledDeltaTime / _initialFadeIn. For example, volume 1,
        /// a 2 s fade and a 0.02 s frame add 0.01 per step. The final assignment clamps any
        /// overshoot.
        /// </summary>
        IEnumerator FadeInCoroutine()
        {
            while (CurrentVolume < _trackVolume)
            {
                CurrentVolume += _trackVolume / (_initialFadeIn / Time.unscaledDeltaTime);
                yield return new WaitForSecondsRealtime(1 / _fadeResolution);
            }
            CurrentVolume = _trackVolume;
        }

        /// <summary>
        /// Mirrors the fade-in with _initialFadeOut, then destroys the track through
        /// StopImmediate() with keepAlive false.
        /// </summary>
        IEnumerator FadeOutCoroutine()
        {
            while (CurrentVolume > 0)
            {
                CurrentVolume -= _trackVolume / (_initialFadeOut / Time.unscaledDeltaTime);
                yield return new WaitForSecondsRealtime(1 / _fadeResolution);
            }
            StopImmediate();
        }

        #endregion

        #region Part Scheduling Methods

        /// <summary>
        /// Candidates are the parts of the given type and intensity; if there are none, any part of
        /// that type that is not Start intensity. The chosen part replaces every current part of
        /// the same type at the next bar.
        /// </summary>
        private void ScheduleRandomPart(PartType type, PartIntensity intensity)
        {
            if (_trackParts == null)
            {
                Debug.LogWarning("Trying to start a music track with no parts defined!");
                return;
            }

            List<MusicPart> _matchingParts = new List<MusicPart>();
            for (int i = 0; i < _trackParts.Count; i++)
            {
                if (_trackParts[i].PartType == type && _trackParts[i].PartIntensity == intensity)
                    _matchingParts.Add(_trackParts[i]);
            }

            if (_matchingParts.Count == 0)
                for (int i = 0; i < _trackParts.Count; i++)
                {
                    if (_trackParts[i].PartType == type && _trackParts[i].PartIntensity != PartIntensity.Start)
                        _matchingParts.Add(_trackParts[i]);
                }

            if (_matchingParts.Count > 0)
            {
                // Truncation maps the range onto indices. For 3 candidates, Range(0.3, 2.3) gives
                // 0 for [0.3, 1), 1 for [1, 2) and 2 for [2, 2.3]. For 1 candidate, Range(0.3,
                // 0.3) gives 0.
                int rnd = (int)Random.Range(0.3f, _matchingParts.Count - .7f);
                // Steps forward one index only, wrapping to 0, so a single candidate is still
                // reused.
                if (!_allowConsequtivePlays && CurrentParts.Contains(_matchingParts[rnd]))
                {
                    rnd++;
                    if (rnd >= _matchingParts.Count) rnd = 0;
                }

                MusicPart destined = _matchingParts[rnd];
                List<int> removeThese = new List<int>();
                if (destined != null)
                {
                    for (int i = 0; i < CurrentParts.Count; i++)
                    {
                        if (CurrentParts[i].PartType == type)
                        {
                            // Passes one bar's length in seconds. For example, 60 / 120 bpm * 4
                            // beats = 2 s.
                            CurrentParts[i].StopScheduled(60f / CurrentTempo * CurrentParts[i].BeatsPerBar, false);
                            removeThese.Add(i);
                        }
                    }
                    // Removes in reverse index order so that earlier removals don't shift the
                    // indices still to remove.
                    for (int i = removeThese.Count - 1; i >= 0; i--)
                    {
                        if (CurrentParts.Count >= removeThese[i] + 1)
                        {
                            CurrentParts.RemoveAt(removeThese[i]);
                        }
                    }
                    StartPart(destined, NextBarTime);
                }
                else { Debug.LogWarning("No matching MusicParts could be found!"); }
            }
        }

        #endregion

        #region Debug Utility

        /// <summary>
        /// Debug overlay, drawn only when DrawDebug is set. It rebuilds the text each GUI call from
        /// the current parts, DSP time, bar and intensity.
        /// </summary>
        void OnGUI()
        {
            if (!DrawDebug) return;
            string s = string.Empty;
            foreach (var item in CurrentParts)
            {
                s += item + "\n\t\t\t\t";
            }
            s += "Dsp Time: " + AudioManager.DspTime + "\n\t\t\t";
            s += "Current Bar: " + CurrentBar + "\n\t\t\t";
            s += "Current Intensity: " + CurrentIntensity;
            GUI.TextArea(new Rect(new Vector2(10, 360), new Vector2(300, 300)), s);
        }

        #endregion

        #region Metronome

        /// <summary>
        /// Percussion parts set the track's tempo, beats per bar and intensity, so bar length
        /// always follows the most recently started percussion part.
        /// </summary>
        private void StartPart(MusicPart part, double time)
        {
            part.Schedule(time);
            CurrentParts.Add(part);
            if (part.PartType == PartType.Percussion)
            {
                CurrentTempo = part.Tempo;
                CurrentBeatsPerBar = part.BeatsPerBar;
                CurrentIntensity = part.PartIntensity;
            }
        }

        /// <summary>
        /// Stops and removes transition parts already in CurrentParts, then picks a random
        /// transition matching the intensity. Start maps to Low, and Any matches every transition.
        /// </summary>
        private void ScheduleTransition(PartIntensity intensity, double time)
        {
            //Remove any previous transitions in the queue
            for (int i = 0; i < CurrentParts.Count; i++)
            {
                if (CurrentParts[i].PartType == PartType.Transition)
                {
                    CurrentParts[i].StopScheduled(0);
                    CurrentParts.RemoveAt(i);
                }
            }

            List<MusicPart> _matches = new List<MusicPart>();
            if (intensity == PartIntensity.Start) intensity = PartIntensity.Low;
            for (int i = 0; i < _trackParts.Count; i++)
            {
                if (_trackParts[i].PartType == PartType.Transition)
                {
                    if (_trackParts[i].PartIntensity == intensity
                        || intensity == PartIntensity.Any)
                        _matches.Add(_trackParts[i]);
                }
            }
            if (_matches.Count > 0)
            {
                // Uses the same truncated random index as ScheduleRandomPart.
                int rnd = (int)Random.Range(.3f, _matches.Count - .7f);
                MusicPart destined = _matches[rnd];
                if (destined != null)
                {
                    CurrentParts.Add(destined);
                    destined.Schedule(time);
                }
            }
        }

        #endregion

        #region Metronome

        /// <summary>
        /// The first bar lands one bar after syncTime. For example, 120 bpm and 4 beats gives
        /// syncTime + 2.0 s.
        /// </summary>
        private void StartMetronome(double syncTime)
        {
            NextBarTime = syncTime + 60f / CurrentTempo * CurrentBeatsPerBar;
            _playTrack = true;
            StartCoroutine(Metronome());
        }

        /// <summary>
        /// Polls every 10 ms until DSP time passes NextBarTime, then calls OnBar(NextBarTime) on
        /// every current part. Normally it advances one bar and runs the track's OnBar. On the
        /// first tick after StartTrack, it advances only one beat (0.5 s at 120 bpm) and schedules
        /// every Start-intensity part at that time.
        /// </summary>
        IEnumerator Metronome()
        {
            while (_playTrack)
            {
                if (AudioManager.DspTime >= NextBarTime)
                {
                    for (int i = 0; i < CurrentParts.Count; i++)
                    {
                        CurrentParts[i].OnBar(NextBarTime);
                    }

                    if (!_startRequested)
                    {
                        NextBarTime += 60f / CurrentTempo * CurrentBeatsPerBar;
                        OnBar();
                    }
                    else if (_startRequested)
                    {
                        _startRequested = false;
                        NextBarTime += 60f / CurrentTempo;

                        for (int _si = 0; _si < _trackParts.Count; _si++)
                        {
                            if (_trackParts[_si].PartIntensity == PartIntensity.Start)
                            {
                                StartPart(_trackParts[_si], NextBarTime);
                            }
                        }
                        // Ends the loop with a warning when no Start-intensity parts exist.
                        if (CurrentParts.Count == 0)
                        {
                            Debug.LogWarning("Trying to start a music track with no starting parts defined!");
                            yield break;
                        }
                    }
                }
                yield return new WaitForSecondsRealtime(_loopTime / 1000);
            }
        }

        /// <summary>
        /// Advances the bar count and then takes one of two paths. A pending rapid change replaces
        /// all non-transition parts now. Otherwise, finished parts are replaced and percussion
        /// parts one bar from their end queue a transition.
        /// </summary>
        private void OnBar()
        {
            CurrentBar++;

            //RequestedRapidChange ignores the measure that each part has and starts the new parts immidiately
            if (RequestedRapidChange && RequestedIntensity != PartIntensity.Any)
            {
                // A copy is iterated because ScheduleRandomPart removes from and adds to
                // CurrentParts.
                List<MusicPart> tempList = new List<MusicPart>(CurrentParts);
                for (int i = 0; i < tempList.Count; i++)
                {
                    MusicPart part = tempList[i];
                    if (part.PartType == PartType.Transition) continue;
                    ScheduleRandomPart(part.PartType, RequestedIntensity);
                }
                // Setting RequestedIntensity to Any consumes the request, so this branch won't run
                // again on the next bar even though RequestedRapidChange is not cleared on this
                // path.
                RequestedIntensity = PartIntensity.Any;
                return;
            }
            else
            {
                List<MusicPart> _finished = new List<MusicPart>();
                for (int i = 0; i < CurrentParts.Count; i++)
                {
                    // A part is finished once its CurrentBar reaches ActiveBars. A percussion part
                    // on its last bar (ActiveBars - 1) queues a transition of its own intensity
                    // for the next bar.
                    if (CurrentParts[i].CurrentBar >= CurrentParts[i].ActiveBars)
                    { _finished.Add(CurrentParts[i]); }
                    else if (CurrentParts[i].CurrentBar == CurrentParts[i].ActiveBars - 1
                        && CurrentParts[i].PartType == PartType.Percussion)
                    { ScheduleTransition(CurrentParts[i].PartIntensity, NextBarTime); }
                }
                for (int i = 0; i < _finished.Count; i++)
                {
                    MusicPart part = _finished[i];
                    // Finished transitions are removed and told to stop after one bar, and are not
                    // replaced.
                    if (part.PartType == PartType.Transition)
                    {
                        CurrentParts.Remove(part);
                        part.StopScheduled(60f / CurrentTempo * CurrentBeatsPerBar);
                        continue;
                    }
                    // The replacement uses the requested intensity if one is pending, otherwise
                    // the part's own. A finished Start part with no request moves to Low.
                    if (part.PartIntensity != PartIntensity.Start)
                    { ScheduleRandomPart(part.PartType, RequestedIntensity != PartIntensity.Any ? RequestedIntensity : part.PartIntensity); }
                    else
                    { ScheduleRandomPart(part.PartType, RequestedIntensity != PartIntensity.Any ? RequestedIntensity : PartIntensity.Low); }
                }
            }

            // The rapid-change flag is cleared only after a normal bar.
            RequestedRapidChange = false;
        }
        #endregion
    }
}
