/*
 * Shows the result of a gacha pull: a 3D character spawned under a seat transform along with its
 * stats, a row of reward items, or both, while an Animator state machine plays the reveal. Callers
 * use one of the Init overloads. These set animator bools for pull type, duplicate and skip, fill
 * the texts, start an async character load and fire the Reveal trigger. ResetScreen sends the
 * animator back to the menu state between reveals. Reward item views are pooled: they move between
 * a visible container and a hidden pool transform and are reused, never destroyed. CloseClicked
 * hands control back through the ReturnToMenu delegate, and opening and closing the popup turn the
 * main camera off and on.
 */
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Core;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Utils;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Pegasus.UX.Popup
{
    public class GachaRevealPopup : BakedLightPopupBase
    {
        [Header("Main")] [SerializeField] private Animator _animator;
        [SerializeField] private TextMeshProUGUI           _characterName;
        [SerializeField] private RarityHelper              _rarity;
        [SerializeField] private ButtonAnalytics _claimButton;
        [SerializeField] private TextMeshProUGUI           _claimButtonText;
        [SerializeField] private TextMeshProUGUI           _discardButtonText;
        [Header("Animation")] [SerializeField] private Transform _characterSeat;
        [Header("CharacterStats")] [SerializeField] private TextMeshProUGUI _statsCharacterName;
        [SerializeField] private RarityHelper         _statsRarity;
        
        [SerializeField] private IconHelper           _statsAlignmentIcon;
        [SerializeField] private TextMeshProUGUI      _statsAlignment;
        
        [SerializeField] private TextMeshProUGUI      _statsClass;
        
        [SerializeField] private TextMeshProUGUI      _statsHealth;
        [SerializeField] private TextMeshProUGUI      _statsHealthValue;
        
        [SerializeField] private TextMeshProUGUI      _statsPAtk;
        [SerializeField] private TextMeshProUGUI      _statsPAtkValue;
        
        [SerializeField] private TextMeshProUGUI      _statsPDef;
        [SerializeField] private TextMeshProUGUI      _statsPDefValue;
        
        [SerializeField] private TextMeshProUGUI      _statsRAtk;
        [SerializeField] private TextMeshProUGUI      _statsRAtkValue;
        
        [SerializeField] private TextMeshProUGUI      _statsRDef;
        [SerializeField] private TextMeshProUGUI      _statsRDefValue;
        [Header("ItemGacha")] [SerializeField] private GameObject _rewardItemPrefab;
        [SerializeField] private Transform                        _rewardItemContainer;

        [SerializeField] private Transform _rewardItemsPool;
        /// <summary>
        /// Number of reward views created up front by PrewarmItemPool; more are created on demand
        /// when a pull has more rewards than this.
        /// </summary>
        private const            int       _rewardPoolSize           = 3;
        /// <summary>
        /// Holds every reward view ever created, shown or pooled, so index i is reused for reward
        /// i; shown views sit under _rewardItemContainer and hidden ones are deactivated under
        /// _rewardItemsPool.
        /// </summary>
        private List<RewardItem>           _rewardItems              = new List<RewardItem>();
        /// <summary>
        /// True from an Init call until ResetScreen; it stops Init(items) from firing Reveal a
        /// second time during a character reveal and stops ResetScreen from firing BackToMenu
        /// twice.
        /// </summary>
        private bool                       _isRevealActive;

        private readonly int _anmSkip          = Animator.StringToHash("Skip");
        private readonly int _anmRevealName    = Animator.StringToHash("Reveal Name");
        /// <summary>
        /// Drives the "Show Rewards" animator parameter; ShowStats, ShowRewards and CloseClicked
        /// all write it.
        /// </summary>
        private readonly int _anmShowStats     = Animator.StringToHash("Show Rewards");
        private readonly int _anmDuplicate     = Animator.StringToHash("Duplicate");
        private readonly int _anmReveal = Animator.StringToHash("Reveal");
        private readonly int _anmBackToMenu = Animator.StringToHash("BackToMenu");
        private readonly int _anmItemPull = Animator.StringToHash("ItemPull");
        private readonly int _anmCharacterPull = Animator.StringToHash("CharacterPull");
        
        /// <summary>
        /// Format "0" prints stats as whole numbers, so a final value of 152.6 shows as "153".
        /// </summary>
        private readonly string _statFormat = "0";
        
        /// <summary>
        /// Invoked by CloseClicked, so it must have a subscriber at that point; GachaSelectionPopup
        /// adds ReturnToSelection before each reveal it waits on.
        /// </summary>
        public UnityAction                 ReturnToMenu;
        /// <summary>
        /// Inside LoadCharacter this briefly holds the loaded asset; afterwards it refers to the
        /// spawned instance, which is what the next load destroys.
        /// </summary>
        private GameObject _characterPrefab;
        private CharacterAnimation _characterAnimation;
        /// <summary>
        /// Last requested animation state; it is kept even while no character is loaded, so
        /// LoadCharacter can apply it to the new instance.
        /// </summary>
        private CharacterAnimationState _currentAnim = CharacterAnimationState.Idle;
        public bool IsRevealActive { get { return _isRevealActive; } }

        public bool ShowStats
        {
            set { _animator.SetBool(_anmShowStats, value); }
        }

        public bool Skip
        {
            set { _animator.SetBool(_anmSkip, value); }
        }

        /// <summary>
        /// The pool is filled only while it is empty, pull-type bools are cleared so a previous
        /// session does not carry over, and the main camera stays disabled while the popup is open
        /// until OnClose turns it back on.
        /// </summary>
        public override void OnOpen()
        {
            //Prepare items through the item pooling system
            PrewarmItemPool();
            ResetPulltypes();
            if (MainCamera.Instance != null)
            {
                MainCamera.Instance.gameObject.SetActive(false);
            }
        
            base.OnOpen();
        }

        private void ResetPulltypes()
        {
            _animator.SetBool(_anmCharacterPull, false);
            _animator.SetBool(_anmItemPull, false);
        }

        /// <summary>
        /// Item-only reveal, or the item half of a combined reveal. It always sets ItemPull and
        /// fills the reward views, but sets Skip and fires Reveal only when no reveal is active. In
        /// Init(character, items) the character overload has already set _isRevealActive, so Reveal
        /// fires once and Skip keeps the character call's value.
        /// </summary>
        public void Init(List<Pegasus.Model.RewardItem> items, bool skipIntro = true)
        {

            _animator.SetBool(_anmItemPull, true);
            if (!_isRevealActive)
            {
                _isRevealActive = true;
                Skip = skipIntro;
                _animator.SetTrigger(_anmReveal);
            }

            SetItems(items);
        }
    
        /// <summary>
        /// Runs the character reveal first and then adds the items; null items leave ItemPull
        /// untouched and show no rewards.
        /// </summary>
        public void Init(CharacterModel character, List<Pegasus.Model.RewardItem> items, bool duplicate = false, bool skipIntro = false)
        {
            Init(character, duplicate, skipIntro);
            if (items != null)
            {
                Init(items);
            }
        }
    
        /// <summary>
        /// With a null character, the name, rarity and stat texts keep whatever the previous reveal
        /// wrote, and a fixed fallback prefab id is loaded instead. Otherwise the stats are
        /// recomputed from the content manager before they are read.
        /// </summary>
        public void Init(CharacterModel character = null, bool duplicate = false, bool skipIntro = false)
        {
            _animator.SetBool(_anmCharacterPull, true);
            _isRevealActive = true;
            string characterPrefabId = character != null ? character.Id : "0110_Character_Dove";

            if (character != null)
            {
                character.UpdateStats(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

                CharacterStats stats = character.StatsModel.Stats;
                Debug.Log(stats);
                _rarity.SetRarity(character.Progression.Rarity);
                var localizedCharacterName = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(character.Id));
                _characterName.text = localizedCharacterName;
                _statsCharacterName.text = localizedCharacterName;

                int rarityValue = character.Progression.Rarity;
                _rarity.SetRarity(rarityValue);
                _statsRarity.SetRarity(rarityValue);
            
                //Alignment
                int charAlignment = (int)stats.CharacterClass.FinalValue; 
                _statsAlignment.text = Localization.Instance.GetCharacterAlignment(charAlignment);
            
                _statsAlignmentIcon.Icon = (int)stats.CharacterClass.FinalValue;
            
                //Stats
                _statsHealthValue.text = ((float) stats[StatName.Health].FinalValue).ToString(_statFormat);

                _statsPAtkValue.text = ((float) stats[StatName.Attack].FinalValue).ToString(_statFormat);
                _statsPDefValue.text = ((float) stats[StatName.Defence].FinalValue).ToString(_statFormat);
            
                _statsRAtkValue.text = ((float) stats[StatName.MentalPower].FinalValue).ToString(_statFormat);
                _statsRDefValue.text = ((float) stats[StatName.MentalDefence].FinalValue).ToString(_statFormat);
            }
        
            //Duplicated
            _claimButtonText.text = Localization.Instance.GetText(duplicate ? "LOC_UI_BUTTON_KEEP" : "LOC_UI_BUTTON_CLAIM");
            _claimButton.AnalyticsId = duplicate ? "LOC_UI_BUTTON_KEEP" : "LOC_UI_BUTTON_CLAIM";
            _animator.SetBool(_anmDuplicate, duplicate);
            Skip = skipIntro;
        
            //Character
            StartCoroutine(LoadCharacter(characterPrefabId));
            _animator.SetTrigger(_anmReveal);
        }
    
        /// <summary>
        /// Destroys the previously spawned character, then asks CharacterLoader for the visual id's
        /// asset and yields one frame at a time until the callback sets loaded. The asset is
        /// instantiated under _characterSeat with zero local position and identity rotation, moved
        /// to the PopupCharacters layer, and given the last requested animation state.
        /// </summary>
        private IEnumerator LoadCharacter(string characterId)
        {
            bool loaded = false;
            if (_characterPrefab != null)
            {
                Destroy(_characterPrefab);
                _characterAnimation = null;
            }
            SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(characterId), (go) =>
            {
                _characterPrefab = go;
                loaded           = true;
            });
        
            while (loaded == false)
                yield return null;
        
            GameObject characterObj = Instantiate(_characterPrefab);
            characterObj.transform.SetParent(_characterSeat);
            characterObj.transform.localPosition = Vector3.zero;
            characterObj.transform.localRotation = Quaternion.identity;
        
            _characterPrefab = characterObj;
            _characterAnimation = _characterPrefab.GetComponent<CharacterAnimation>();
            CharacterHelpers.ChangeAllLayersInGameObject(characterObj, LayerMask.NameToLayer("PopupCharacters"));
            yield return ChangeAnimation(_currentAnim);
        }

        /// <summary>
        /// Waits one frame before applying anything. It records the state before the null check, so
        /// a request made before the model loads is kept for later. Idle, Unlock and Reset all put
        /// the model in combat stance without moving; Unlock also plays Victory and Reset calls
        /// ResetToIdle. Walk turns combat off and moving on.
        /// </summary>
        private IEnumerator ChangeAnimation(CharacterAnimationState state)
        {
            yield return null;
            _currentAnim = state;
            if(_characterAnimation == null) yield break;
            switch (state)
            {
                case CharacterAnimationState.Idle:
                    _characterAnimation.IsCombat      = true;
                    _characterAnimation.IsMoving      = false;
                    break;
                case CharacterAnimationState.Walk:
                    _characterAnimation.IsCombat = false;
                    _characterAnimation.IsMoving = true;
                    break;
                case CharacterAnimationState.Unlock:
                    _characterAnimation.IsCombat = true;
                    _characterAnimation.IsMoving = false;
                    _characterAnimation.Victory();
                    break;
                case CharacterAnimationState.Reset:
                    _characterAnimation.IsCombat = true;
                    _characterAnimation.IsMoving = false;
                    _characterAnimation.ResetToIdle();
                    break;
            }
        }
    
        /// <summary>
        /// Starts ChangeAnimation as a coroutine, so the change lands no earlier than the next
        /// frame.
        /// </summary>
        private void CharacterAnimation(CharacterAnimationState state)
        {
            StartCoroutine(ChangeAnimation(state));
        }

        /// <summary>
        /// Does nothing unless a reveal is active. Otherwise it fires BackToMenu, clears Skip so
        /// the next reveal plays its intro unless told otherwise, and clears the active flag.
        /// </summary>
        public void ResetScreen()
        {
            if (_isRevealActive)
            {
                _animator.SetTrigger(_anmBackToMenu);
                Skip = false;
                _isRevealActive = false;
            }
        }

        /// <summary>
        /// Instantiates the view directly inside the visible container. With no reward, as during
        /// prewarm, the view is left uninitialised. Scale is forced to one after parenting.
        /// </summary>
        private void CreateItem(Pegasus.Model.RewardItem reward = null)
        {
            var item = Instantiate(_rewardItemPrefab, _rewardItemContainer).GetComponent<RewardItem>();
            if (reward != null) item.Init(reward);
            item.transform.localScale = Vector3.one;
            _rewardItems.Add(item);
        }
        
        private void PrewarmItemPool()
        {
            //Preload items on startup
            if (_rewardItems.Count == 0)
            {
                for (int i = 0; i < _rewardPoolSize; i++)
                {
                    CreateItem();
                }
            }
        }
        /// <summary>
        /// Reuses pooled views by index, creates new ones once the pool runs out, and then pools
        /// every view past the reward count. With 5 views and 2 rewards, views 0 and 1 are filled
        /// and views 2 to 4 are hidden. With 3 views and 4 rewards, a fourth view is created and
        /// nothing is returned. An empty list hides every view.
        /// </summary>
        private void SetItems(List<Pegasus.Model.RewardItem> rewards)
        {
            int rewardsCount = rewards.Count;
            int rewardItemsCount = _rewardItems.Count;
            for (int i = 0; i < rewardsCount; i++)
            {
                //Get as many items from the pool as possible
                if (i < rewardItemsCount)
                {
                    var item = _rewardItems[i];
                    item.gameObject.SetActive(true);
                    item.transform.SetParent(_rewardItemContainer);
                    item.Init(rewards[i]);
                }
                else
                {
                    //Create new item on the whim if no more items are available in the pool
                    CreateItem(rewards[i]);
                }

            }
            //return items from container back to pool
            if (rewardItemsCount > rewardsCount)
            {
                // This branch runs only when no views were created above, so the live count here
                // equals rewardItemsCount.
                for (int i = rewardsCount; i < _rewardItems.Count; i++)
                {
                    SetBackToPool(_rewardItems[i]);
                }
            }
        }
        
        /// <summary>
        /// Hides every view and moves it to the pool without destroying it, so the next reveal can
        /// reuse it.
        /// </summary>
        private void ClearItemRewards()
        {
            int itemCount = _rewardItems.Count;
            for (var i = 0; i < itemCount; i++)
            {
                SetBackToPool(_rewardItems[i]);
            }
        }

        private void SetBackToPool(RewardItem item)
        {
            item.gameObject.SetActive(false);
            item.transform.SetParent(_rewardItemsPool);
        }

        /// <summary>
        /// Pull-type and stats bools are cleared and the views pooled before ReturnToMenu runs, so
        /// a handler that starts the next reveal finds a clean animator and pool.
        /// </summary>
        public void CloseClicked()
        {
            ResetPulltypes();
            _animator.SetBool(_anmShowStats, false);
            ClearItemRewards();
            ReturnToMenu();
        }
    
        public void ScrapClicked()
        {
            Debug.LogWarning("Into the trash the character goes... but we can't scrap anything on this screen yet. :(");
        }
    
        public void ShareClicked()
        {
            Debug.LogWarning("Share Clicked");
        }
    
        public void ReviewsClicked()
        {
            Debug.LogWarning("Reviews clicked");
        }

        /// <summary>
        /// Sets the Skip bool mid-reveal; it stays set until ResetScreen or the next Init
        /// overwrites it.
        /// </summary>
        public void SkipClicked()
        {
            Skip = true;
        }
    
        #region Animation Events
    
        public void StartOutro()
        {
        }
    
        public void RevealNameAndRarity()
        {
            // Nothing in this class clears Reveal Name once it is set, so it stays true across
            // later reveals.
            _animator.SetBool(_anmRevealName, true);
        }

        public void ShowRewards()
        {
            // Sets the same Show Rewards bool as ShowStats; CloseClicked clears it.
            _animator.SetBool(_anmShowStats, true);
        }
    
        #endregion
        public override void OnClose()
        {
            // Restores the main camera that OnOpen disabled, before the base close runs.
            if (MainCamera.Instance != null)
            {
                MainCamera.Instance.gameObject.SetActive(true);
            }
            base.OnClose();
        }
    }
}
