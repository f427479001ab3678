/*
 * Shows one timed mission as a map marker whose look follows the mission's progress. Init binds
 * the marker to a TimedMissionProgress, sets its name, analytics id, click handler and locked
 * overlay, and hides the state roots. After that, Update re-evaluates the progress every frame
 * against the pipeline clock. It switches between the available, ongoing, finished and expired
 * views, filling a timer image through UpdateTimerImage.
 */
using QuareTor.Sdk.Core;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Map
{
    public class AreaOfInterest : MapItem
    {
        [SerializeField] private TextMeshProUGUI _locationTypeText;
        [SerializeField] private GameObject _notificationBadge;

        [SerializeField] private TextMeshProUGUI _timerText;
        [SerializeField] private GameObject _timerRoot;
        [SerializeField] private GameObject _notificationRoot;
        [SerializeField] private GameObject _availableRoot;
        [SerializeField] private GameObject _ongoingRoot;
        [SerializeField] private GameObject _expiredRoot;
        [SerializeField] private GameObject _finishedRoot;
        [SerializeField] private GameObject _lockedRoot;
        [SerializeField] private TextMeshProUGUI _unlockedAt;

        [SerializeField] private Button _button;
        [SerializeField] private Image _timerImageAvailable;
        [SerializeField] private Image _timerImageOngoing;
        /// <summary>
        /// Whichever of the two timer images UpdateTimerImage last chose.
        /// </summary>
        private Image _timerImage;

        public int Id;

        public long RefId;
        public RectTransform SafeArea;
        private TimedMissionProgress _timedMissionProgress;

        private int _timedMissionId;
        private bool _locked;
        /// <summary>
        /// Set at the end of Init; until then, Update does nothing.
        /// </summary>
        bool _initialized;

        internal void Init(TimedMissionProgress timedMissionProgress, UnityEngine.Events.UnityAction onClicked, bool locked)
        {
            RefId = timedMissionProgress.RefId;
            _timedMissionProgress = timedMissionProgress;
            _locationTypeText.text = Localization.Instance.GetTimedMissionName(_timedMissionProgress.MissionId);

            // display the analytics data in the button component that was already there
            (_button as ButtonAnalytics).AnalyticsId = gameObject.name + "_" + timedMissionProgress.MissionId;

            // The caller's lock is kept only when a feature level is configured for timed
            // missions. A level of 0 clears it; otherwise the level number is shown as the unlock
            // requirement.
            _locked = locked;
            if (_locked)
            {
                int featureLevel =
                    PlayerLevelFeatures.GetLevelForLevelupFeature(GameManager.Instance.Pipeline.ContentManager,
                        LevelupFeature.TimedMissions);
                if (featureLevel != 0)
                {
                    _unlockedAt.text = featureLevel.ToString();
                }
                else
                {
                    _locked = false; // this is allowed when TimeMissions are not required
                }
            }

            _lockedRoot.SetActive(_locked);
            // Listeners are cleared first, so calling Init again replaces the click handler
            // instead of adding a second one.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(onClicked);

            // All state roots start hidden; Update turns on the one matching the current progress
            // on its next run.
            UXHelpers.GameObjectSetActive(_ongoingRoot, false);
            UXHelpers.GameObjectSetActive(_expiredRoot, false);
            UXHelpers.GameObjectSetActive(_availableRoot, false);
            UXHelpers.GameObjectSetActive(_finishedRoot, false);
            _initialized = true;
        }

        public void OnLockedClick()
        {
            
        }
        void Update()
        {
            // Nothing to show until Init has bound a progress object.
            if (!_initialized || _timedMissionProgress == null)
            {
                return;
            }

            if (_timedMissionProgress.IsStarted)
            {
                UXHelpers.GameObjectSetActive(_ongoingRoot, true);
                UXHelpers.GameObjectSetActive(_availableRoot, false);
                UXHelpers.GameObjectSetActive(_timerRoot, true);

                // A started mission counts as ongoing while it is not completed and has time left;
                // reaching zero remaining time moves it to the finished view even without the
                // completed flag.
                if (!_timedMissionProgress.IsCompleted && _timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
                {
                    _timerText.text =
                        UXHelpers.FormatTime(_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time));
                    // The flipped fill shows elapsed time: with Duration 100 and 25 remaining, the
                    // fill is 1 - 25/100 = 0.75.
                    UpdateTimerImage(_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time),
                        _timedMissionProgress.Duration, true, true);
                }
                else
                {
                    _locationTypeText.text = Localization.Instance.GetText("LOC_UI_TIMED_MISSION_COMPLETED");
                        
                    UXHelpers.GameObjectSetActive(_ongoingRoot, false);
                    UXHelpers.GameObjectSetActive(_timerRoot, false);

                    UXHelpers.GameObjectSetActive(_finishedRoot, true);
                    // Passing 1 of 1 unflipped fills the ongoing image completely.
                    UpdateTimerImage(1, 1, true);
                }
            }
            else
            {
                UXHelpers.GameObjectSetActive(_ongoingRoot, false);
                UXHelpers.GameObjectSetActive(_timerRoot, false);
                // Not started: the mission is either still available or expired by the pipeline
                // clock, in which case the expired root is shown instead.
                if (!_timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
                {
                    UXHelpers.GameObjectSetActive(_availableRoot, true);
                }
                else
                {
                    UXHelpers.GameObjectSetActive(_availableRoot, false);
                    UXHelpers.GameObjectSetActive(_expiredRoot, true);
                }
            }
        }

        void UpdateTimerImage(long current, long max, bool ongoing = false, bool flip=false)
        {
            _timerImage = ongoing ? _timerImageOngoing : _timerImageAvailable;
            if (flip)
            {
                // The fraction is computed in float, so integer division does not truncate it to 0
                // or 1.
                _timerImage.fillAmount = 1.0f - ((float)current / (float)max);
            }
            else
            {
                _timerImage.fillAmount = (float) current / (float) max;
            }

        }
    }
}
