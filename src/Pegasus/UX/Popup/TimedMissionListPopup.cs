/*
 * Lists the player's current timed missions as cards in a grid. On open it subscribes to loading
 * of the timed mission and character inventory models, and a coroutine waits until both callbacks
 * have delivered a model. UpdateVisualisation then runs a mission check command, destroys the old
 * cards and creates one card per current mission. A language change rebuilds the whole list, and
 * destroying the popup removes the cards.
 */
using QuareTor.Sdk.UX.Popup;
using QuareTor.Sdk.Core;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pegasus.Model.Missions;
using Pegasus.Model.Character;
using System.Collections;

namespace Pegasus.UX.Popup
{
    public class TimedMissionListPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _popupTitle = null;
        [SerializeField] private GameObject _missionItemPrefab = null;
        [SerializeField] private GridLayoutGroup _missionItemContainer = null;
        private TimedMissionModel _timedMissionModel = null;
        private CharacterInventoryModel _characterInventory = null;
        private List<TimedMissionItem> _timedMissionItems = new List<TimedMissionItem>();

        public override void OnOpen()
        {
            // The destroy handler is attached before base.OnOpen, so it is in place for the rest
            // of the popup's life.
            Destroyed += OnDestroyed;
            base.OnOpen();
            GameManager.Instance.SubscribeToModelLoading<TimedMissionModel>(GameManager.Instance.PegasusModel.TimedMissionsDynamic, TimedMissionLoaded);
            GameManager.Instance.SubscribeToModelLoading<CharacterInventoryModel>(GameManager.Instance.PegasusModel.CharacterInventoryDynamic, CharacterInventoryLoaded);
            // WaitUntil polls AllModelsLoaded each frame. UpdateVisualisation reads both models,
            // so it must not run before both are set.
            StartCoroutine(WaitForModels());
        }

        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(AllModelsLoaded);
            UpdateVisualisation();
        }

        private bool AllModelsLoaded()
        {
            return (_timedMissionModel != null && _characterInventory != null);
        }

        private void TimedMissionLoaded(TimedMissionModel model)
        {
            _timedMissionModel = model;
        }

        private void CharacterInventoryLoaded(CharacterInventoryModel model)
        {
            _characterInventory = model;
        }

        public override void OnLanguageChanged()
        {
            UpdateVisualisation();
        }

        public void UpdateVisualisation()
        {
            // The check runs before the cards are built, using the player's level, so the list
            // reflects the missions as the command leaves them.
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckTimedMissionsCommand(_timedMissionModel, _characterInventory, GameManager.Instance.PegasusModel.Player.Level, GameManager.Instance.PegasusModel.Cashier));
            Clear();
            // The grid cell matches the prefab's RectTransform size, so each card fills exactly
            // one cell.
            _missionItemContainer.cellSize = (_missionItemPrefab.transform as RectTransform).sizeDelta;
            for (int i = 0; i < _timedMissionModel.CurrentMissions.Count; i++)
            {
                GameObject MissionItem = Instantiate(_missionItemPrefab, _missionItemContainer.transform);
                TimedMissionItem itemComponent = MissionItem.GetComponent<TimedMissionItem>();
                // Cards get no map callback here, so collect and refresh only redraw the card
                // itself.
                itemComponent.Init(_timedMissionModel.CurrentMissions[i], _characterInventory, _timedMissionModel);
                _timedMissionItems.Add(itemComponent);
            }
            _popupTitle.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_LIST_POPUP_TITLE");
        }

        public void Clear()
        {
            for (int i = 0; i < _timedMissionItems.Count; i++)
            {
                // Unity's null check also catches card objects that were already destroyed
                // elsewhere.
                if(_timedMissionItems[i].gameObject != null)
                    Destroy(_timedMissionItems[i].gameObject);
            }
            _timedMissionItems.Clear();
        }

        public void OnDestroyed()
        {
            Clear();
        }

        public void OnButtonCloseClick()
        {
            PopupManager.Instance.Close<TimedMissionListPopup>();
        }
    }
}
