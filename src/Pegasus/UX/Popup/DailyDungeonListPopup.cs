/*
 * Shows the daily dungeon popup: it subscribes to the daily dungeon and character inventory
 * models, waits in a coroutine until both have arrived, then builds one list item per mission,
 * seven weekly cycle entries and an energy count. Init must run before the models arrive, because
 * it stores the close callback and the evolution material ids that icon lookup depends on. Mission
 * items report taps back through SetSelectedMission, which highlights one item and shows the
 * confirm button. OnStartClick closes this popup and hands the stored mission to the team
 * selection popup, and every rebuild and the destroy handler go through Clear, which destroys the
 * spawned items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Missions;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class DailyDungeonListPopup : PopupBase
    {
        [SerializeField]
        private TextMeshProUGUI _popupTitle;

        [SerializeField]
        private GameObject _missionItemPrefab;

        [SerializeField]
        private Transform _missionItemContainer;
        
        [SerializeField]
        private ButtonAnalytics _confirmMissionButton;

        [SerializeField]
        private TextMeshProUGUI _energyMeter;

        /// <summary>
        /// Must follow the order of the evolution materials list: GetRewardImages indexes this
        /// array with an id's position in _evolutionMaterialIds.
        /// </summary>
        [Header("EvolutionMaterial Alignment Icons")]

        [SerializeField]
        private Sprite[] _evolutionMaterialIcons;


        [Header("Weekly Items")]
        [SerializeField]
        private GameObject _weeklyCycleItemPrefab;

        [SerializeField]
        private Transform _weeklyItemContainer;

        [SerializeField]
        private Color _selectedTextColor;

        [SerializeField]
        private Color _notSelectedTextColor;

        [SerializeField]
        private Color _selectedImageColor;

        [SerializeField]
        private Color _notSelectedImageColor;

        /// <summary>
        /// Null until the loading subscription delivers it; AllModelsLoaded holds back the first
        /// build until this and _characterInventory are both set.
        /// </summary>
        private DailyDungeonModel _dailyDungeonModel;

        /// <summary>
        /// Null whenever no startable mission is picked; OnStartClick passes it on to team
        /// selection.
        /// </summary>
        private DailyDungeonMission _selectedMission;

        private CharacterInventoryModel _characterInventory;

        /// <summary>
        /// Spawned components are kept here so Clear can destroy them before each rebuild.
        /// </summary>
        private List<DailyDungeonItem> _dailyDungeonItems = new List<DailyDungeonItem>();

        private List<WeeklyCycleItem> _weeklyCycleItems =  new List<WeeklyCycleItem>();

        private List<string> _evolutionMaterialIds;

        private Action _closeCallback;

        public override void OnOpen()
        {
            // Hooked before the base open so the spawned items are destroyed together with the
            // popup.
            Destroyed += OnDestroyed;
            base.OnOpen();
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.DailyDungeonDynamic, DailyDungeonLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CharacterInventoryDynamic, CharacterInventoryLoaded);

            // Checks every frame until both loading callbacks have stored their models.
            StartCoroutine(WaitForModels());
        }

        public void Init(Action closeCallback)
        {
            _closeCallback = closeCallback;

            GetEvolutionMaterialIds();
        }

        /// <summary>
        /// Copies each material Id in list order; an id's position in this list is its index into
        /// _evolutionMaterialIcons.
        /// </summary>
        private void GetEvolutionMaterialIds()
        {
            _evolutionMaterialIds = new List<string>();
            
            var materialList = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvolutionMaterialsList>("BinaryGed/EvolutionMaterialsList");
            for (var i = 0; i < materialList.Count; i++)
            {
				_evolutionMaterialIds.Add(materialList[i].Id);
			}
        }

        public void SetSelectedMission(DailyDungeonItem caller, DailyDungeonMission selected, bool canBeStarted)
        {
            // A null caller leaves every item unselected, since no item equals null.
            UpdateItemVisualization(canBeStarted ? caller : null);
            
            _selectedMission = canBeStarted ? selected : null;

            // The confirm button is shown only when a mission is stored as well.
            _confirmMissionButton.gameObject.SetActive(canBeStarted);
        }

        private void UpdateItemVisualization(DailyDungeonItem caller)
        {
            for (var i = 0; i < _dailyDungeonItems.Count; i++)
            {
                _dailyDungeonItems[i].SetVisualState(_dailyDungeonItems[i] == caller);
            }
        }
        
        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(AllModelsLoaded);

            UpdateVisualisation();
            
            // Starts with nothing highlighted, no mission stored and the confirm button hidden.
            SetSelectedMission(null, null, false);
        }

        private bool AllModelsLoaded()
        {
            return _dailyDungeonModel != null && _characterInventory != null;
        }

        private void DailyDungeonLoaded(DailyDungeonModel model)
        {
            _dailyDungeonModel = model;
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
            // Runs the check command on the model before anything is read from it.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CheckDailyDungeonsCommand(_dailyDungeonModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player));

            // Removes the previous items so a rebuild, for example from OnLanguageChanged, does
            // not stack duplicates.
            Clear();

            // Today's entry is a comma-separated id string; for instance "a,b" yields the icons
            // for a and b, and this one list instance is handed to every mission item.
            List<Sprite> rewardImages = GetRewardImages(_dailyDungeonModel.DailyEvolutionMaterials[_dailyDungeonModel.CurrentDay].Split(','));
            
            for (var i = 0; i < _dailyDungeonModel.Missions.Count; i++)
            {
                var missionItem = Instantiate(_missionItemPrefab, _missionItemContainer);
                var missionItemComponent = missionItem.GetComponent<DailyDungeonItem>();
                missionItemComponent.Init(_dailyDungeonModel.Missions[i], this, rewardImages);
                _dailyDungeonItems.Add(missionItemComponent);
            }

            _popupTitle.text = Localization.Instance.GetText("LOC_LOCATIONS_NAME_Location_DailyTraining");

            int maxEnergy = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyMax(7);
            int energy = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

            _energyMeter.text = Localization.Instance.GetText("LOC_UI_ENERGY_COUNT", energy, maxEnergy);
            
            UpdateWeeklyItems();
        }

        private void UpdateWeeklyItems()
        {
            // Builds seven entries, so DailyEvolutionMaterials needs at least seven; the entry
            // whose index equals CurrentDay gets the selected colors.
            for (int i = 0; i < 7; i++)
            {
                WeeklyCycleItem weeklyCycleItem = Instantiate(_weeklyCycleItemPrefab, _weeklyItemContainer).GetComponent<WeeklyCycleItem>();
                _weeklyCycleItems.Add(weeklyCycleItem);
                
                // _weeklyCycleItems[i] is the item just added only because Clear emptied the list
                // before this loop ran.
                if (i == _dailyDungeonModel.CurrentDay)
                {
                    _weeklyCycleItems[i].Init(true, _selectedTextColor, _selectedImageColor, GetRewardImages(_dailyDungeonModel.DailyEvolutionMaterials[i].Split(',')), i);
                }
                else
                {
                    _weeklyCycleItems[i].Init(false, _notSelectedTextColor, _notSelectedImageColor, GetRewardImages(_dailyDungeonModel.DailyEvolutionMaterials[i].Split(',')), i);
                }
            }
        }

        public void Clear()
        {
            for (var i = 0; i < _dailyDungeonItems.Count; i++)
            {
                // Unity's overloaded null check skips objects that were already destroyed
                // elsewhere.
                if (_dailyDungeonItems[i].gameObject != null)
                {
                    Destroy(_dailyDungeonItems[i].gameObject);
                }
            }

            // Destroy takes effect at the end of the frame, so the list is emptied here without
            // waiting for it.
            _dailyDungeonItems.Clear();
            
            for (var i = 0; i < _weeklyCycleItems.Count; i++)
            {
                if (_weeklyCycleItems[i].gameObject != null)
                {
                    Destroy(_weeklyCycleItems[i].gameObject);
                }
            }

            _weeklyCycleItems.Clear();
        }

        private List<Sprite> GetRewardImages(string[] materialIds)
        {
            var rewardImages = new List<Sprite>();

            for (var i = 0; i < materialIds.Length; i++)
            {
                // Every id must appear in the materials list and have an icon at that index.
                // Example: with ids [x, y, z] and input [y, x, y], the result is icons[1],
                // icons[0].
                var image = _evolutionMaterialIcons[_evolutionMaterialIds.IndexOf(materialIds[i])];

                // Contains compares sprites, so two ids that share one sprite also appear only
                // once.
                if (!rewardImages.Contains(image))
                {
                    rewardImages.Add(image);
                }
            }

            return rewardImages;
        }

        public void OnDestroyed()
        {
            Clear();
        }

        public void OnStartClick()
        {
            // Runs the close callback and closes this popup before the team selection popup opens.
            OnButtonCloseClick();
            
            SingletonMonoBehaviour<PopupManager>.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive, delegate(TeamSelectionPopup3D a)
            {
                // The delegate reads _selectedMission when PopupManager invokes it, not when the
                // delegate is created.
                a.Init(_selectedMission);
            });
        }

        public void OnButtonCloseClick()
        {
            if (_closeCallback != null)
            {
                _closeCallback();
            }

            SingletonMonoBehaviour<PopupManager>.Instance.Close<DailyDungeonListPopup>();
        }
    }
}
