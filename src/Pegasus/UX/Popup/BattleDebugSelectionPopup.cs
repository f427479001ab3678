/*
 * A debug screen for setting up a test battle by hand or running automatic back-to-back battles.
 * Opening it builds two rosters of every non-clone character, plus scene buttons and memory
 * buttons. Clicking a roster icon adds a copy to the player or enemy team, up to four each.
 * Clicking a team icon opens a details panel for level, rarity and memories. Start copies the
 * teams into parallel id, rarity and level lists and runs LoadBattle, which downloads bundles if
 * needed and then loads the battle and combat logic scenes. Autoplay fills those lists itself,
 * three characters per side, and carries on with each later open while _testCount is nonzero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Combat;
using Pegasus.Model;
using Pegasus.Model.Character;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class BattleDebugSelectionPopup : PopupBase
    {
        /// <summary>
        /// Cap on each team, player and enemy alike. Roster clicks beyond it are ignored.
        /// </summary>
        private const int MAX_TEAM_SIZE = 4;
        /// <summary>
        /// Memories per character, one for each of the six slot types listed in OnAddMemoryPressed.
        /// </summary>
        private const int MEMORIES_COUNT = 6;

        [SerializeField] private Button _buttonStart;

        [SerializeField] private GameObject _characterDebugIconPrefab;
        [SerializeField] GameObject _detailsLayer;

        [SerializeField] DebugCharacterRosterItem _detailsItem;

        /// <summary>
        /// Team icons in the order they were added. OnStartClicked copies them in this order.
        /// </summary>
        List<DebugCharacterRosterItem> _selectedDebugCharacters = new List<DebugCharacterRosterItem>();
        List<DebugCharacterRosterItem> _selectedDebugCharactersEnemy = new List<DebugCharacterRosterItem>();

        /// <summary>
        /// Scene names are used both as button labels and as the asset name passed to the bundle
        /// checks and scene loading.
        /// </summary>
        [SerializeField] private string[] _battleScenes;

        private Pegasus.Model.Character.CharacterInventoryModel _characterInventory;

        [SerializeField] private Transform _battleButtonsContainer;

        [SerializeField] private GameObject _battleButtonPrefab;

        [SerializeField] private TextMeshProUGUI _selectedSceneText;

        [SerializeField] private Transform _rosterContainer;
        [SerializeField] private Transform _selectedTeamContainer;

        [SerializeField] private Transform _rosterContainerEnemy;
        [SerializeField] private Transform _selectedTeamContainerEnemy;

        /// <summary>
        /// Index into _battleScenes. It starts at the first entry and changes only through the
        /// scene buttons.
        /// </summary>
        private int _selectedScene = 0;

        private DebugCharacterRosterItem _selectedCharacter;


        public override void OnOpen()
        {
            _fullEnergyToggle.isOn = false;

            // A nonzero _testCount means an autoplay run has not finished, so the next battle
            // starts right away instead of the UI being built.
            if (_testCount > 0)
            {
                StepAutoplayTest();
            }
            else
            {
                // Undoes the 15x speed that StepAutoplayTest sets and leaves test mode for a
                // manual session.
                Time.timeScale = 1;

                CombatVisualization.RunInTestMode = false;

                UpdateVisualization();
            }
        }

        private void UpdateVisualization()
        {
            _selectedSceneText.text = _battleScenes[_selectedScene];

            UpdateRosterVisualisation();

            UpdateSceneButtons();
            UpdateMemoryButtons();
        }

        private void CreateCurrentMemories()
        {
            // Only active children are removed. Items made by CreateMemorySlotItem are activated,
            // so any inactive child under the root stays. Destroy takes effect at the end of the
            // frame, so the index loop still visits every child.
            for (int i = 0; i < _addedMemoriesRoot.childCount; i++)
            {
                var child = _addedMemoriesRoot.GetChild(i).gameObject;

                if (child.activeSelf)
                {
                    Destroy(child);
                }
            }

            // The key must already exist; OpenCharacterDetails adds it before calling here.
            foreach (var memory in _memories[_selectedCharacter.Id])
            {
                CreateMemorySlotItem(memory);
            }
        }

        private void UpdateSceneButtons()
        {
            // Old buttons are removed first so that reopening does not duplicate them.
            ClearSceneButtons();

            for (int i = 0; i < _battleScenes.Length; i++)
            {
                GameObject buttonObj = Instantiate(_battleButtonPrefab, _battleButtonsContainer);
                buttonObj.SetActive(true);

                var buttonText = buttonObj.GetComponentInChildren<TextMeshProUGUI>();
                buttonText.text = _battleScenes[i];

                var button = buttonObj.GetComponent<Button>();
                // A per-iteration copy of the loop index. A lambda that captured i itself would
                // see its final value, _battleScenes.Length, on every button.
                int sceneIndex = i;
                button.onClick.AddListener(() =>
                {
                    SceneSelected(sceneIndex);
                });
            }
        }

        private void UpdateMemoryButtons()
        {
            var memories = GameManager.Instance.Pipeline.ContentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList");

            for (int i = 0; i < memories.Count; ++i)
            {
                var buttonObj = Instantiate(_memoryButtonPrefab, _memoriesListRoot);
                buttonObj.SetActive(true);

                // Declared inside the loop, so each button's listener keeps its own memory.
                var memory = memories[i];

                var buttonText = buttonObj.GetComponentInChildren<TextMeshProUGUI>();
                buttonText.text = $"{memory.Id}-{memory.TagId}";

                var button = buttonObj.GetComponentInChildren<Button>();
                button.onClick.AddListener(() =>
                {
                    OnAddMemoryPressed(memory);
                });
            }
        }

        private void SceneSelected(int index)
        {
            Debug.Log("Scene selected: " + index);
            _selectedScene = index;
            _selectedSceneText.text = _battleScenes[_selectedScene];
        }

        private void UpdateRosterVisualisation()
        {
            ClearRoster();

            var rosterLayout = _rosterContainer.GetComponent<GridLayoutGroup>();
            // Both grids use the prefab's own size as the cell size, so the icons keep their
            // designed dimensions.
            rosterLayout.cellSize = (_characterDebugIconPrefab.transform as RectTransform).sizeDelta;
            var rosterLayoutEnemy = _rosterContainerEnemy.GetComponent<GridLayoutGroup>();
            rosterLayoutEnemy.cellSize = (_characterDebugIconPrefab.transform as RectTransform).sizeDelta;

            // Clone characters are left out. StepAutoplayTest uses the same filter.
            var list = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone);

            foreach (var character in list)
            {
                var rosterIconObj = Instantiate(_characterDebugIconPrefab, _rosterContainer);
                var rosterIconComp = rosterIconObj.GetComponent<DebugCharacterRosterItem>();
                // Roster icons start at rarity 1 and level 1. The two copies differ only in their
                // callback, which decides the team a click adds to.
                rosterIconComp.Init(character.Id, 1, 1, character.ClassId, DebugCharacterSelected);

                var rosterIconObjEnemy = Instantiate(_characterDebugIconPrefab, _rosterContainerEnemy);
                var rosterIconCompEnemy = rosterIconObjEnemy.GetComponent<DebugCharacterRosterItem>();
                rosterIconCompEnemy.Init(character.Id, 1, 1, character.ClassId, DebugCharacterSelectedEnemy);
            }
        }

        public void CloseDetails()
        {
            _detailsLayer.SetActive(false);
        }

        public void ChangeLevel(int amount)
        {
            // The new value goes to both the panel preview and the team icon, which OnStartClicked
            // later reads. No bounds are applied, so the amount is simply added.
            int level = _selectedCharacter.Level;
            _detailsItem.SetLevel(level + amount);
            _selectedCharacter.SetLevel(level + amount);
        }

        public void ChangeRarity(int amount)
        {
            int rarity = _selectedCharacter.Rarity;
            _detailsItem.SetRarity(rarity + amount);
            _selectedCharacter.SetRarity(rarity + amount);
        }

        public void RemoveFromTeam()
        {
            // An icon is only ever added to one of the two lists; checking both lets this work for
            // either team.
            if (_selectedDebugCharacters.Contains(_selectedCharacter))
            {
                _selectedDebugCharacters.Remove(_selectedCharacter);
            }

            if (_selectedDebugCharactersEnemy.Contains(_selectedCharacter))
            {
                _selectedDebugCharactersEnemy.Remove(_selectedCharacter);
            }

            // The character's entry in _memories is kept, because it is keyed by character id
            // rather than by icon.
            Destroy(_selectedCharacter.gameObject);

            CloseDetails();
        }

        private void OpenCharacterDetails(string id, DebugCharacterRosterItem item)
        {
            _detailsLayer.SetActive(true);
            _selectedCharacter = item;
            _detailsItem.Init(item.Id, item.Rarity, item.Level, item.ClassId, null);

            // Memories are keyed by character id, so two team icons of the same character, on
            // either side, share one list.
            if (!_memories.ContainsKey(_selectedCharacter.Id))
            {
                _memories.Add(_selectedCharacter.Id, new List<DebugMemory>(MEMORIES_COUNT));
            }

            CreateCurrentMemories();
        }

        private void DebugCharacterSelected(string id, DebugCharacterRosterItem item)
        {
            int maxTeamSize = MAX_TEAM_SIZE;
            if (_selectedDebugCharacters.Count < maxTeamSize)
            {
                // Each click makes a new icon, so the same character can be added to a team more
                // than once.
                GameObject selectedIconObj = Instantiate(_characterDebugIconPrefab, _selectedTeamContainer);
                var selectedIconComp = selectedIconObj.GetComponent<DebugCharacterRosterItem>();
                // Team icons copy the roster icon's rarity and level, and clicking one opens the
                // details panel instead of adding to a team.
                selectedIconComp.Init(item.Id, item.Rarity, item.Level, item.ClassId, OpenCharacterDetails);

                _selectedDebugCharacters.Add(selectedIconComp);
            }
        }

        private void DebugCharacterSelectedEnemy(string id, DebugCharacterRosterItem item)
        {
            int maxTeamSize = MAX_TEAM_SIZE;
            if (_selectedDebugCharactersEnemy.Count < maxTeamSize)
            {
                GameObject selectedIconObj = Instantiate(_characterDebugIconPrefab, _selectedTeamContainerEnemy);
                var selectedIconComp = selectedIconObj.GetComponent<DebugCharacterRosterItem>();
                selectedIconComp.Init(item.Id, item.Rarity, item.Level, item.ClassId, OpenCharacterDetails);

                _selectedDebugCharactersEnemy.Add(selectedIconComp);
            }
        }

        private void ClearRoster()
        {
            foreach (Transform child in _rosterContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _rosterContainerEnemy)
            {
                Destroy(child.gameObject);
            }
        }

        private void ClearSceneButtons()
        {
            foreach (Transform child in _battleButtonsContainer)
            {
                Destroy(child.gameObject);
            }
        }

        private void ClearSelectedTeam()
        {
            // The icons are destroyed and the list is emptied, so the next open starts with empty
            // teams.
            for (int childIndex = _selectedDebugCharacters.Count - 1; childIndex >= 0; --childIndex)
            {
                Destroy(_selectedDebugCharacters[childIndex].gameObject);
            }

            _selectedDebugCharacters.Clear();

            for (int childIndex = _selectedDebugCharactersEnemy.Count - 1; childIndex >= 0; --childIndex)
            {
                Destroy(_selectedDebugCharactersEnemy[childIndex].gameObject);
            }

            _selectedDebugCharactersEnemy.Clear();
        }

        public override void OnClose()
        {
            // Clears the rosters and the selected teams. _memories and the team id lists are left
            // as they are.
            Clear();

            base.OnClose();
        }

        void OnDestroyed()
        {
            Clear();
        }

        void Clear()
        {
            ClearRoster();
            ClearSelectedTeam();
        }

        public void Close()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<BattleDebugSelectionPopup>();
        }

        /// <summary>
        /// Parallel lists: index i of the ids, rarities and levels lists describes the same
        /// character. OnStartClicked or StepAutoplayTest fill them in team order.
        /// </summary>
        private List<string> _playerTeamIds = new List<string>();
        private List<int> _playerTeamRaritys = new List<int>();
        private List<int> _playerTeamLevels = new List<int>();

        private List<string> _enemyTeamIds = new List<string>();
        private List<int> _enemyTeamRaritys = new List<int>();
        private List<int> _enemyTeamLevels = new List<int>();

        /// <summary>
        /// Memory picks for each character id, kept across openings of the details panel.
        /// </summary>
        private Dictionary<string, List<DebugMemory>> _memories = new Dictionary<string, List<DebugMemory>>();

        void ClearTeamIds()
        {
            _playerTeamIds.Clear();
            _playerTeamRaritys.Clear();
            _playerTeamLevels.Clear();

            _enemyTeamIds.Clear();
            _enemyTeamRaritys.Clear();
            _enemyTeamLevels.Clear();
        }

        /// <summary>
        /// _testCount is nonzero while an autoplay run is going. _testCharacterCount is the running
        /// index into the non-clone character list and is kept across steps.
        /// </summary>
        int _testCount = 0;
        int _testCharacterCount = 0;

        [SerializeField] TMP_InputField _testStartIndexInput;
        [SerializeField] TMP_InputField _healthMultiplierInput;
        [SerializeField] Toggle _fullEnergyToggle;

        [SerializeField] private GameObject _memoryButtonPrefab;
        [SerializeField] private Transform _memoriesListRoot;

        [SerializeField] private GameObject _addedMemoryPrefab;
        [SerializeField] private Transform _addedMemoriesRoot;

        public void OnAutoplayTestclicked()
        {
            _testCharacterCount = 0;
            // When parsing fails, TryParse sets the value to 0, so bad input starts from the first
            // character.
            int.TryParse(_testStartIndexInput.text, out _testCharacterCount);

            _testCount = 1;

            CombatVisualization.RunInTestMode = true;

            StepAutoplayTest();
        }

        public void StepAutoplayTest()
        {
            // Autoplay battles run at 15x speed; OnOpen puts the speed back to 1 once the run
            // ends.
            Time.timeScale = 15;

            ClearTeamIds();

            var list = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone);
            int max = list.Count;

            for (int i = 0; i < 3; i++)
            {
                // Player and enemy take consecutive characters. The modulo wraps the index, so an
                // empty list would cause a division by zero.
                int characterIndex = _testCharacterCount++;
                characterIndex = characterIndex % max;
                _playerTeamIds.Add(list[characterIndex].Id);
                _playerTeamLevels.Add(1);
                _playerTeamRaritys.Add(1);

                characterIndex = _testCharacterCount++;
                characterIndex = characterIndex % max;
                _enemyTeamIds.Add(list[characterIndex].Id);
                _enemyTeamLevels.Add(1);
                _enemyTeamRaritys.Add(1);

                // Example: with 5 characters and a start of 0, the players get 0, 2 and 4 and the
                // enemies get 1, 3 and 0. The count ends at 6, which is at least 5, so this is the
                // last step.
                if (_testCharacterCount >= max)
                {
                    _testCount = 0;
                }
            }

            // Autoplay battles always pass a health multiplier of 5.
            StartCoroutine(LoadBattle(5));
        }

        public void OnStartClicked()
        {
            ClearTeamIds();

            for (int teamItem = 0; teamItem < _selectedDebugCharacters.Count; ++teamItem)
            {
                DebugCharacterRosterItem item = _selectedDebugCharacters[teamItem];

                _playerTeamIds.Add(item.Id);
                _playerTeamRaritys.Add(item.Rarity);
                _playerTeamLevels.Add(item.Level);
            }

            for (int teamItem = 0; teamItem < _selectedDebugCharactersEnemy.Count; ++teamItem)
            {
                DebugCharacterRosterItem item = _selectedDebugCharactersEnemy[teamItem];

                _enemyTeamIds.Add(item.Id);
                _enemyTeamRaritys.Add(item.Rarity);
                _enemyTeamLevels.Add(item.Level);
            }

            int healthMultiplier = 1;
            // A failed parse gives 0, and anything below 1 becomes 1: "abc" or "-2" gives 1, while
            // "3" gives 3.
            int.TryParse(_healthMultiplierInput.text, out healthMultiplier);
            if (healthMultiplier < 1)
            {
                healthMultiplier = 1;
            }

            StartCoroutine(LoadBattle(healthMultiplier));
        }

        IEnumerator LoadBattle(int healthMultiplier)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            // Cleared before the scenes load, so combat starts fresh rather than resuming.
            CombatVisualization.resume = false;

            // If the scene's bundles are missing, a download popup fetches them and the coroutine
            // waits for them first.
            if (!AssetBundleManager.Instance.HasAssetBundlesForAsset(_battleScenes[_selectedScene]))
            {
                // Download bundles!
                bool downloading = true;
                SingletonMonoBehaviour<PopupManager>.Instance.Open<DownloadPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, popup =>
                {
                    popup.DownloadAssets(new string[] { _battleScenes[_selectedScene] }, () =>
                    {
                        downloading = false;
                    });
                });

                // Checked once per frame until the download callback clears the flag.
                while (downloading)
                {
                    yield return null;
                }
            }

            Debug.Log("Loading Battle Scene:" + _battleScenes[_selectedScene]);
            // Single mode replaces the loaded scenes, so the battle scene has to load first. A
            // combat logic scene loaded before it would be unloaded.
            yield return AssetBundleManager.Instance.LoadSceneAsync(_battleScenes[_selectedScene], LoadSceneMode.Single);

            Debug.Log("Loading combat logic scene");
            yield return SceneManager.LoadSceneAsync("Combat_Logic", LoadSceneMode.Additive);

            Debug.Log("Combat Scene loading complete");

            string teams = "Battle tester starting encounter with characters: ";
            for (int teamIndex = 0; teamIndex < _playerTeamIds.Count; ++teamIndex)
            {
                teams = teams + "\n" + _playerTeamIds[teamIndex];
            }

            teams = teams + "\n vs";

            for (int teamIndex = 0; teamIndex < _enemyTeamIds.Count; ++teamIndex)
            {
                teams = teams + "\n" + _enemyTeamIds[teamIndex];
            }
            Debug.Log(teams);

            // The popup closes only after both scenes have finished loading.
            Close();
        }

        private void OnAddMemoryPressed(Memories memoriesModel)
        {
            var memoryList = _memories[_selectedCharacter.Id];

            // Rejected when the character already has six memories or already has a memory with
            // this id.
            if (memoryList.Count >= MEMORIES_COUNT || memoryList.Any(x => x.Id == memoriesModel.Id))
            {
                return;
            }

            var slotTypes = new MemorySlotType[]
            {
                MemorySlotType.ChildhoodA,
                MemorySlotType.ChildhoodB,
                MemorySlotType.AdolescentA,
                MemorySlotType.AdolescentB,
                MemorySlotType.RecentA,
                MemorySlotType.RecentB
            };

            // All six slots, minus the slots already used, kept only where the memory allows them,
            // in the order listed above. Example: if ChildhoodA is used and the memory allows
            // ChildhoodA and RecentB, the result is RecentB.
            var freeSlots = slotTypes.Except(memoryList.Select(x => x.Slot)).Intersect(memoriesModel.GetAvailableSlots().Select(x => (MemorySlotType)x)).ToArray();

            if (freeSlots.Length <= 0)
            {
                return;
            }

            var debugMemory = new DebugMemory()
            {
                Id = memoriesModel.Id,
                Name = memoriesModel.TagId,
                Rarities = memoriesModel.GetRarities(),
                Slot = freeSlots[0]
            };

            // Stored in the list shared by every team icon of this character id.
            memoryList.Add(debugMemory);

            CreateMemorySlotItem(debugMemory);
        }

        private void OnRemoveMemoryPressed(GameObject caller, string memoryId)
        {
            // The handlers act on whichever character is open when the event fires, not on the one
            // whose item was created.
            var memoryList = _memories[_selectedCharacter.Id];

            // Every entry with this id is removed. OnAddMemoryPressed keeps the ids unique, so at
            // most one is removed.
            memoryList.RemoveAll(x => x.Id == memoryId);

            Destroy(caller);
        }

        private void OnMemoryLevelChanged(string memoryId, int level)
        {
            var memoryList = _memories[_selectedCharacter.Id];

            var slot = memoryList.FirstOrDefault(x => x.Id == memoryId);

            if (slot != null)
            {
                slot.Level = level;
            }
        }

        private void OnMemoryRarityChanged(string memoryId, int level)
        {
            var memoryList = _memories[_selectedCharacter.Id];

            var slot = memoryList.FirstOrDefault(x => x.Id == memoryId);

            if (slot != null)
            {
                // The value passed in is stored as the memory's rarity.
                slot.Rarity = level;
            }
        }

        private void CreateMemorySlotItem(DebugMemory memory)
        {
            var item = Instantiate(_addedMemoryPrefab, _addedMemoriesRoot);
            item.SetActive(true);

            var memoryItem = item.GetComponent<MemorySlotItem>();

            // The UI item starts with the stored values. Its change events write back into the
            // stored DebugMemory through the handlers below.
            memoryItem.Rarities = memory.Rarities;
            memoryItem.Rarity = memory.Rarity;
            memoryItem.Level = memory.Level;
            memoryItem.Name = memory.Name;
            memoryItem.Slot = memory.Slot;
            memoryItem.Id = memory.Id;

            memoryItem.LevelChanged += OnMemoryLevelChanged;
            memoryItem.RarityChanged += OnMemoryRarityChanged;
            memoryItem.Removed += OnRemoveMemoryPressed;
        }
    }
}
