
/*
 * Drives one map pin. Init sets its icon, name, lock state, click callback and player marker, and
 * starts the pin dimmed. The Add methods brighten it and show the notification badge. AddClue also
 * stores a mission set whose remaining time Update writes into the timer each frame, and
 * ClearNotification dims the pin and hides the badge and timer again. While the pin is locked,
 * every Add, Clear and SetAsPlayerLocation call returns without effect; only ToggleLock and a
 * later Init change the lock.
 */
using QuareTor.Sdk.Core;

using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.Utils;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.Map
{
    public class MapLocation : MapItem
    {
        [SerializeField]
        private Image _locationBackground = default;
        [SerializeField]
        private TextMeshProUGUI _locationTypeText = default;
        [SerializeField]
        private GameObject _timerRoot = default;
        [SerializeField]
        private GameObject _playerIndicatorRoot = default;
        [SerializeField]
        private GameObject _notificationBadge = default;
        [SerializeField]
        private TextMeshProUGUI _timerText = default;
        [SerializeField]
        private GameObject _notificationRoot = default;
        [SerializeField]
        private GameObject _lockedRoot = default;
        [SerializeField]
        private TextMeshProUGUI _unlockedAt = default;
        [SerializeField]
        private Button _button = default;

        public string Id;
        public RectTransform SafeArea;

        public MapLocations LocationDefinition;

        private int _timedMissionId;

        private bool _locked;
        private SoloClueMissionSet _missionSet;
        private MapLocationType _type;

        /// <summary>
        /// True from AddClue until ClearSoloClueMission; the same null check gates the timer
        /// refresh in Update.
        /// </summary>
        public bool HasSoloClueMission => _missionSet != null;

        internal void Init(MapLocations mapLocations, UnityAction callback, bool playerPresent = false, bool locked = false, MapLocationType type = MapLocationType.None)
        {
            Id = mapLocations.Id;
            
            MapLocationIconHolder.AsyncSetIcon(_locationBackground, Id);

            _notificationRoot.SetActive(false);

            _locked = locked;
            _type = type;

            // Only a locked daily-dungeon pin shows an unlock level. A required level of 0 means
            // no level gate, so the pin is treated as unlocked.
            if (_locked && _type == MapLocationType.DailyDungeon)
            {
                int requiredLevel = PlayerLevelFeatures.GetLevelForLevelupFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.DailyDungeon1);
                if (requiredLevel != 0)
                {
                    _unlockedAt.text = requiredLevel.ToString();
                }
                else
                {
                    _locked = false;
                }
            }
            else
            {
                // Other pins hide the whole unlock-level label by deactivating its parent object.
                _unlockedAt.transform.parent.gameObject.SetActive(false);
            }
            _lockedRoot.SetActive(_locked);
            _timerRoot.SetActive(false);

            _locationTypeText.text = Localization.Instance.GetMapLocationName(mapLocations.Id);

            (_button as ButtonAnalytics).AnalyticsId = gameObject.name + "_" + mapLocations.Id;
            // Listeners are cleared before the callback is added, so calling Init again does not
            // stack handlers. The analytics id set above joins the object name and location id,
            // e.g. "Pin" and "A" give "Pin_A".
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(callback);
            LocationDefinition = mapLocations;

            _playerIndicatorRoot.SetActive(playerPresent);

            // Every pin starts dimmed; the Add methods switch it to the normal color once it has
            // content.
            _locationBackground.color = AssetHolder<ColorHolder>.Instance.GetColorByName("MapIconDimmed");
        }

        internal void AddDailyDungeon(DailyDungeonMission dailyDungeonMission)
        {
            if(_locked)
            {
                return;
            }
            _locationBackground.color = AssetHolder<ColorHolder>.Instance.GetColorByName("MapIconNormal");
            
            // The badge stays on if an earlier call turned it on. Otherwise it shows only for an
            // uncompleted mission, so a completed dungeon never hides an existing badge.
            _notificationBadge.SetActive(_notificationBadge.activeSelf || !dailyDungeonMission.IsCompleted);
        }

        internal void AddEvidence()
        {
            if (_locked)
            {
                return;
            }
            _locationBackground.color = AssetHolder<ColorHolder>.Instance.GetColorByName("MapIconNormal");

            _notificationBadge.SetActive(true);
        }

        internal void AddClue(SoloClueMissionSet missionSet)
        {
            if (_locked)
            {
                return;
            }
            _missionSet = missionSet;
            _timerRoot.SetActive(true);

            _locationBackground.color = AssetHolder<ColorHolder>.Instance.GetColorByName("MapIconNormal");

            _notificationBadge.SetActive(true);
        }

        internal void ClearSoloClueMission()
        {
            if (_locked)
            {
                return;
            }
            // Clearing the set stops timer updates but leaves the timer object and badge as they
            // are; ClearNotification hides those.
            _missionSet = null;
        }

        internal void ClearNotification()
        {
            if (_locked)
            {
                return;
            }
            _timerRoot.SetActive(false);

            _locationBackground.color = AssetHolder<ColorHolder>.Instance.GetColorByName("MapIconDimmed");

            _notificationBadge.SetActive(false);
        }

        internal void SetAsPlayerLocation()
        {
            if (_locked)
            {
                return;
            }
            _playerIndicatorRoot.SetActive(true);
        }

        /// <summary>
        /// Unlike the other methods, this works while locked and sets the flag and the locked
        /// overlay together.
        /// </summary>
        internal void ToggleLock(bool val)
        {
            _lockedRoot.SetActive(val);
            _locked = val;
        }

        public void Update()
        {
            if (_missionSet != null)
            {
                // Runs every frame while a mission set is held, formatting its remaining time
                // against the pipeline's current time.
                _timerText.text = UXHelpers.FormatTime(_missionSet.GetTimeRemaining(GameManager.Instance.Pipeline.Time));
            }
        }

        public void OnLockedClick()
        {
            // Only the daily-dungeon type reacts to a locked click; other types do nothing.
            switch (_type)
            {
                case MapLocationType.DailyDungeon:
                    {
                        Showtooltip(UX.Localization.Instance.GetText("LOCALIZATION_FEATURE_LOCKED_TIMED_MISSIONS{level}", PlayerLevelFeatures.GetLevelForLevelupFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.DailyDungeon1)));
                        break;
                    }
            }
        }

        private void Showtooltip(string content)
        {
        }
    }
}
