/*
 * Renders one daily dungeon entry in a list: its name, difficulty, wave count, energy cost,
 * alignment icons and reward rarity stars, choosing among completed, level-locked and available
 * states. Init stores the mission and wires the select button to report this item, its mission and
 * whether it can be started back to the list popup.
 */
using Pegasus.Model.Missions;
using QuareTor.Sdk.Core;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Pegasus.Model;

namespace Pegasus.UX.Popup
{
    public class DailyDungeonItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _dailyDungeonItemName;

        [SerializeField] private TextMeshProUGUI _dailyDungeonDifficulty;
        [SerializeField] private TextMeshProUGUI _dailyDungeonWaves;

        // Top containers
        [SerializeField] private GameObject _unavailableContainer;
        [SerializeField] private GameObject _completedContainer;
        [SerializeField] private GameObject _lockedContainer;

        [SerializeField] private GameObject _availableContainer;
        [SerializeField] private TextMeshProUGUI _unavailableText;

        // Edit mode info
        [SerializeField] private Button _selectButton;
        [SerializeField] private Image _selectedIndicator;
        [SerializeField] private Image _lockIndicator;

        [SerializeField] private TextMeshProUGUI _energyCost;

        [SerializeField] private GameObject[] _minRarityStars;
        [SerializeField] private GameObject[] _maxRarityStars;

        [SerializeField] private Image[] _alignmentImages;

        [SerializeField] private Color _outOfEnergyTextHighlight;

        private DailyDungeonMission _dailyDungeonMission;
        /// <summary>
        /// Captured in Init from the serialized label before any highlight is applied, so it can be
        /// restored later.
        /// </summary>
        Color _defaultEnergyCostColor;

        public void Init(DailyDungeonMission dailyDungeonMission, DailyDungeonListPopup caller, List<Sprite> sprites)
        {
            _dailyDungeonMission = dailyDungeonMission;
            // The default colour must be read before UpdateVisuals, which may replace it with the
            // highlight.
            _defaultEnergyCostColor = _energyCost.color;

            UpdateVisuals(sprites);
            // Init adds a listener on every call, so calling it twice on one item registers two
            // callbacks. CanBeStarted runs at click time, so it uses the current level and
            // completion state.
            _selectButton.onClick.AddListener(() => caller.SetSelectedMission(this, _dailyDungeonMission, CanBeStarted()));

        }

        private bool CanBeStarted()
        {
            // A mission is startable only if not completed and the player's level meets its
            // requirement; energy cost is not checked here.
            if (_dailyDungeonMission.IsCompleted || _dailyDungeonMission.Data.PlayerLevelRequirement > SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level)
                return false;

            return true;
        }

        public void SetVisualState(bool state)
        {
            _selectedIndicator.gameObject.SetActive(state);
        }

        public void UpdateVisuals(List<Sprite> sprites)
        {
            // Update basic stuff
            _dailyDungeonItemName.text = Localization.Instance.GetDailyDungeonName(_dailyDungeonMission.Data.DungeonId, _dailyDungeonMission.Data.Difficulty);
            _dailyDungeonDifficulty.text = Localization.Instance.GetDailyDungeonDifficulty(_dailyDungeonMission.Data.Difficulty);

            _dailyDungeonWaves.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _dailyDungeonMission.Waves.Count);

            _energyCost.text = _dailyDungeonMission.Data.Cost.ToString();

            // Completion takes priority, so a completed mission shows as completed even if the
            // player's level is below the requirement.
            if (_dailyDungeonMission.IsCompleted)
            {
                // node is completed
                // node is un-available
                _unavailableContainer.SetActive(true);
                _completedContainer.SetActive(true);
                _lockedContainer.SetActive(false);
                
                _availableContainer.SetActive(false);
            }
            else if (_dailyDungeonMission.Data.PlayerLevelRequirement > SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level)
            {
                // node is un-available, but not completed
                _unavailableContainer.SetActive(true);
                _completedContainer.SetActive(false);
                _lockedContainer.SetActive(true);
                _unavailableText.text = Localization.Instance.GetText("LOC_UI_LEVEL_REQUIRED{level}", _dailyDungeonMission.Data.PlayerLevelRequirement);
                _availableContainer.SetActive(false);
            }
            else
            {
                // node is available, show stars...

                if (_dailyDungeonMission.Data.Cost > SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time))
                {
                    _energyCost.color = _outOfEnergyTextHighlight;
                }
                else
                {
                    _energyCost.color = _defaultEnergyCostColor;
                }

                _unavailableContainer.SetActive(false);
                _availableContainer.SetActive(true);
            }
            
            UpdateSprites(sprites);
            UpdateRarities();
        }

        private void UpdateSprites(List<Sprite> sprites)
        {
            // Expects no more sprites than alignment images. The first sprites.Count images are
            // filled and shown, and the rest are hidden.
            for (int i = 0; i < sprites.Count; i++)
            {
                _alignmentImages[i].sprite = sprites[i];
                _alignmentImages[i].gameObject.SetActive(true);
            }

            for (int i = sprites.Count; i < _alignmentImages.Length; i++)
            {
                _alignmentImages[i].gameObject.SetActive(false);
            }
        }

        private void UpdateRarities()
        {
            // A null override array leaves the stars in their prefab state.
            if (_dailyDungeonMission.RewardRarityOverrides == null) {
                return;
            }

            // i ends as the lowest index with a non-zero override and j as the highest; j starts
            // at 0, so it never goes below the first slot.
            int i = int.MaxValue;
            int j = 0;

            for (int k = 0; k < _dailyDungeonMission.RewardRarityOverrides.Length; k++) {
                if (_dailyDungeonMission.RewardRarityOverrides[k] == 0) {
                    continue; 
                }

                if (k < i) {
                    i = k;
                }

                if (k > j) {
                    j = k;
                }
            }

            // Example: overrides {0,5,0,3} give i=1 and j=3, showing two min stars and four max
            // stars. If every entry is 0, i stays int.MaxValue and i + 1 wraps to int.MinValue in
            // unchecked arithmetic, so no min stars show while one max star does.
            for (int m = 0; m < _minRarityStars.Length; m++) {
                _minRarityStars[m].SetActive(m < i + 1);
            }

            for (int n = 0; n < _maxRarityStars.Length; n++) {
                _maxRarityStars[n].SetActive(n < j + 1);
            }
        }
    }
}
