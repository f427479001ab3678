/*
 * Measures frame rate over a span that callers choose: StartRecording resets the counters,
 * LateUpdate counts each frame and tracks the longest and shortest unscaled frame time while
 * recording is on, and StopRecording computes the average and sends it as an analytics event. All
 * timing uses real, unscaled time, so pausing or slowing the time scale does not change the
 * figures.
 */
using UnityEngine;
using DG.Tweening;
using QuareTor.Sdk.Analytics;

namespace Pegasus.ClientAnalytics
{
    public class FpsStatistics : MonoBehaviour
    {
        private static FpsStatistics s_instance = null;

        /// <summary>
        /// Lazily creates a dedicated GameObject carrying this component and keeps it across scene
        /// loads, so a recording can span a scene change.
        /// </summary>
        public static FpsStatistics Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject gameObject = new GameObject("FpsStatistics");
                    s_instance = gameObject.AddComponent<FpsStatistics>();
                    DontDestroyOnLoad(gameObject);
                }
                return s_instance;
            }
        }

        private int _frames = 0;
        private float _slowestFrameSeconds = 0f;
        private float _fastestFrameSeconds = 0f;
        private bool _recording = false;
        private float _startTimestamp = 0f;
        private string _sceneName = string.Empty;

        public void StartRecording(string sceneName)
        {
        
            Debug.Log("Starting FPS recording for scene:" + sceneName);   

            _recording = true;
            _startTimestamp = Time.realtimeSinceStartup;
            _slowestFrameSeconds = 0f;
            // Starts at the largest float so the first positive frame time replaces it; if no such
            // frame arrives, it is reported as that value.
            _fastestFrameSeconds = float.MaxValue;
            _frames = 0;
            _sceneName = sceneName;
        }

        public void StopRecording()
        {
            // Stopping without a running recording sends nothing.
            if (!_recording)
            {
                return;
            }
            _recording = false;   
            // Average fps is frames over elapsed real seconds; for example, 300 frames in 5 s
            // gives 60.
            float timeTotal = Time.realtimeSinceStartup - _startTimestamp;

            Debug.LogFormat("Stopping FPS recording for scene:{0}, average fps: {1}", _sceneName, _frames / timeTotal);
            
            ClientAnalyticsManager.Instance.CreateEvent("FpsMeasurement")
                .AddProperty("MeasuredFrames", _frames)
                .AddProperty("MeasuredTime", timeTotal)
                .AddProperty("SlowestFrameSeconds", _slowestFrameSeconds)
                .AddProperty("FastestFrameSeconds", _fastestFrameSeconds)
                .AddProperty("AverageFps", _frames / timeTotal)
                .AddProperty("SceneName", _sceneName)
                .Send();


        }

        private void LateUpdate()
        {
            if (!_recording)
            {
                return;
            }                     
            _frames++;        
                   
            var t = Time.realtimeSinceStartup;
            var deltaTime = Time.unscaledDeltaTime;
          
            if (deltaTime > _slowestFrameSeconds)
            {
                _slowestFrameSeconds = deltaTime;
            }
       
            // Zero-length frames are skipped so the fastest time stays positive.
            if (deltaTime > 0 && deltaTime < _fastestFrameSeconds)
            {
                _fastestFrameSeconds = deltaTime;
            }
        }
    }
}
