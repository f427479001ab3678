
/*
 * Drives an underfire mission pin. Init binds the mission and click callback and hides the
 * available, ongoing and expired roots, and Update then polls the mission every frame. Once the
 * mission has started, the pin shows the ongoing root with a countdown and a timer image that
 * fills as time passes. When the mission is completed or out of time, the label switches to
 * completed text and the image shows full. Nothing changes while the mission has not started.
 */
using QuareTor.Sdk.Core;

using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.Utils;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.Map
{
    public class MapUnderfireMission : MapItem
    {
        [SerializeField]
        private TextMeshProUGUI _locationTypeText = default;
        [SerializeField]
        private GameObject _notificationBadge = default;
        [SerializeField]
        private TextMeshProUGUI _timerText = default;
        [SerializeField]
        private GameObject _timerRoot = default;
        [SerializeField]
        private GameObject _notificationRoot = default;
        [SerializeField]
        private GameObject _availableRoot = default;
        [SerializeField]
        private GameObject _ongoingRoot = default;
        [SerializeField]
        private GameObject _expiredRoot = default;
        [SerializeField]
        private Button _button = default;
        [SerializeField]
        private Image _timerImageAvailable = default;
        [SerializeField]
        private Image _timerImageOngoing = default;

        private Image _timerImage;

        public UnderfireMissionSharedModel MissionModel => _mission;
        public int Id;
        public RectTransform SafeArea;
        public long RefId;

        private int _timedMissionId;

        private UnderfireMissionSharedModel _mission;
        private bool _initialized = false;

        internal void Init(UnderfireMissionSharedModel underfireMission, UnityAction onClicked)
        {
            _mission = underfireMission;
            _locationTypeText.text = "Underfire";
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(onClicked);
            UXHelpers.GameObjectSetActive(_ongoingRoot, false);
            UXHelpers.GameObjectSetActive(_expiredRoot, false);
            UXHelpers.GameObjectSetActive(_availableRoot, false);
            _initialized = true;
        }
        private void Update()
        {
            // Update does nothing until Init has run with a non-null mission.
            if (!_initialized || _mission == null) return;
            if(_mission.IsStarted)
            {
                UXHelpers.GameObjectSetActive(_ongoingRoot, true);
                UXHelpers.GameObjectSetActive(_availableRoot, false);
                // The countdown needs remaining time above zero, so a mission that ran out without
                // being completed also takes the completed branch.
                if(!_mission.IsCompleted && _mission.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
                {
                    _timerText.text = UXHelpers.FormatTime(_mission.TimeRemaining(GameManager.Instance.Pipeline.Time));
                    UpdateTimerImage(_mission.TimeRemaining(GameManager.Instance.Pipeline.Time), _mission.Duration, true, true);
                }
                else
                {
                    _locationTypeText.text = Localization.Instance.GetText("LOC_UI_TIMED_MISSION_COMPLETED");
                    UXHelpers.GameObjectSetActive(_timerRoot, false);
                    // Passing 1 of 1 with flip false gives a fill of exactly 1.
                    UpdateTimerImage(1, 1, true, false);
                }
            }
        }

        private void UpdateTimerImage(long current, long max, bool ongoing = false, bool flip = false)
        {
            // The ongoing flag picks which of the two images is filled, and the chosen one is kept
            // in _timerImage.
            _timerImage = ongoing ? _timerImageOngoing : _timerImageAvailable;
            if (flip)
            {
                // The float cast avoids integer division. With 30 remaining of 120, flip gives 1 -
                // 0.25 = 0.75 and no flip gives 0.25.
                _timerImage.fillAmount = 1 - (float)current / max;
            }
            else
            {
                _timerImage.fillAmount = ((float)current / max);
            }
        }
    }
}
