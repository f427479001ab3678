/*
 * Drives a tabbed popup for browsing the player's characters and acting on the selected one:
 * stats, skills, feeding XP items to level up, equipping and removing memories, evolving with
 * materials, and scrapping duplicates. OnOpen subscribes to four model loads, and a coroutine
 * waits until all four have arrived. It then builds the roster, which selects the first character,
 * and opens the stats tab. Selecting a character or switching tab funnels into
 * UpdateTabVisualization, and commands refresh the affected tab afterwards. Spawned widgets are
 * tracked in lists so each rebuild first destroys the previous set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Core;
using Pegasus.Model.Character;
using Pegasus.Model;
using System.Collections.Generic;
using Pegasus.UX.CharacterRoster;
using System;
using UnityEngine.Events;
using System.Linq;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Utils;

namespace Pegasus.UX.Popup
{
    public class CharacterRosterPopup : QuareTor.Sdk.UX.Popup.PopupBase
    {
        /// <summary>
        /// One tab header's widgets, wired in the Inspector. TabId links the entry to a view, and
        /// UpdateTabStates and CheckTabStates match entries by that id rather than by array
        /// position.
        /// </summary>
        [System.Serializable]
        public class TabButton
        {
            public Tab TabId;
            [SerializeField] private TextMeshProUGUI _tabText;
            [SerializeField] private GameObject _frameHighlight;
            [SerializeField] private GameObject _noise;

            [SerializeField] private Image _tabIcon;
            [SerializeField] private GameObject _tabIconHighlight;

            [SerializeField] private GameObject _lockedContainer;
            [SerializeField] private GameObject _unlockedContainer;

            /// <summary>
            /// True turns on the frame and icon highlights and hides the noise overlay; false does
            /// the opposite. The two colors are applied exactly as passed, with no choice made
            /// here.
            /// </summary>
            public void SetState(bool state, Color textColor, Color iconColor)
            {
                _tabText.color = textColor;
                _frameHighlight.SetActive(state);
                _noise.SetActive(!state);

                _tabIcon.color = iconColor;
                _tabIconHighlight.SetActive(state);
            }

            /// <summary>
            /// True shows the locked container and hides the unlocked one, and false does the
            /// reverse, so exactly one of the two is active.
            /// </summary>
            public void SetLockedState(bool state)
            {
                _lockedContainer.SetActive(state);
                _unlockedContainer.SetActive(!state);
            }
        }

        /// <summary>
        /// OpenTab receives these as plain ints and casts them, so the numeric values are part of
        /// the contract with its callers.
        /// </summary>
        public enum Tab
        {
            MainStats = 0,
            Upgrade = 1,
            Memories = 2,
            Evolution = 3,
            Skills = 4
        }

        [Header("Tabs")]
        [SerializeField] private TabButton[] _tabs;
        [SerializeField] private Color _tabSelected;
        [SerializeField] private Color _tabNotSelected;
        [SerializeField] private Color _tabSelected_Text;
        [SerializeField] private Color _tabNotSelected_Text;
        
        [Header("Tab Roots")]
        [SerializeField] private GameObject _loadingViewRoot;
        [SerializeField] private GameObject _mainStatsViewRoot;
        [SerializeField] private GameObject _skillsViewRoot;
        [SerializeField] private GameObject _upgradeViewRoot;
        [SerializeField] private GameObject _memoryViewRoot;
        [SerializeField] private GameObject _evolutionViewRoot;

        /// <summary>
        /// Star objects in display order; UpdateRarityIcons turns on as many leading stars as the
        /// rarity value.
        /// </summary>
        [SerializeField] private List<GameObject> _rarityStars;

        [Header("Alignment")]
        [SerializeField] private List<GameObject> _alignmentIcons;
        [SerializeField] private TextMeshProUGUI _alignmentText;
        [SerializeField] private TextMeshProUGUI _classText;

        [Header("Upgrade")]
        [SerializeField] private TextMeshProUGUI _upgradeCostText;
        [SerializeField] private Button _upgradeButton;

        [Header("Evolve")]
        [SerializeField] private Button _evolveButton;
        [SerializeField] private TextMeshProUGUI _evolveButtonText;

        [Header("Memories")]
        [SerializeField] private GameObject _memoryItemPrefab;
        [SerializeField] private Transform _memoryInventoryContainer;

        [SerializeField] private GameObject _memoryInventoryRoot;

        /// <summary>
        /// Inventory polaroids spawned at runtime by UpdateMemoryInventory and destroyed by
        /// ClearMemories. These are separate from the fixed equipped-slot widgets below.
        /// </summary>
        private List<MemoryPolaroid> _memoryPolaroids = new List<MemoryPolaroid>();
        [SerializeField]
        private List<MemoryPolaroid> _memorySlots = new List<MemoryPolaroid>();

        /// <summary>
        /// Effect icons filled by UpdateMemoryEffects. At most two can receive an icon, because
        /// only two qualifying tag groups are taken.
        /// </summary>
        [SerializeField] private Image[] _effectTags;

        [SerializeField] private GameObject _memorySlotPrefab;
        [SerializeField] private Transform _memorySlotsContainer;
        [SerializeField] private TextMeshProUGUI _memoryFlipButtonText;

        /// <summary>
        /// Panel used for memories already equipped on a character; the new-memory panel below is
        /// used for inventory memories.
        /// </summary>
        [SerializeField] private MemoryDetails _characterMemoryDetails;
        [SerializeField] private MemoryDetails _newMemoryDetails;
        /// <summary>
        /// Filter buttons indexed by slot type, with the last one standing for the unfiltered view.
        /// The active filter is shown by making its button non-interactable.
        /// </summary>
        [SerializeField] private Button[] _filterButtons;

        [Header("XP")]
        [SerializeField] private GameObject _xpItemPrefab;
        [SerializeField] private Transform _xpInventoryContainer;
        [SerializeField] private Transform _selectedXpItemsContainer;

        [SerializeField] private GameObject _evolutionSlotPrefab;
        [SerializeField] private Transform _evolutionSlotsContainer;
        [SerializeField] private Transform _evolutionRequirementContainer;
        [SerializeField] private TextMeshProUGUI _evolutionLevel;
        [SerializeField] private TextMeshProUGUI _evolutionSkillLevel;

        [Header("Currency Labels")]
        [SerializeField] private TextMeshProUGUI _gachaCurrencyA;
        [SerializeField] private TextMeshProUGUI _gachaCurrencyB;
        [SerializeField] private TextMeshProUGUI _gachaCurrencyC;
        [SerializeField] private TextMeshProUGUI _gachaCurrencyD;

        [SerializeField] private TextMeshProUGUI _currencyGold;
        [SerializeField] private TextMeshProUGUI _currencyCash;

        [Header("Stats")]
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private TextMeshProUGUI _powerLevelText;
        [SerializeField] private TextMeshProUGUI _statHPText;
        [SerializeField] private TextMeshProUGUI _statATKText;
        [SerializeField] private TextMeshProUGUI _statDEFText;
        [SerializeField] private TextMeshProUGUI _statSPDText;
        [SerializeField] private TextMeshProUGUI _statSATKText;
        [SerializeField] private TextMeshProUGUI _statSDEFText;
        [SerializeField] private TextMeshProUGUI _statCRITText;
        [SerializeField] private TextMeshProUGUI _statHPBonusText;
        [SerializeField] private TextMeshProUGUI _statATKBonusText;
        [SerializeField] private TextMeshProUGUI _statDEFBonusText;
        [SerializeField] private TextMeshProUGUI _statSPDBonusText;
        [SerializeField] private TextMeshProUGUI _statSATKBonusText;
        [SerializeField] private TextMeshProUGUI _statSDEFBonusText;
        [SerializeField] private TextMeshProUGUI _statCRITBonusText;
        [SerializeField] private ValueBar _xpBar;
        [SerializeField] private TextMeshProUGUI _maxXPText;

        [SerializeField] private GameObject _statsUpArrow;
        [SerializeField] private GameObject _statsDownArrow;
        [SerializeField] private ScrollRect _statsScrollRect;

        [Header("Character description")]
        [SerializeField] private TextMeshProUGUI _characterQuoteText;
        [SerializeField] private TextMeshProUGUI _characterDescriptionText;

        [Header("Skills")]
        [SerializeField] private TextMeshProUGUI _skillInfoTitle;
        [SerializeField] private TextMeshProUGUI _skillInfoBody;
        [SerializeField] private TextMeshProUGUI[] _skillInfoButtonTexts;
        [SerializeField] private GameObject _leaderSkillLockedContainer;
        [SerializeField] private TextMeshProUGUI _leaderSkillUnlockedAt;

        [Header("Other")]
        [SerializeField] private TextMeshProUGUI _tabTitleText;
        [SerializeField] private Color _canAffordText;
        [SerializeField] private Color _cantAffordText;

        [SerializeField] private Button _scrapButton;
        [SerializeField] private TextMeshProUGUI _scrapButtonText;

        [SerializeField] private GameObject _characterIconPrefab;
        [SerializeField] private Transform _rosterContainer;
        [SerializeField] private Transform _characterVisualRoot;

        [SerializeField] private CharacterRotator _characterRotator;

        /// <summary>
        /// Parallel lists: a body type's index in _bodyTypeNames selects the scale at the same
        /// index in _bodyTypeScales, so both lists must keep the same order and length.
        /// </summary>
        [SerializeField] private List<string> _bodyTypeNames;
        [SerializeField] private List<float> _bodyTypeScales;

        /// <summary>
        /// Roster icons in the same order as _characterRoster, so index 0 here is the first sorted
        /// character.
        /// </summary>
        private List<Pegasus.UX.CharacterRoster.CharacterRosterItem> _characterRosterItems = new List<Pegasus.UX.CharacterRoster.CharacterRosterItem>();

        /// <summary>
        /// An XP item widget lives in exactly one of these two lists at a time.
        /// InventoryXpItemSelected moves it between them and reparents it to the matching
        /// container.
        /// </summary>
        private List<XpInventoryItem> _xpInventoryItems = new List<XpInventoryItem>();
        private List<XpInventoryItem> _selectedXpItems = new List<XpInventoryItem>();

        /// <summary>
        /// Holds spawned evolution widgets so that ClearEvolutionItems can destroy them on the next
        /// rebuild.
        /// </summary>
        private List<EvolutionMaterialItem> _evolutionInventory = new List<EvolutionMaterialItem>();
        private List<EvolutionMaterialItem> _evolutionRequirements = new List<EvolutionMaterialItem>();

        /// <summary>
        /// The tab currently shown; UpdateTabVisualization redraws only this one.
        /// </summary>
        private Tab _currentTab;
        /// <summary>
        /// Set by CharacterSelected. Nearly every update method reads it, so a character must be
        /// selected before any tab is drawn.
        /// </summary>
        private CharacterModel _selectedCharacter;
        private CharacterInventoryModel _characterInventory;
        private MemoryInventoryModel _memoryInventory;
        private XpItemInventoryModel _xpInventory;
        private EvolutionMaterialContainerModel _evolutionMaterials;
        private List<CharacterModel> _characterRoster;
        private PegasusModel _primaryModel;

        /// <summary>
        /// Running cash total for the XP items currently selected. It rises and falls per item in
        /// InventoryXpItemSelected and is reset to zero when the upgrade tab is rebuilt below max
        /// level.
        /// </summary>
        private int _upgradeCost;

        /// <summary>
        /// Whole-number format; for example, 12.6 displays as 13.
        /// </summary>
        private const string STAT_FORMAT = "0";
        /// <summary>
        /// One-decimal format used for bonuses and crit chance; for example, 7.26 displays as 7.3.
        /// </summary>
        private const string STAT_FORMAT_ONE_DECIMAL = "0.0";

        private bool _showFront;

        /// <summary>
        /// Sign prefixes for bonus labels. Negative bonuses are formatted from their absolute
        /// value, so the minus sign comes only from here.
        /// </summary>
        private const string PLUS = "+";
        private const string MINUS = "-";

        public override void OnOpen()
        {
            base.OnOpen();

            // When the popup base raises Destroyed, OnDestroyed destroys the spawned roster and
            // memory widgets.
            Destroyed += OnDestroyed;
            _loadingViewRoot.SetActive(true);
            // Reset to the front side on every open; OnShowMemoryDetailsClicked flips it.
            _showFront = true;
            
            _primaryModel = GameManager.Instance.PegasusModel;

            // Each subscription hands its model to a callback that may run later. The callbacks
            // only store the model, and WaitForModels waits until all four fields are non-null.
            GameManager.Instance.SubscribeToModelLoading<CharacterInventoryModel>(_primaryModel.CharacterInventoryDynamic, CharacterInventoryLoaded);
            GameManager.Instance.SubscribeToModelLoading<MemoryInventoryModel>(_primaryModel.MemoryInventoryDynamic, MemoryInventoryLoaded);
            GameManager.Instance.SubscribeToModelLoading<XpItemInventoryModel>(_primaryModel.XpItemInventoryDynamic, XpInventoryLoaded);
            GameManager.Instance.SubscribeToModelLoading<EvolutionMaterialContainerModel>(_primaryModel.EvolutionMaterialsDynamic, EvolutionMaterialsLoaded);

            // The loading view stays up until this coroutine has the four models and opens the
            // first tab.
            StartCoroutine(WaitForModels());

            // Keeps the currency labels live while the popup is open. OnClose removes this same
            // handler.
            GameManager.Instance.PegasusModel.Cashier.OnCurrencyChange += Cashier_OnCurrencyChange;
        }

        /// <summary>
        /// Ignores the amount and currency type it receives and redraws every currency label from
        /// the cashier.
        /// </summary>
        private void Cashier_OnCurrencyChange(int amount, CurrencyType currencyType)
        {
            UpdateCurrencies();
        }

        /// <summary>
        /// Each label is the localized currency name, a space, then the cashier's current amount of
        /// that currency.
        /// </summary>
        private void UpdateCurrencies()
        {
            var cashier = GameManager.Instance.PegasusModel.Cashier;
            _gachaCurrencyA.text = Localization.Instance.GetCurrencyName(CurrencyType.GachaTokenA) + " " + cashier.GetCurrencyAmount(CurrencyType.GachaTokenA);
            _gachaCurrencyB.text = Localization.Instance.GetCurrencyName(CurrencyType.GachaTokenB) + " " + cashier.GetCurrencyAmount(CurrencyType.GachaTokenB);
            _gachaCurrencyC.text = Localization.Instance.GetCurrencyName(CurrencyType.GachaTokenC) + " " + cashier.GetCurrencyAmount(CurrencyType.GachaTokenC);
            _gachaCurrencyD.text = Localization.Instance.GetCurrencyName(CurrencyType.GachaTokenD) + " " + cashier.GetCurrencyAmount(CurrencyType.GachaTokenD);
            _currencyGold.text = Localization.Instance.GetCurrencyName(CurrencyType.Diamonds) + " " + cashier.GetCurrencyAmount(CurrencyType.Diamonds);
            _currencyCash.text = Localization.Instance.GetCurrencyName(CurrencyType.Cash) + " " + cashier.GetCurrencyAmount(CurrencyType.Cash);
        }

        /// <summary>
        /// The order matters here. Building the roster selects the first character, and that must
        /// happen before OpenTab draws a tab that reads _selectedCharacter.
        /// </summary>
        private System.Collections.IEnumerator WaitForModels()
        {
            // WaitUntil re-evaluates AllModelsLoaded once per frame.
            yield return new WaitUntil(AllModelsLoaded);
            Debug.Log("Model loaded!");

            _characterRoster = _characterInventory.Inventory;
            // Sorting uses the model type's own comparison, so both the display order and the
            // default first selection follow it.
            _characterRoster.Sort();
            UpdateRosterVisualisation();
            // Lock state depends on FTUE progress and is evaluated once per open, not on each tab
            // switch.
            CheckTabStates();
            OpenTab((int)Tab.MainStats);
        }

        /// <summary>
        /// True only after all four load callbacks have stored their model.
        /// </summary>
        private bool AllModelsLoaded()
        {
            return _memoryInventory != null && _characterInventory != null && _xpInventory != null && _evolutionMaterials != null;
        }

        private void EvolutionMaterialsLoaded(EvolutionMaterialContainerModel model)
        {
            _evolutionMaterials = model;
        }

        private void CharacterInventoryLoaded(CharacterInventoryModel model)
        {
            _characterInventory = model;
        }

        private void MemoryInventoryLoaded(MemoryInventoryModel model)
        {
            _memoryInventory = model;
        }

        private void XpInventoryLoaded(XpItemInventoryModel model)
        {
            _xpInventory = model;
        }

        /// <summary>
        /// Memories and Evolution headers show as locked until FTUEManager reports completion.
        /// Headers for all other tabs are left untouched.
        /// </summary>
        private void CheckTabStates()
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                switch (_tabs[i].TabId)
                {
                    case Tab.Memories:
                        _tabs[i].SetLockedState(!FTUEManager.Instance.IsFTUEComplete());
                        break;
                    case Tab.Evolution:
                        _tabs[i].SetLockedState(!FTUEManager.Instance.IsFTUEComplete());
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Hides every view root, including the loading view, then shows the one for the requested
        /// tab and sets its localized title. A value outside the enum leaves all roots hidden and
        /// the title unchanged.
        /// </summary>
        public void OpenTab(int tab)
        {
            _currentTab = (Tab)tab;
            _mainStatsViewRoot.SetActive(false);
            _skillsViewRoot.SetActive(false);
            _memoryViewRoot.SetActive(false);
            _upgradeViewRoot.SetActive(false);
            _loadingViewRoot.SetActive(false);
            _evolutionViewRoot.SetActive(false);
            switch (_currentTab)
            {
                case Tab.MainStats:
                    _mainStatsViewRoot.SetActive(true);
                    _tabTitleText.text = Localization.Instance.GetText("LOC_ROSTER_TABS_STATS");
                    break;
                case Tab.Upgrade:
                    _upgradeViewRoot.SetActive(true);
                    _tabTitleText.text = Localization.Instance.GetText("LOC_ROSTER_TABS_UPGRADE");
                    break;
                case Tab.Memories:
                    _memoryViewRoot.SetActive(true);
                    _tabTitleText.text = Localization.Instance.GetText("LOC_ROSTER_TABS_MEMORIES");
                    break;
                case Tab.Evolution:
                    _evolutionViewRoot.SetActive(true);
                    _tabTitleText.text = Localization.Instance.GetText("LOC_ROSTER_TABS_EVOLVE");
                    break;
                case Tab.Skills:
                    _skillsViewRoot.SetActive(true);
                    _tabTitleText.text = Localization.Instance.GetText("LOC_ROSTER_TABS_SKILLS");
                    break;
                default:
                    break;
            }

            // Headers are restyled before the content is redrawn. The redraw needs a selected
            // character.
            UpdateTabStates();
            UpdateTabVisualization();
        }

        /// <summary>
        /// Overwritten every frame by Update, so any value assigned elsewhere does not last.
        /// </summary>
        public Vector2 _scrollPosition;

        /// <summary>
        /// ScrollRect's normalized y is 1 at the top and 0 at the bottom. At the bottom only the up
        /// arrow shows, at the top only the down arrow shows, and anywhere in between both show;
        /// for example, y = 0.4 shows both. Nothing happens when no scroll view is assigned.
        /// </summary>
        private void Update()
        {
            if (_statsScrollRect != null)
            {
                _scrollPosition = _statsScrollRect.normalizedPosition;
                if (_scrollPosition.y <= 0)
                {
                    UXHelpers.GameObjectSetActive(_statsDownArrow, false);
                    UXHelpers.GameObjectSetActive(_statsUpArrow.gameObject, true);
                }
                else if (_scrollPosition.y >= 1)
                {
                    UXHelpers.GameObjectSetActive(_statsUpArrow.gameObject, false);
                    UXHelpers.GameObjectSetActive(_statsDownArrow, true);
                }
                else
                {
                    UXHelpers.GameObjectSetActive(_statsUpArrow.gameObject, true);
                    UXHelpers.GameObjectSetActive(_statsDownArrow.gameObject, true);
                }
            }
        }

        /// <summary>
        /// Callback from roster icons. It looks up the model by reference id and marks only the
        /// given icon as selected. It then redraws the current tab for the new character, removes
        /// the previous 3D model and starts loading the new one.
        /// </summary>
        private void CharacterSelected(long refId, CharacterRosterItem item)
        {
            _selectedCharacter = _characterInventory.GetItemByModelRef(refId);
            Debug.Log("Character selected! Id:" + refId);

            for (int i = 0; i < _characterRosterItems.Count; i++)
            {
                _characterRosterItems[i].SetSelected(_characterRosterItems[i] == item);
            }
            UpdateTabVisualization();

            // Every child of the visual root is destroyed, so only the newly loaded model ends up
            // parented there.
            foreach (Transform item2 in _characterVisualRoot)
            {
                Destroy(item2.gameObject);
            }

            StartCoroutine(LoadCharacter(_selectedCharacter.Id));
        }

        /// <summary>
        /// Id of the most recent load request. LoadCharacter compares against it so that a load
        /// finishing after another selection is discarded instead of shown.
        /// </summary>
        string lastSelectedCharacterId;

        /// <summary>
        /// Polls once per frame until the loader callback delivers the prefab. It then instantiates
        /// the prefab under the visual root only if no newer selection has started. For example,
        /// picking A and then B quickly makes A's completed load skip instantiation, because
        /// lastSelectedCharacterId now holds B's id.
        /// </summary>
        System.Collections.IEnumerator LoadCharacter(string characterId)
        {

            lastSelectedCharacterId = characterId;
            bool loaded = false;
            GameObject prefab = null;
            CharacterLoader.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(characterId), delegate (GameObject go)
            {
                prefab = go;
                loaded = true;
            });

            while(!loaded)
            {
                yield return null;
            }
            if(lastSelectedCharacterId == characterId)
            {
                GameObject characterObj = Instantiate(prefab);
                float scale = 1;
                // The body type comes from the instance's animation metadata. If that name is not
                // in _bodyTypeNames, FindIndex returns -1 and the scale stays 1. If it matches the
                // second name, the second entry of _bodyTypeScales is used.
                int visualizerScaleIndex = _bodyTypeNames.FindIndex(item => item == characterObj.GetComponent<CharacterAnimation>().Metadata.Bodytype);
                if (visualizerScaleIndex >= 0)
                {
                    scale = _bodyTypeScales[visualizerScaleIndex];
                }
                // Parented with its world position kept, then the local position and rotation are
                // reset so the model sits at the root's origin, and the body-type scale is applied
                // uniformly.
                characterObj.transform.SetParent(_characterVisualRoot, true);
                characterObj.transform.localPosition = Vector3.zero;
                characterObj.transform.localRotation = Quaternion.identity;
                characterObj.transform.localScale = Vector3.one * scale;
                CharacterAnimation animation = characterObj.GetComponent<CharacterAnimation>();
                if (animation != null)
                {
                    animation.IsCombat = true;
                }
                // Resets the rotator so the new model starts from its default rotation rather than
                // the previous model's.
                _characterRotator.ResetRotation();
            }

        }

        /// <summary>
        /// Recomputes the character's stats first so that every label below reads fresh values.
        /// Base labels show FinalValue, while bonus labels are derived from the memory stat list
        /// against the stat's Value.
        /// </summary>
        private void UpdateMainStats()
        {
            _selectedCharacter.UpdateStats(GameManager.Instance.Pipeline.ContentManager);
            StatList memoryStats = _selectedCharacter.MemoryContainer.GetMemoryStats(GameManager.Instance.Pipeline.ContentManager);

            // The CharacterClass stat holds the alignment id. It drives both the alignment text
            // and, through UpdateAlignmentIcon, which icon is lit.
            int alignmentID = (int)_selectedCharacter.StatsModel.Stats.CharacterClass.FinalValue;
            _alignmentText.text = Localization.Instance.GetCharacterAlignment(alignmentID);
            var characterTypeId = (int)_selectedCharacter.StatsModel.Stats.CharacterType.FinalValue;

            // CharacterType is treated as one-based: a type of 3 reads element 2 of
            // CharacterClassList, whose Id then selects the localized class name.
            var alignmentData = GameManager.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.CharacterClassList>("BinaryGed/CharacterClassList")[characterTypeId - 1];

            _classText.text = Localization.Instance.GetCharacterClass(alignmentData.Id);

            _statATKText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.Attack].FinalValue).ToString(STAT_FORMAT);
            _statATKBonusText.text = GetBonusForStat(memoryStats, StatName.Attack);

            _statHPText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.MaxHealth].FinalValue).ToString(STAT_FORMAT);
            _statHPBonusText.text = GetBonusForStat(memoryStats, StatName.MaxHealth);

            _statDEFText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.Defence].FinalValue).ToString(STAT_FORMAT);
            _statDEFBonusText.text = GetBonusForStat(memoryStats, StatName.Defence);

            _statSPDText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.Speed].FinalValue).ToString(STAT_FORMAT);
            _statSPDBonusText.text = GetBonusForStat(memoryStats, StatName.Speed);

            _statSATKText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.MentalDamageModifier].FinalValue).ToString(STAT_FORMAT);
            _statSATKBonusText.text = GetBonusForStat(memoryStats, StatName.MentalDamageModifier);

            _statSDEFText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.MentalDefence].FinalValue).ToString(STAT_FORMAT);
            _statSDEFBonusText.text = GetBonusForStat(memoryStats, StatName.MentalDefence);

            // Crit chance is shown with one decimal and a percent sign, for example 12.5%.
            _statCRITText.text = ((float)_selectedCharacter.StatsModel.Stats[StatName.CriticalChance].FinalValue).ToString(STAT_FORMAT_ONE_DECIMAL) + "%";
            string critBonus = GetBonusForStat(memoryStats, StatName.CriticalChance);
            // The percent sign is only appended when there is a bonus, so an empty bonus stays
            // empty. When there is no bonus, this label is cleared.
            if (!string.IsNullOrEmpty(critBonus))
            {
                _statCRITBonusText.text = critBonus + "%";
            }
            else
            {
                _statCRITBonusText.text = string.Empty;
            }

            UpdateXpBar();

            // Scrap is enabled only when the inventory reports a duplicate for this character's id
            // and rarity, with its reference id also passed; OnClickScrap repeats this check.
            _scrapButton.interactable = _characterInventory.HasDuplicate(_selectedCharacter.Id, _selectedCharacter.Progression.Rarity, _selectedCharacter.RefId);
            _scrapButtonText.text = Localization.Instance.GetText("LOC_UI_ROSTER_BUTTON_SCRAP");

            UpdateRarityIcons();
            UpdateAlignmentIcon(alignmentID);

            // Shown as current over max level, for example 20/40.
            _levelText.text = _selectedCharacter.Progression.Level + "/" + _selectedCharacter.Progression.GetMaxLevel(GameManager.Instance.Pipeline.ContentManager);
            // The {0:0} format rounds the power rating to a whole number.
            _powerLevelText.text = string.Format("{0:0}", (float)_selectedCharacter.GetPowerRating(GameManager.Instance.Pipeline.ContentManager));
        }

        /// <summary>
        /// At max level the bar is full and the max label shows. Otherwise the bar fills by the
        /// fraction of XP earned toward the current level; for example, 30 of 120 required sets
        /// 0.25.
        /// </summary>
        private void UpdateXpBar()
        {
            if (_selectedCharacter.Progression.IsAtMaxLevel(GameManager.Instance.Pipeline.ContentManager))
            {
                _maxXPText.gameObject.SetActive(true);
                _xpBar.SetupValue(1);
            }
            else
            {
                _maxXPText.gameObject.SetActive(false);
                _xpBar.SetupValue((float)_selectedCharacter.Progression.CurrentLevelXP / (float)_selectedCharacter.Progression.XpRequiredForLevel(_selectedCharacter.Progression.Level, _selectedCharacter.Progression.Rarity, GameManager.Instance.Pipeline.ContentManager));
            }
        }

        /// <summary>
        /// Returns a signed one-decimal string, or an empty string for exactly zero so the label
        /// appears blank. For example, a bonus of 15 returns +15.0 and a bonus of -2.5 returns
        /// -2.5.
        /// </summary>
        private string GetBonusForStat(StatList stats, StatName stat)
        {
            // Multiplier entries are scaled by the stat's Value, not its FinalValue.
            float bonus = GetMemoryModifiersForStat(stats, stat, (float)_selectedCharacter.StatsModel.Stats[stat].Value);

            if (bonus > 0)
            {
                return PLUS + bonus.ToString(STAT_FORMAT_ONE_DECIMAL);
            }
            else if (bonus < 0)
            {
                return MINUS + Mathf.Abs(bonus).ToString(STAT_FORMAT_ONE_DECIMAL);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sums every memory entry for the requested stat. Flat fields add their value directly,
        /// and multipliers add originalValue times the multiplier. With originalValue 100, a Bonus
        /// of 5 and a Multiplier of 0.1, the result is 5 + 10 = 15. Entries for other stats or
        /// other fields are ignored, and an empty list gives 0.
        /// </summary>
        private float GetMemoryModifiersForStat(StatList stats, StatName stat, float originalValue)
        {
            float result = 0;
            for (int i = 0; i < stats.Entries.Count; i++)
            {
                if (stats.Entries[i].Name == stat)
                {
                    switch (stats.Entries[i].Field)
                    {
                        case StatField.FinalValue:
                        case StatField.Value:
                        case StatField.Bonus:
                            result += (float)stats.Entries[i].Value;
                            break;
                        case StatField.Multiplier:
                            result += originalValue * (float)stats.Entries[i].Value;
                            break;
                        default:
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Activates only the icon at alignmentID minus one and deactivates the rest. An id of 2
        /// shows the second icon, while an id of 0 or one past the list's count leaves none active.
        /// </summary>
        private void UpdateAlignmentIcon(int alignmentID)
        {
            for (int i = 0; i < _alignmentIcons.Count; i++)
            {
                if (i == alignmentID - 1)
                {
                    _alignmentIcons[i].SetActive(true);
                }
                else
                {
                    _alignmentIcons[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Turns on the first rarity-many stars and turns off the rest. With rarity 3 and five
        /// stars, stars 0 to 2 are on and 3 to 4 are off. A rarity above the star count lights them
        /// all.
        /// </summary>
        private void UpdateRarityIcons()
        {
            int rarityToShow = _selectedCharacter.Progression.Rarity;
            for (int i = 0; i < _rarityStars.Count; i++)
            {
                if (rarityToShow != 0)
                {
                    _rarityStars[i].SetActive(true);
                    rarityToShow--;
                }
                else
                {
                    _rarityStars[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Redraws only the current tab's content, then the shared name and currency labels. Any
        /// other tab is redrawn afresh when it is opened later.
        /// </summary>
        private void UpdateTabVisualization()
        {
            switch (_currentTab)
            {
                case Tab.MainStats:
                    UpdateMainStats();
                    break;
                case Tab.Upgrade:
                    UpdateUpgradeTab();
                    break;
                case Tab.Memories:
                    UpdateMemoryTab();
                    break;
                case Tab.Evolution:
                    UpdateEvolutionTab();
                    break;
                case Tab.Skills:
                    UpdateSkillsTab();
                    break;
                default:
                    break;
            }

            // The name is looked up by the visual id derived from the character id, the same id
            // used to load the model.
            _nameText.text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(_selectedCharacter.Id));
            UpdateCurrencies();
        }

        /// <summary>
        /// Only headers whose TabId equals the current tab receive the selected state; all others
        /// receive the unselected state and colors.
        /// </summary>
        private void UpdateTabStates()
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                if (_tabs[i].TabId != _currentTab)
                {
                    _tabs[i].SetState(false, _tabNotSelected, _tabNotSelected_Text);
                }
                else
                {
                    _tabs[i].SetState(true, _tabSelected, _tabSelected_Text);
                }
            }
        }

        /// <summary>
        /// Lays out the skill buttons with index 0 reserved for the leader skill; the other skills
        /// fill indexes 1 upward in data order. For example, skills [x_leader, y, z] give button 0
        /// x_leader, button 1 y and button 2 z. Without a leader skill, button 0 stays N/A and
        /// disabled. The button array needs one more entry than the number of non-leader skills.
        /// </summary>
        public void UpdateSkillsTab()
        {
            Characters selectedCharacterData = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _selectedCharacter.Id);
            string[] skills = selectedCharacterData.GetSkills();

            string leaderSkillId = null;
            // Only the first skill whose id passes IsLeaderSkill is treated as the leader skill.
            for (int i = 0; i < skills.Length; i++)
            {
                if (IsLeaderSkill(skills[i]))
                {
                    leaderSkillId = skills[i];
                    break;
                }
            }

            // Every button starts as N/A and non-interactable, so slots left without a skill stay
            // disabled after a character with fewer skills is shown.
            for (int i = 0; i < _skillInfoButtonTexts.Length; i++)
            {
                _skillInfoButtonTexts[i].text = "N/A";
                ButtonAnalytics buttonAnalytics = _skillInfoButtonTexts[i].GetComponentInParent<ButtonAnalytics>();
                if (buttonAnalytics != null)
                {
                    buttonAnalytics.interactable = false;
                }
            }

            if (!string.IsNullOrEmpty(leaderSkillId))
            {
                _skillInfoButtonTexts[0].text = Localization.Instance.GetSkillName(leaderSkillId);
                ButtonAnalytics buttonAnalytics = _skillInfoButtonTexts[0].GetComponentInParent<ButtonAnalytics>();
                if (buttonAnalytics != null)
                {
                    buttonAnalytics.interactable = true;
                }
            }

            int index = 1;
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i] != leaderSkillId)
                {
                    _skillInfoButtonTexts[index].text = Localization.Instance.GetSkillName(skills[i]);
                    ButtonAnalytics buttonAnalytics = _skillInfoButtonTexts[index].GetComponentInParent<ButtonAnalytics>();
                    if (buttonAnalytics != null)
                    {
                        buttonAnalytics.interactable = true;
                    }
                    index++;
                }
            }

            // The info panel opens on the leader skill when there is one, otherwise on the first
            // regular skill.
            if (!string.IsNullOrEmpty(leaderSkillId))
            {
                UpdateSkillInfo(0);
            }
            else
            {
                UpdateSkillInfo(1);
            }
        }

        /// <summary>
        /// Maps a button index back to a skill id by the same rule UpdateSkillsTab uses, so each
        /// button matches its description. Index 0 is the leader skill, and index n is the n-th
        /// non-leader skill in data order. With skills [a, b_leader, c], index 2 resolves to c.
        /// </summary>
        public void UpdateSkillInfo(int skillIndex)
        {
            Characters selectedCharacterData = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _selectedCharacter.Id);
            string[] skills = selectedCharacterData.GetSkills();

            string leaderSkillId = null;
            for (int i = 0; i < skills.Length; i++)
            {
                if (IsLeaderSkill(skills[i]))
                {
                    leaderSkillId = skills[i];
                    break;
                }
            }

            string skillIdToShow = null;
            if (skillIndex == 0)
            {
                skillIdToShow = leaderSkillId;

                // The locked overlay and unlock-level text are updated only when the leader
                // feature has a nonzero unlock level; otherwise they keep their previous state.
                int levelRequiredForLeaderSkills = PlayerLevelFeatures.GetLevelForLevelupFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.LeaderSkills);
                if (levelRequiredForLeaderSkills != 0)
                {
                    _leaderSkillLockedContainer.SetActive(!PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.LeaderSkills, GameManager.Instance.PegasusModel.Player.Level));
                    _leaderSkillUnlockedAt.text = levelRequiredForLeaderSkills.ToString();
                }
            }
            else
            {
                // Counts non-leader skills from 1 to match the button numbering. If skillIndex
                // exceeds their count, skillIdToShow stays null.
                int realSkillIndex = 1;
                for (int i = 0; i < skills.Length; i++)
                {
                    if (skills[i] != leaderSkillId)
                    {
                        if (realSkillIndex == skillIndex)
                        {
                            skillIdToShow = skills[i];
                            break;
                        }
                        realSkillIndex++;
                    }
                }
            }

            _skillInfoTitle.text = Localization.Instance.GetSkillName(skillIdToShow);
            _skillInfoBody.text = Localization.Instance.GetSkillDescription(skillIdToShow, GameManager.Instance.Pipeline.ContentManager);
        }

        /// <summary>
        /// Case-insensitive substring test, so an id containing Leader, LEADER or leader in any
        /// position counts.
        /// </summary>
        private bool IsLeaderSkill(string skillId)
        {
            return skillId.ToLowerInvariant().Contains("leader");
        }

        /// <summary>
        /// Refreshes the equipped slots, reopens the inventory with -1 (no slot filter), and
        /// recomputes the tag effect icons.
        /// </summary>
        public void UpdateMemoryTab()
        {
            UpdateChosenMemories();
            ShowMemoryRoster(-1);
            UpdateMemoryEffects();
        }

        /// <summary>
        /// Rebuilds the owned-material widgets and, below max rarity, the requirement widgets for
        /// the character's class and current rarity. It then fills the requirement texts and
        /// enables Evolve only when level, rarity and materials all allow it.
        /// </summary>
        private void UpdateEvolutionTab()
        {
            ClearEvolutionItems();

            for (int i = 0; i < _evolutionMaterials.Materials.Count; i++)
            {
                // Materials with an amount of zero are not listed.
                if (_evolutionMaterials.Materials[i].Amount > 0)
                {
                    GameObject obj = Instantiate(_evolutionSlotPrefab, _evolutionSlotsContainer);
                    EvolutionMaterialItem material = obj.GetComponent<EvolutionMaterialItem>();
                    material.Init(_evolutionMaterials.Materials[i].Id, _evolutionMaterials.Materials[i].Amount, _evolutionMaterials.Materials[i].Rarity);
                    _evolutionInventory.Add(material);
                }
            }

            Characters character = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _selectedCharacter.Id);

            // The requirement row is found by the character's content class id and current rarity,
            // the same lookup that HasRequiredEvolveItems performs.
            EvolutionAmounts evolutionAmount = GameManager.Instance.Pipeline.ContentManager.GetContent<EvolutionAmountsList>("BinaryGed/EvolutionAmountsList").Find(a => a.AlignmentId == character.ClassId && a.CharacterRarity == _selectedCharacter.Progression.Rarity);

            if (!_selectedCharacter.Progression.IsAtMaxRarity())
            {
                // Requirements have four fixed positions; positions with an empty item id are
                // unused and skipped.
                for (int i = 0; i < 4; i++)
                {
                    if (!string.IsNullOrEmpty(GetEvolveItemId(evolutionAmount, i)))
                    {
                        GameObject obj = Instantiate(_evolutionSlotPrefab, _evolutionRequirementContainer);
                        EvolutionMaterialItem material = obj.GetComponent<EvolutionMaterialItem>();
                        material.Init(GetEvolveItemId(evolutionAmount, i), GetEvolveItemAmount(evolutionAmount, i), GetEvolveItemRarity(evolutionAmount, i));
                        _evolutionInventory.Add(material);
                    }
                }
            }

            int currentLevel = _selectedCharacter.Progression.Level;
            int requiredLevel = _selectedCharacter.Progression.GetMaxLevel(GameManager.Instance.Pipeline.ContentManager);
            _evolutionLevel.text = Localization.Instance.GetText("LOC_UI_EVOLUTION_LEVEL_REQUIREMENT{current}{required}", currentLevel, requiredLevel);
            _evolutionSkillLevel.text = Localization.Instance.GetText("LOC_UI_EVOLUTION_SKILL_LEVEL_REQUIREMENT{current}{required}", 5, 5);

            // Disabled by default. It is enabled only at max level, below max rarity and with
            // every required material owned; OnClickEvolve rechecks the same three conditions.
            _evolveButton.interactable = false;
            _evolveButtonText.text = Localization.Instance.GetText("LOC_UI_EVOLVE");
            if (_selectedCharacter.Progression.IsAtMaxLevel(GameManager.Instance.Pipeline.ContentManager) &&
                    !_selectedCharacter.Progression.IsAtMaxRarity() &&
                    HasRequiredEvolveItems(character.ClassId, _selectedCharacter.Progression.Rarity))
            {
                _evolveButton.interactable = true;
            }
        }

        /// <summary>
        /// These four wrappers forward to EvolveCharacterCommand's static accessors, so requirement
        /// slots are read through one shared set of helpers.
        /// </summary>
        private string GetEvolveItemId(EvolutionAmounts evolutionAmount, int index)
        {
            return EvolveCharacterCommand.GetEvolveItemId(evolutionAmount, index);
        }

        private int GetEvolveItemAlignment(EvolutionAmounts evolutionAmount, int index)
        {
            return EvolveCharacterCommand.GetEvolveItemAlignment(evolutionAmount, index);
        }

        private int GetEvolveItemRarity(EvolutionAmounts evolutionAmount, int index)
        {
            return EvolveCharacterCommand.GetEvolveItemRarity(evolutionAmount, index);
        }

        private int GetEvolveItemAmount(EvolutionAmounts evolutionAmount, int index)
        {
            return EvolveCharacterCommand.GetEvolveItemAmount(evolutionAmount, index);
        }

        /// <summary>
        /// Returns false at the first used slot whose owned amount, matched by item id, alignment
        /// and rarity, is below the required amount. Returns true when every used slot is covered
        /// or no slot is used. For example, needing 3 of an item while owning 2 returns false.
        /// </summary>
        private bool HasRequiredEvolveItems(int alignmentId, int rarity)
        {
            EvolutionAmounts evolutionAmount = GameManager.Instance.Pipeline.ContentManager.GetContent<EvolutionAmountsList>("BinaryGed/EvolutionAmountsList").Find(a => a.AlignmentId == alignmentId && a.CharacterRarity == rarity);

            for (int i = 0; i < 4; i++)
            {
                if (!string.IsNullOrEmpty(GetEvolveItemId(evolutionAmount, i)))
                {
                    if (_evolutionMaterials.GetAmount(GetEvolveItemId(evolutionAmount, i), GetEvolveItemAlignment(evolutionAmount, i), GetEvolveItemRarity(evolutionAmount, i)) < GetEvolveItemAmount(evolutionAmount, i))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Destroys the widgets from the previous build and empties both lists, so a rebuild does
        /// not stack duplicates.
        /// </summary>
        private void ClearEvolutionItems()
        {
            for (int i = _evolutionInventory.Count - 1; i >= 0; i--)
            {
                Destroy(_evolutionInventory[i].gameObject);
            }
            _evolutionInventory.Clear();

            for (int i = _evolutionRequirements.Count - 1; i >= 0; i--)
            {
                Destroy(_evolutionRequirements[i].gameObject);
            }
            _evolutionRequirements.Clear();
        }

        /// <summary>
        /// Rebuilds the XP item widgets from scratch, which also drops any current selection. At
        /// max level the cost label shows a max-level text; otherwise the cost restarts at zero. In
        /// both cases the upgrade button starts disabled until items are picked.
        /// </summary>
        private void UpdateUpgradeTab()
        {
            ClearXpInventory();

            // Both grids use the XP item prefab's size as their cell size.
            GridLayoutGroup containerLayout = _xpInventoryContainer.GetComponent<GridLayoutGroup>();
            containerLayout.cellSize = (_xpItemPrefab.transform as RectTransform).sizeDelta;

            GridLayoutGroup selectedLayout = _selectedXpItemsContainer.GetComponent<GridLayoutGroup>();
            selectedLayout.cellSize = (_xpItemPrefab.transform as RectTransform).sizeDelta;

            for (int i = 0; i < _xpInventory.Inventory.Count; i++)
            {
                GameObject obj = Instantiate(_xpItemPrefab, _xpInventoryContainer);
                XpInventoryItem xpItem = obj.GetComponent<XpInventoryItem>();
                xpItem.Init(_xpInventory.Inventory[i], InventoryXpItemSelected);
                _xpInventoryItems.Add(xpItem);
            }

            if (_selectedCharacter.Progression.IsAtMaxLevel(GameManager.Instance.Pipeline.ContentManager))
            {
                _upgradeCostText.text = Localization.Instance.GetText("LOC_MAX_LEVEL");
                _upgradeButton.interactable = false;
            }
            else
            {
                _upgradeCost = 0;
                _upgradeCostText.text = Localization.Instance.GetCurrencyName(CurrencyType.Cash) + " " + _upgradeCost;
                _upgradeCostText.color = _canAffordText;
                _upgradeButton.interactable = false;
            }
        }

        private void ClearXpInventory()
        {
            for (int i = _xpInventoryItems.Count - 1; i >= 0; i--)
            {
                Destroy(_xpInventoryItems[i].gameObject);
            }
            _xpInventoryItems.Clear();

            for (int i = _selectedXpItems.Count - 1; i >= 0; i--)
            {
                Destroy(_selectedXpItems[i].gameObject);
            }
            _selectedXpItems.Clear();
        }

        /// <summary>
        /// Toggles an item between the inventory and the selection. Selecting is refused at max
        /// level or when five items are already selected. The cost changes by the item's
        /// UpgradeCost from XpItemsList: picking items costing 100 and 250 gives 350, and
        /// deselecting the first leaves 250. The label uses the can't-afford color when the cashier
        /// cannot cover the total.
        /// </summary>
        private void InventoryXpItemSelected(XpInventoryItem item)
        {
            if (!item.Selected)
            {
                if (!_selectedCharacter.Progression.IsAtMaxLevel(GameManager.Instance.Pipeline.ContentManager))
                {
                    if (_selectedXpItems.Count < 5)
                    {
                        _xpInventoryItems.Remove(item);
                        _selectedXpItems.Add(item);
                        _upgradeCost += GameManager.Instance.Pipeline.ContentManager.GetContent<XpItemsList>("BinaryGed/XpItemsList").Find(a => a.Id == item.XpItemModel.Id).UpgradeCost;
                        _upgradeCostText.text = Localization.Instance.GetCurrencyName(CurrencyType.Cash) + " " + _upgradeCost;

                        bool canAfford = GameManager.Instance.PegasusModel.Cashier.CanAfford(CurrencyType.Cash, _upgradeCost);
                        _upgradeCostText.color = canAfford ? _canAffordText : _cantAffordText;

                        item.transform.SetParent(_selectedXpItemsContainer);
                        item.Selected = true;
                    }
                }
            }
            else
            {
                _selectedXpItems.Remove(item);
                _xpInventoryItems.Add(item);
                _upgradeCost -= GameManager.Instance.Pipeline.ContentManager.GetContent<XpItemsList>("BinaryGed/XpItemsList").Find(a => a.Id == item.XpItemModel.Id).UpgradeCost;
                _upgradeCostText.text = Localization.Instance.GetCurrencyName(CurrencyType.Cash) + " " + _upgradeCost;

                bool canAfford = GameManager.Instance.PegasusModel.Cashier.CanAfford(CurrencyType.Cash, _upgradeCost);
                _upgradeCostText.color = canAfford ? _canAffordText : _cantAffordText;

                item.transform.SetParent(_xpInventoryContainer);
                item.Selected = false;
            }

            // The button needs both affordability and at least one selected item. This check
            // passes the pipeline time to CanAfford, unlike the label color checks above.
            if (GameManager.Instance.PegasusModel.Cashier.CanAfford(CurrencyType.Cash, _upgradeCost, GameManager.Instance.Pipeline.Time) && _selectedXpItems.Count > 0)
            {
                _upgradeButton.interactable = true;
                // Waits until the end of the current frame, then asks the game manager to show any
                // pending FTUE step.
                StartCoroutine(WaitForAFrameAndCheckForFTUE());
            }
            else
            {
                _upgradeButton.interactable = false;
            }
        }

        private System.Collections.IEnumerator WaitForAFrameAndCheckForFTUE()
        {
            yield return new WaitForEndOfFrame();
            GameManager.Instance.CheckAndDisplayFTUE();
        }

        /// <summary>
        /// Does nothing without a selection, and shows a not-enough-currency notice when the cash
        /// total is unaffordable. Otherwise it runs the upgrade command with the selected items'
        /// reference ids. The level before the command is kept so the result popup can report
        /// levels gained; going from 10 to 13 reports 3.
        /// </summary>
        public void UpgradeCharacter()
        {
            if(_selectedXpItems.Count < 1)
            {
                return;
            }

            if(!_primaryModel.Cashier.CanAfford(CurrencyType.Cash, _upgradeCost))
            {
                PopupManager.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(Localization.Instance.GetText("LOC_FAILED"), Localization.Instance.GetText("LOC_NOT_ENOUGH_CURRENCY", CurrencyType.Cash, _upgradeCost, _primaryModel.Cashier.GetCurrencyAmount(CurrencyType.Cash)), Localization.Instance.GetText("LOC_OK"));
                });
                return;
            }

            List<long> itemIdsToUpgrade = new List<long>();
            for (int i = 0; i < _selectedXpItems.Count; i++)
            {
                itemIdsToUpgrade.Add(_selectedXpItems[i].XpItemModel.RefId);
            }

            int levelBefore = _selectedCharacter.Progression.Level;

            GameManager.Instance.Pipeline.ExecuteCommand(new UpgradeCharacterCommand(itemIdsToUpgrade, _selectedCharacter, _xpInventory, _primaryModel.Cashier));

            GameManager.Instance.UpdateTeamPowerToLeaderboard();

            // Rebuilding the tab discards the old item widgets and the selection. The roster icon
            // of the upgraded character is then refreshed.
            UpdateUpgradeTab();
            UpdateSelectedRosterItem();
            PopupManager.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (popup) =>
            {
                popup.Init(Localization.Instance.GetText("LOC_CHARACTER_UPGRADED"), Localization.Instance.GetText("LOC_LEVELS_AND_XP_AWARDED", (_selectedCharacter.Progression.Level - levelBefore), _selectedCharacter.Progression.CurrentLevelXP), Localization.Instance.GetText("LOC_OK"));
            });
        }

        /// <summary>
        /// Destroys existing icons, spawns one per roster entry in roster order, and selects the
        /// first. With an empty roster nothing is selected.
        /// </summary>
        public void UpdateRosterVisualisation()
        {
            ClearRoster();

            GridLayoutGroup layoutGroup = _rosterContainer.GetComponent<GridLayoutGroup>();
            layoutGroup.cellSize = (_characterIconPrefab.transform as RectTransform).sizeDelta;

            for (int i = 0; i < _characterRoster.Count; i++)
            {
                GameObject obj = Instantiate(_characterIconPrefab, _rosterContainer);
                CharacterRosterItem item = obj.GetComponent<CharacterRosterItem>();
                item.Init(_characterRoster[i], CharacterSelected, null, false, true);
                _characterRosterItems.Add(item);
            }

            if (_characterRoster.Count > 0)
            {
                CharacterSelected(_characterRoster[0].RefId, _characterRosterItems[0]);
            }
        }

        /// <summary>
        /// Refreshes only the first icon whose character reference id matches the selected
        /// character.
        /// </summary>
        private void UpdateSelectedRosterItem()
        {
            for (int i = 0; i < _characterRosterItems.Count; i++)
            {
                if (_characterRosterItems[i].Character.RefId == _selectedCharacter.RefId)
                {
                    _characterRosterItems[i].UpdateVisualization();
                    return;
                }
            }
        }

        /// <summary>
        /// Destroys the current polaroids and spawns new ones, either for every memory in the
        /// inventory or only for those in the given slot. A negative slot means no filter and marks
        /// the last filter button as active; otherwise the button at the slot's index is marked.
        /// For example, slot 2 lists only memories whose Slot is 2.
        /// </summary>
        private void UpdateMemoryInventory(MemorySlotType slotType)
        {
            ClearMemories();
            _memoryInventoryRoot.gameObject.SetActive(true);
            List<MemoryModel> memories = new List<MemoryModel>() ;
            if ((int)slotType < 0)  // Less than 0 is none
            {
                memories = new List<MemoryModel>(_memoryInventory.Inventory);
                ChangeFilterHighlightColor(_filterButtons.Length - 1);
            }
            else
            {
                memories = new List<MemoryModel>(_memoryInventory.Inventory).FindAll(memory => memory.Slot == slotType);
                ChangeFilterHighlightColor((int)slotType);
            }
            for (int i = 0; i < memories.Count; i++)
            {
                GameObject obj = Instantiate(_memoryItemPrefab, _memoryInventoryContainer);
                MemoryPolaroid memory = obj.GetComponent<MemoryPolaroid>();
                // Inventory polaroids receive no character, and selecting one goes to
                // InventoryMemorySelected.
                memory.Init(memories[i], null, null, InventoryMemorySelected);
                _memoryPolaroids.Add(memory);
            }
        }

        /// <summary>
        /// Disables the button at index and enables all others, so the active filter cannot be
        /// clicked again. An index outside the array enables every button.
        /// </summary>
        private void ChangeFilterHighlightColor(int index)
        {
            for (int i = 0; i < _filterButtons.Length; i++)
            {
                _filterButtons[i].interactable = !(index == i);
            }
        }

        /// <summary>
        /// Opens an inventory memory's details with an assign action. The memory in the same slot
        /// is read before the panel opens, and when one exists the dialog names it as being
        /// replaced. Either confirmed path runs ChooseMemoryCommand, hides the new-memory panel and
        /// redraws the tab; declining changes nothing.
        /// </summary>
        private void InventoryMemorySelected(MemoryModel memory, CharacterModel character)
        {
            MemoryModel replacedMemory = _selectedCharacter.MemoryContainer.GetMemoryInSlot(memory.Slot);
            OpenMemoryDetails(memory, character, () =>
            {
                if (replacedMemory != null)
                {
                    PopupManager.Instance.Open<DialogPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                    {
                        popup.Init(Localization.Instance.GetText("LOC_MEMORY_REPLACING_TITLE"), Localization.Instance.GetText("LOC_MEMORY_REPLACING_TEXT", Localization.Instance.GetMemoryName(replacedMemory.Id)), Localization.Instance.GetText("LOC_MEMORY_REPLACING_YES"), Localization.Instance.GetText("LOC_MEMORY_REPLACING_NO"), (accepted) =>
                        {
                            if (accepted)
                            {
                                GameManager.Instance.Pipeline.ExecuteCommand(new ChooseMemoryCommand(_selectedCharacter, memory, _memoryInventory));
                                _newMemoryDetails.gameObject.SetActive(false);
                                UpdateTabVisualization();
                            }
                        });
                    });
                }
                else
                {
                    PopupManager.Instance.Open<DialogPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                    {
                        popup.Init(Localization.Instance.GetText("LOC_MEMORY_CHOOSING_TITLE"), Localization.Instance.GetText("LOC_MEMORY_CHOOSING_TEXT"), Localization.Instance.GetText("LOC_MEMORY_CHOOSING_YES"), Localization.Instance.GetText("LOC_MEMORY_CHOOSING_NO"), (accepted) =>
                        {
                            if (accepted)
                            {
                                GameManager.Instance.Pipeline.ExecuteCommand(new ChooseMemoryCommand(_selectedCharacter, memory, _memoryInventory));
                                _newMemoryDetails.gameObject.SetActive(false);
                                UpdateTabVisualization();
                            }
                        });
                    });
                }
            }, null);
        }

        /// <summary>
        /// Fills each equipped-slot widget with the memory in slot i, which may be null for an
        /// empty slot. Each widget's callbacks open the slot-filtered inventory view and the
        /// removal details.
        /// </summary>
        private void UpdateChosenMemories()
        {
            for (int i = 0; i < _memorySlots.Count; i++)
            {
                MemoryModel memory = _selectedCharacter.MemoryContainer.GetMemoryInSlot((MemorySlotType)i);
                _memorySlots[i].Init(memory, _selectedCharacter, UpdateMemoryInventory, OpenMemoryDetails);
            }
        }

        /// <summary>
        /// A non-null character selects the equipped-memory panel, and null selects the new-memory
        /// panel. Both callbacks pass through unchanged.
        /// </summary>
        private void OpenMemoryDetails(MemoryModel memory, CharacterModel character, Action onAssignMemory, Action onRemoveMemory)
        {
            MemoryDetails details = character != null ? _characterMemoryDetails : _newMemoryDetails;
            details.Init(memory, character, onAssignMemory, onRemoveMemory);
            details.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows details for an equipped memory with only a remove action. The removal cost is the
        /// MemoryRemovalCostsList row matching the memory's level and rarity, shown next to the
        /// player's current amount of that currency. Confirming runs RemoveMemoryCommand, closes
        /// any MemoryEditingPopup, redraws the memory tab and hides the panel.
        /// </summary>
        private void OpenMemoryDetails(MemoryModel memory, CharacterModel character)
        {
            OpenMemoryDetails(memory, character, null, () => {
                PopupManager.Instance.Open<DialogPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    MemoryRemovalCosts removalCosts = GameManager.Instance.Pipeline.ContentManager.GetContent<MemoryRemovalCostsList>("BinaryGed/MemoryRemovalCostsList").Find(memoryRemoval => memoryRemoval.Level == memory.Level && memoryRemoval.Rarity == memory.Rarity);
                    popup.Init(Localization.Instance.GetText("LOC_MEMORY_REMOVE_TITLE"), Localization.Instance.GetText("LOC_MEMORY_REMOVE_TEXT", removalCosts.CurrencyCost, Localization.Instance.GetCurrencyName(removalCosts.CurrencyType)) 
                        + "\n"
                        + Localization.Instance.GetText("LOC_UI_YOU_HAVE_AMOUNT_ITEM", _primaryModel.Cashier.GetCurrencyAmount(removalCosts.CurrencyType), Localization.Instance.GetCurrencyName(removalCosts.CurrencyType)), Localization.Instance.GetText("LOC_MEMORY_REMOVE_YES"), Localization.Instance.GetText("LOC_MEMORY_REMOVE_NO"), (yes) =>
                    {
                        if (yes)
                        {
                            GameManager.Instance.Pipeline.ExecuteCommand(new RemoveMemoryCommand(memory, character, _memoryInventory, _primaryModel.Cashier));
                            PopupManager.Instance.Close<MemoryEditingPopup>();
                            UpdateMemoryTab();
                            _characterMemoryDetails.gameObject.SetActive(false);
                        }
                    });
                }
            );
            });
        }

        /// <summary>
        /// Groups the equipped memories' content entries by tag and keeps tags with at least
        /// AmountRequiredForBonus members, taking two at most. Each effect image receives the next
        /// group's tag icon; an image with no group is disabled and gets no sprite. For example,
        /// three equipped memories sharing a tag whose requirement is 2 produce one active icon.
        /// </summary>
        private void UpdateMemoryEffects()
        {
            MemoryTagsList tags = GameManager.Instance.Pipeline.ContentManager.GetContent<MemoryTagsList>("BinaryGed/MemoryTagsList");
            MemoriesList memories = GameManager.Instance.Pipeline.ContentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList");
            IEnumerable<IGrouping<string, Memories>> buffs = _selectedCharacter.MemoryContainer
                .GetAllMemories()
                .Where(x => x != null)
                .Select(x => memories.Find(y => y.Id == x.Id))
                .GroupBy(x => x.TagId)
                .Where(x => x.Count() >= tags.Find(y => y.Id == x.First().TagId).AmountRequiredForBonus)
                .Take(2);

            using (var buffEnumerator = buffs.GetEnumerator())
            {
                for (int i = 0; i < _effectTags.Length; i++)
                {
                    buffEnumerator.MoveNext();
                    var buff = buffEnumerator.Current;
                    _effectTags[i].enabled = buff != null;
                    _effectTags[i].sprite = buff != null ? AssetHolder<MemoryTagIconHolder>.Instance.GetIconById(buff.First().TagId) : null;
                }
            }
        }

        /// <summary>
        /// Forwards a slot id to ShowMemoryRoster, which narrows it to int and then to
        /// MemorySlotType.
        /// </summary>
        private void MemorySlotSelected(long slotType)
        {
            ShowMemoryRoster(slotType);
        }

        private void ShowMemoryRoster(long slotType)
        {
            _memoryInventoryRoot.gameObject.SetActive(true);
            // The long is cast to int before the enum, so -1 stays -1 and means every memory.
            UpdateMemoryInventory((MemorySlotType)(int)slotType);
        }

        /// <summary>
        /// Only hides the inventory panel; its polaroids stay until the next ClearMemories.
        /// </summary>
        public void HideMemoryRoster()
        {
            _memoryInventoryRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Filter buttons pass their slot index; a negative value shows every memory.
        /// </summary>
        public void MemoryFilterSelected(int slot)
        {
            UpdateMemoryInventory((MemorySlotType)slot);
        }

        /// <summary>
        /// Rechecks for a duplicate before opening the confirmation popup, which receives the
        /// character, the inventory and this popup.
        /// </summary>
        public void OnClickScrap()
        {
            if (_characterInventory.HasDuplicate(_selectedCharacter.Id, _selectedCharacter.Progression.Rarity, _selectedCharacter.RefId))
            {
                PopupManager.Instance.Open<ScrapConfirmationPopup>(PopupManager.OpenFlags.Additive, (obj) =>
                {
                    obj.Init(_selectedCharacter, _characterInventory, this);
                });
            }
        }

        /// <summary>
        /// Runs the evolve command only if the three conditions that enable the button still hold.
        /// It then refreshes the roster icon, the current tab and the team power sent to the
        /// leaderboard.
        /// </summary>
        public void OnClickEvolve()
        {
            Characters selectedCharacterData = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _selectedCharacter.Id);
            if (_selectedCharacter.Progression.IsAtMaxLevel(GameManager.Instance.Pipeline.ContentManager) && !_selectedCharacter.Progression.IsAtMaxRarity() && HasRequiredEvolveItems(selectedCharacterData.ClassId, _selectedCharacter.Progression.Rarity))
            {
                GameManager.Instance.Pipeline.ExecuteCommand(new EvolveCharacterCommand(_selectedCharacter, _evolutionMaterials));
                UpdateSelectedRosterItem();
                UpdateTabVisualization();
                GameManager.Instance.UpdateTeamPowerToLeaderboard();
            }
        }

        /// <summary>
        /// Destroys inventory polaroids only; the equipped-slot widgets come from the Inspector and
        /// are reused.
        /// </summary>
        private void ClearMemories()
        {
            for (int i = _memoryPolaroids.Count - 1; i >= 0; i--)
            {
                Destroy(_memoryPolaroids[i].gameObject);
            }
            _memoryPolaroids.Clear();
        }

        /// <summary>
        /// Destroys from the end and then clears the list, so a second call finds nothing to
        /// destroy.
        /// </summary>
        private void ClearRoster()
        {
            for (int i = _characterRosterItems.Count - 1; i >= 0; i--)
            {
                Destroy(_characterRosterItems[i].gameObject);
            }
            _characterRosterItems.Clear();
        }

        public void Close()
        {
            // Plays the transition outro first and closes the popup only in its completion
            // callback.
            TransitionPopup.Outro<CharacterRosterPopup>(() => PopupManager.Instance.Close<CharacterRosterPopup>());
        }

        public override void OnClose()
        {
            // Removes the currency handler added in OnOpen, then destroys the spawned roster and
            // inventory memory widgets before the base close runs.
            GameManager.Instance.PegasusModel.Cashier.OnCurrencyChange -= Cashier_OnCurrencyChange;
            Clear();
            base.OnClose();
        }

        /// <summary>
        /// Destroys the spawned widgets when the base raises Destroyed. If OnClose already ran, the
        /// lists are empty and nothing more is destroyed.
        /// </summary>
        void OnDestroyed()
        {
            Clear();
        }

        /// <summary>
        /// Shared teardown for closing and destruction. It covers roster icons and inventory
        /// polaroids, not the XP or evolution widgets.
        /// </summary>
        void Clear()
        {
            ClearMemories();
            ClearRoster();
        }

        /// <summary>
        /// Flips between front and back each click, starting from the front on every open.
        /// </summary>
        public void OnShowMemoryDetailsClicked()
        {
            _showFront = !_showFront;
        }
    }
}
