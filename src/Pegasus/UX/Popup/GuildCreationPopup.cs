/*
 * Shows a form that either creates a new guild or edits the player's current one, picking the mode
 * from the guild controller's state. Init reads the name and description limits from config,
 * subscribes to the controller's events, builds the badge picker buttons from the badge sprite
 * arrays and fills the form. In any state other than None or Normal it shows a loading indicator
 * and waits for a state-change event. Badge choices are kept as indices into the sprite arrays,
 * next to "original" indices that reset and close use to revert. OnSaveClick validates the input
 * and sends a create or edit request, and the controller's events then refresh the form or, after
 * a creation, swap this popup for the guild info popup.
 */
using Brivatec.Sdk;
using QuareTor.Sdk.UX.Popup;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuareTor.Sdk.Core;
using Pegasus.Guilds;
using Pegasus.Model.Guilds;
using DG.Tweening;
using Pegasus.Model;
using Pegasus.Content;

namespace Pegasus.UX.Popup
{
    public class GuildCreationPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TMP_InputField _name;
        [SerializeField] private TextMeshProUGUI _nameCharacterCount;
        [SerializeField] private TMP_InputField _description;
        [SerializeField] private TextMeshProUGUI _descriptionCharacterCount;
        [SerializeField] private Image _badgeColor;
        [SerializeField] private Image _badgeStyle;
        [SerializeField] private Image _badgeIcon;
        [SerializeField] private GameObject _badgeEditor;
        [SerializeField] private Image _badgePreviewColor;
        [SerializeField] private Image _badgePreviewStyle;
        [SerializeField] private Image _badgePreviewIcon;
        [SerializeField] private GuildBadgeItem _badgeItemPrefab;
        [SerializeField] private GameObject _badgeIconButtonContainer;
        [SerializeField] private GameObject _badgeStyleButtonContainer;
        [SerializeField] private GameObject _badgeColorButtonContainer;
        [SerializeField] private List<Button> _ambitionButtons;
        [SerializeField] private List<GameObject> _ambitionDescContainers;
        [SerializeField] private List<Button> _typeButtons;
        [SerializeField] private Slider _levelSelector;
        [SerializeField] private TextMeshProUGUI _levelAmount;
        [SerializeField] private GameObject _currencyContainer;
        [SerializeField] private TextMeshProUGUI _buttonText;
        [SerializeField] private TextMeshProUGUI _cost;
        [SerializeField] private Image _costIcon;
        [SerializeField] private Button _saveButton;
        [SerializeField] private GameObject _loadingIndicator;

        /// <summary>
        /// Assigned in Init. Its event handlers are removed from any previous controller before
        /// being added, so calling Init again does not register them twice.
        /// </summary>
        private GuildController _guildController;
        /// <summary>
        /// These lists are filled in sprite-array order by CreateBadgeItems, so a button's list
        /// index equals its sprite index and the selected-index fields can be used with either.
        /// </summary>
        private List<GuildBadgeItem> _badgeIconButtons = new List<GuildBadgeItem>();
        private List<GuildBadgeItem> _badgeStyleButtons = new List<GuildBadgeItem>();
        private List<GuildBadgeItem> _badgeColorButtons = new List<GuildBadgeItem>();

        private bool _isEditMode;
        /// <summary>
        /// The selected indices change live while the badge editor is open. The original indices
        /// are the saved guild's badge ids, and they are set only in the edit branch of
        /// SetGuildValues.
        /// </summary>
        private int _selectedBadgeIcon;
        private int _selectedStyleIcon;
        private int _selectedColorIcon;
        private int _originalBadgeIcon;
        private int _originalStyleIcon;
        private int _originalColorIcon;
        /// <summary>
        /// These are zero-based button indices. On save they are sent as enum value index + 1, so
        /// ambition button 0 becomes GuildPurpose value 1.
        /// </summary>
        private int _selectedAmbition;
        private int _selectedType;
        private int _selectedLevel;
        private int _maxName;
        private int _maxDesc;
        private Config _config;

        /// <summary>
        /// Set to true only when a create request is sent. It lets OnGuildStateChanged tell a newly
        /// created guild apart from other arrivals at the Normal state.
        /// </summary>
        private bool _isCreating;
        
        public void Init()
        {
            // The config is the first entry of the ConfigList content.
            _config = GameManager.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            _maxName = _config.GuildNameMax;
            _maxDesc = _config.GuildDescMax;
            
            _isCreating = false;
            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildCommandExecuted -= OnGuildCommandExecuted;
            }
            _guildController = GameManager.Instance.GuildController;
            _guildController.GuildStateChanged += OnGuildStateChanged;
            _guildController.GuildCommandExecuted += OnGuildCommandExecuted;

            // The badge editor panel starts closed on every Init.
            _badgeEditor.SetActive(false);

            //level setup
            _levelSelector.minValue = 0;
            // The highest level is the PlayerXPList entry whose XPRequired is -1. The slider's
            // maximum is the lower of that level and the player's level, so a level-12 player with
            // a top level of 50 can require at most 12.
            int maxLevel = GameManager.Instance.Pipeline.ContentManager.GetContent<PlayerXPList>("BinaryGed/PlayerXPList").Find(a => a.XPRequired == -1).Level;
            int playerLevel = GameManager.Instance.PegasusModel.Player.Level;
            _levelSelector.maxValue = playerLevel < maxLevel ? playerLevel : maxLevel;

            // characterLimit is set before the counter is refreshed, so the label shows the
            // configured maximum at once, for example "(0/20)".
            _name.characterLimit = _maxName;
            OnNameValueChange();
            _description.characterLimit = _maxDesc;
            OnDescriptionValueChange();

            // Rebuilt on every Init. CreateBadgeItems destroys the old buttons first, so repeated
            // Init calls do not pile up duplicates.
            CreateBadgeItems();

            // Only None and Normal have a form to show. For any other state the form is left as it
            // is until OnGuildStateChanged reports a settled state.
            if(_guildController.GuildState == GuildState.None || _guildController.GuildState == GuildState.Normal)
            {
                _loadingIndicator.SetActive(false);
                SetGuildValues();

                UpdateBadgePreview();
            }
            else
            {
                _loadingIndicator.SetActive(true);
            }
        }

        /// <summary>
        /// The slider value is cast to int, which truncates any fractional part before it is stored
        /// and shown.
        /// </summary>
        public void OnLevelSelectChange()
        {
            _selectedLevel = (int)_levelSelector.value;
            _levelAmount.text = _selectedLevel.ToString();
        }

        /// <summary>
        /// Finds the clicked item by reference, stores its list index as the selection and
        /// highlights only that item. If the item is not in the list, every item is unhighlighted
        /// and the stored index stays the same. The style and color handlers below work the same
        /// way.
        /// </summary>
        public void OnBadgeIconToggle(GuildBadgeItem button)
        {
            for (int i = 0; i < _badgeIconButtons.Count; i++)
            {
                if (button == _badgeIconButtons[i])
                {
                    _selectedBadgeIcon = i;
                    _badgeIconButtons[i].SetSelected(true);
                }
                else
                {
                    _badgeIconButtons[i].SetSelected(false);
                }
            }

            UpdateBadgePreview();
        }

        public void OnBadgeStyleToggle(GuildBadgeItem button)
        {
            for (int i = 0; i < _badgeStyleButtons.Count; i++)
            {
                if (button == _badgeStyleButtons[i])
                {
                    _selectedStyleIcon = i;
                    _badgeStyleButtons[i].SetSelected(true);
                }
                else
                {
                    _badgeStyleButtons[i].SetSelected(false);
                }
            }

            UpdateBadgePreview();
        }

        public void OnBadgeColorToggle(GuildBadgeItem button)
        {
            for (int i = 0; i < _badgeColorButtons.Count; i++)
            {
                if (button == _badgeColorButtons[i])
                {
                    _selectedColorIcon = i;
                    _badgeColorButtons[i].SetSelected(true);
                }
                else
                {
                    _badgeColorButtons[i].SetSelected(false);
                }
            }

            UpdateBadgePreview();
        }

        /// <summary>
        /// Along with the button color, this shows only the description container at the same
        /// index. _ambitionDescContainers therefore needs at least as many entries as
        /// _ambitionButtons.
        /// </summary>
        public void OnAmbitionToggle(Button button)
        {
            for (int i = 0; i < _ambitionButtons.Count; i++)
            {
                if (button == _ambitionButtons[i])
                {
                    _selectedAmbition = i;
                    _ambitionButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn");
                    _ambitionDescContainers[i].SetActive(true);
                }
                else
                {
                    _ambitionButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
                    _ambitionDescContainers[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Works like OnAmbitionToggle, but only recolors the buttons.
        /// </summary>
        public void OnTypeToggle(Button button)
        {
            for (int i = 0; i < _typeButtons.Count; i++)
            {
                if (button == _typeButtons[i])
                {
                    _selectedType = i;
                    _typeButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn");
                }
                else
                {
                    _typeButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
                }
            }
        }

        /// <summary>
        /// The counter shows the current length over the limit, for example "(5/20)".
        /// </summary>
        public void OnNameValueChange()
        {
            _nameCharacterCount.text = "(" + _name.text.Length + "/" + _maxName + ")";
        }

        public void OnDescriptionValueChange()
        {
            _descriptionCharacterCount.text = "(" + _description.text.Length + "/" + _maxDesc + ")";
        }

        /// <summary>
        /// Checks run in this order: name, description, then currency. The first failing check
        /// shows a notification and returns before the loading indicator is turned on. Length
        /// bounds are inclusive, so with a minimum of 3 and a maximum of 20, lengths 3 and 20 pass
        /// while 2 and 21 fail.
        /// </summary>
        public void OnSaveClick()
        {
            if(_name.text.Length < _config.GuildNameMin || _name.text.Length > _config.GuildNameMax)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(
                        Localization.Instance.GetText("LOC_UI_CHECKINPUT_TITLE"),
                        Localization.Instance.GetText("LOC_UI_GUILD_NAME_TOO_LONG{min}{max}", _config.GuildNameMin, _config.GuildNameMax),
                        Localization.Instance.GetText("LOC_UI_OK"));
                });
                return;
            }

            if (_description.text.Length < _config.GuildDescMin || _description.text.Length > _config.GuildDescMax)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(
                        Localization.Instance.GetText("LOC_UI_CHECKINPUT_TITLE"),
                        Localization.Instance.GetText("LOC_UI_GUILD_DESCRIPTION_TOO_LONG{min}{max}", _config.GuildDescMin, _config.GuildDescMax),
                        Localization.Instance.GetText("LOC_UI_OK"));
                });
                return;
            }

            // The cost check applies only when creating (state None). An edit in the Normal state
            // skips it.
            if (!GameManager.Instance.PegasusModel.Cashier.CanAfford(_config.GuildCreationCostType, _config.GuildCreationCost, GameManager.Instance.Pipeline.Time) && _guildController.GuildState == GuildState.None)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(
                        Localization.Instance.GetText("LOC_ERROR_NOT_ENOUGH_CURRENCY_TITLE"),
                        Localization.Instance.GetText("LOC_ERROR_NOT_ENOUGH_CURRENCY_TEXT", _config.GuildDescMin, _config.GuildDescMax),
                        Localization.Instance.GetText("LOC_UI_OK"));
                });
                return;
            }


            // The indicator stays on until OnGuildStateChanged or an EditGuildSharedCommand event
            // turns it off. If the state is neither None nor Normal, no request is sent here.
            _loadingIndicator.SetActive(true);
            if (_guildController.GuildState == GuildState.None)
            {
                _isCreating = true;
                // The +1 turns the zero-based button indices into enum values, matching the -1
                // used in SetGuildValues.
                _guildController.CreateNewGuild(_name.text, _description.text, _selectedBadgeIcon, _selectedColorIcon, _selectedStyleIcon, (GuildPurpose)(_selectedAmbition + 1), (GuildJoinType)(_selectedType + 1), _selectedLevel);
            }
            else if(_guildController.GuildState == GuildState.Normal)
            {
                _guildController.EditGuild(_name.text, _description.text, _selectedBadgeIcon, _selectedColorIcon, _selectedStyleIcon, (GuildPurpose)(_selectedAmbition + 1), (GuildJoinType)(_selectedType + 1), _selectedLevel);
            }
        }

        /// <summary>
        /// UnityEngine.Random.Range with int arguments excludes its upper bound, so each index
        /// lands in 0 to Count-1. SetBadgeValues then moves the highlights and the preview to the
        /// new picks.
        /// </summary>
        public void OnBadgeRandomizeClick()
        {
            _selectedStyleIcon = Random.Range(0, _badgeStyleButtons.Count);
            _selectedBadgeIcon = Random.Range(0, _badgeIconButtons.Count);
            _selectedColorIcon = Random.Range(0, _badgeColorButtons.Count);
            SetBadgeValues();
            UpdateBadgePreview();
        }

        /// <summary>
        /// Returns the picker to the guild's saved badge, or to the default indices when creating.
        /// </summary>
        public void OnBadgeResetClick()
        {
            _selectedStyleIcon = _originalStyleIcon;
            _selectedBadgeIcon = _originalBadgeIcon;
            _selectedColorIcon = _originalColorIcon;
            SetBadgeValues();
            UpdateBadgePreview();
        }

        /// <summary>
        /// Syncs the toggle highlights and the preview to the current selection before the editor
        /// opens.
        /// </summary>
        public void OnBadgeClick()
        {
            SetBadgeValues();
            _badgeEditor.SetActive(true);
        }

        /// <summary>
        /// Calls each toggle handler with the button at the stored index. This makes the highlights
        /// match the indices, and each handler refreshes the preview. An index outside a button
        /// list throws here.
        /// </summary>
        private void SetBadgeValues()
        {
            OnBadgeIconToggle(_badgeIconButtons[_selectedBadgeIcon]);
            OnBadgeColorToggle(_badgeColorButtons[_selectedColorIcon]);
            OnBadgeStyleToggle(_badgeStyleButtons[_selectedStyleIcon]);
        }

        /// <summary>
        /// Each sprite is updated only when its index is inside the sprite array. An index out of
        /// range keeps the preview's previous sprite rather than throwing.
        /// </summary>
        private void UpdateBadgePreview()
        {
            if(AssetHolder<GuildBadgeData>.Instance.BadgeColors.Length > _selectedColorIcon)
            {
                _badgePreviewColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[_selectedColorIcon];
            }
            if (AssetHolder<GuildBadgeData>.Instance.BadgeIcons.Length > _selectedBadgeIcon)
            {
                _badgePreviewIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[_selectedBadgeIcon];
            }
            if (AssetHolder<GuildBadgeData>.Instance.BadgeStyles.Length > _selectedStyleIcon)
            {
                _badgePreviewStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[_selectedStyleIcon];
            }
        }

        /// <summary>
        /// Creates one prefab item per sprite under each container, wired to that category's toggle
        /// handler and starting unselected.
        /// </summary>
        private void CreateBadgeItems()
        {
            ClearBadgeItems();

            for (int i = 0; i < AssetHolder<GuildBadgeData>.Instance.BadgeIcons.Length; i++)
            {
                var button = Instantiate(_badgeItemPrefab, _badgeIconButtonContainer.transform);
                button.Init(i, AssetHolder<GuildBadgeData>.Instance.BadgeIcons[i], OnBadgeIconToggle);
                button.SetSelected(false);
                _badgeIconButtons.Add(button);
            }

            for (int i = 0; i < AssetHolder<GuildBadgeData>.Instance.BadgeStyles.Length; i++)
            {
                var button = Instantiate(_badgeItemPrefab, _badgeStyleButtonContainer.transform);
                button.Init(i, AssetHolder<GuildBadgeData>.Instance.BadgeStyles[i], OnBadgeStyleToggle);
                button.SetSelected(false);
                _badgeStyleButtons.Add(button);
            }

            for (int i = 0; i < AssetHolder<GuildBadgeData>.Instance.BadgeColors.Length; i++)
            {
                var button = Instantiate(_badgeItemPrefab, _badgeColorButtonContainer.transform);
                button.Init(i, AssetHolder<GuildBadgeData>.Instance.BadgeColors[i], OnBadgeColorToggle);
                button.SetSelected(false);
                _badgeColorButtons.Add(button);
            }
        }

        /// <summary>
        /// Destroys the item GameObjects and empties the lists, so no list keeps references to
        /// destroyed buttons.
        /// </summary>
        private void ClearBadgeItems()
        {
            for (int i = 0; i < _badgeStyleButtons.Count; i++)
            {
                Destroy(_badgeStyleButtons[i].gameObject);
            }
            _badgeStyleButtons.Clear();

            for (int i = 0; i < _badgeIconButtons.Count; i++)
            {
                Destroy(_badgeIconButtons[i].gameObject);
            }
            _badgeIconButtons.Clear();

            for (int i = 0; i < _badgeColorButtons.Count; i++)
            {
                Destroy(_badgeColorButtons[i].gameObject);
            }
            _badgeColorButtons.Clear();
        }

        /// <summary>
        /// In create mode (None) the fields are cleared, the cost is shown, the first ambition and
        /// type buttons are chosen and the level is reset to 0. In edit mode (Normal) the fields
        /// are loaded from the guild, and the save button and type buttons follow the controller's
        /// permission checks.
        /// </summary>
        private void SetGuildValues()
        {
            if (_guildController.GuildState == GuildState.None)
            {
                _saveButton.interactable = true;
                _buttonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_CREATE_GUILD");
                _title.text = Localization.Instance.GetText("LOC_UI_HEADER_CREATE_GUILD");

                _currencyContainer.SetActive(true);

                GenericIconHolder.AsyncSetCurrencyIcon(_costIcon, _config.GuildCreationCostType);
                _cost.text = _config.GuildCreationCost.ToString();

                _name.text = string.Empty;
                _description.text = string.Empty;

                OnAmbitionToggle(_ambitionButtons[0]);
                OnTypeToggle(_typeButtons[0]);

                _selectedLevel = 0;
                _levelSelector.value = _selectedLevel;
                _levelAmount.text = _selectedLevel.ToString();

                // The main badge images are set from the original indices, which the create branch
                // does not itself assign.
                _badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[_originalColorIcon];
                _badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[_originalBadgeIcon];
                _badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[_originalStyleIcon];

                for (int i = 0; i < _typeButtons.Count; i++)
                {
                    _typeButtons[i].interactable = true;
                }
            }
            else if (_guildController.GuildState == GuildState.Normal)
            {
                _buttonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_EDIT_GUILD");
                _title.text = Localization.Instance.GetText("LOC_UI_HEADER_EDIT_GUILD");
                _currencyContainer.SetActive(false);

                _name.text = _guildController.Guild.Name;
                _description.text = _guildController.Guild.Description;

                // Enum values are stored one above the button indices, so Purpose 2 selects
                // ambition button 1.
                OnAmbitionToggle(_ambitionButtons[(int)_guildController.Guild.Purpose - 1]);
                OnTypeToggle(_typeButtons[(int)_guildController.Guild.JoinType - 1]);

                _selectedLevel = _guildController.Guild.LevelRequirement;
                _levelSelector.value = _selectedLevel;
                _levelAmount.text = _selectedLevel.ToString();

                // The saved badge ids become both the revert point and the current selection, so
                // any unsaved badge pick is discarded on each refresh.
                _originalStyleIcon = _guildController.Guild.BadgeStyleId;
                _originalBadgeIcon = _guildController.Guild.BadgeIconId;
                _originalColorIcon = _guildController.Guild.BadgeColorId;

                _selectedStyleIcon = _originalStyleIcon;
                _selectedBadgeIcon = _originalBadgeIcon;
                _selectedColorIcon = _originalColorIcon;

                _badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[_originalColorIcon];
                _badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[_originalBadgeIcon];
                _badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[_originalStyleIcon];

                _saveButton.interactable = _guildController.CanEditDetails();
                for (int i = 0; i < _typeButtons.Count; i++)
                {
                    _typeButtons[i].interactable = _guildController.CanEditOpenState();
                }
            }
        }

        /// <summary>
        /// Only edit results refresh the form. This reloads every field from the guild data, so
        /// unsaved changes in the inputs are replaced.
        /// </summary>
        private void OnGuildCommandExecuted(ISharedCommand obj)
        {
            if (obj is EditGuildSharedCommand)
            {
                _loadingIndicator.SetActive(false);
                SetGuildValues();

                UpdateBadgePreview();
            }
        }

        /// <summary>
        /// After a create request, reaching Normal opens the info popup for the new guild id, and
        /// this popup is closed from inside that popup's init callback. The code then goes on to
        /// refresh this form as well.
        /// </summary>
        private void OnGuildStateChanged(GuildState state, GuildController controller)
        {
            if (_isCreating && _guildController.GuildState == GuildState.Normal)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildInfoPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(controller.GuildId);
                    SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildCreationPopup>();
                });
            }

            // Mirrors Init: settled states fill the form, and anything else keeps the indicator
            // on.
            if (_guildController.GuildState == GuildState.None || _guildController.GuildState == GuildState.Normal)
            {
                _loadingIndicator.SetActive(false);
                SetGuildValues();

                UpdateBadgePreview();
            }
            else
            {
                _loadingIndicator.SetActive(true);
            }
        }
        /// <summary>
        /// Commits the editor's picks to the main badge images. The original indices stay
        /// unchanged, so Reset still returns to the saved badge.
        /// </summary>
        public void OnBadgeDoneClick()
        {
            _badgeEditor.SetActive(false);
            _badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[_selectedColorIcon];
            _badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[_selectedBadgeIcon];
            _badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[_selectedStyleIcon];
        }
        /// <summary>
        /// With the badge editor open, Close only closes the editor and reverts the picks to the
        /// originals. With the editor closed, Close closes the whole popup.
        /// </summary>
        public void OnCloseClicked()
        {
            if (_badgeEditor.activeInHierarchy)
            {
                _badgeEditor.SetActive(false);
                _selectedStyleIcon = _originalStyleIcon;
                _selectedBadgeIcon = _originalBadgeIcon;
                _selectedColorIcon = _originalColorIcon;
                _badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[_selectedColorIcon];
                _badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[_selectedBadgeIcon];
                _badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[_selectedStyleIcon];
            }
            else
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildCreationPopup>();
            }
        }

        private void Clear()
        {
            ClearBadgeItems();
        }

        /// <summary>
        /// Destroys the generated badge items and removes the event handlers. The null check covers
        /// a popup destroyed before Init ever ran.
        /// </summary>
        public void OnDestroy()
        {
            Clear();
            if (_guildController == null)
                return;
            _guildController.GuildStateChanged -= OnGuildStateChanged;
            _guildController.GuildCommandExecuted -= OnGuildCommandExecuted;
        }
    }
}
