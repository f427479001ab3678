/*
 * Shows another player's street node: their name, a guild name fetched through a callback and
 * their leader character. While the solo clue panel is active it also shows the rewards and enemy
 * of a solo clue mission or an FTUE battle. Each Init overload stores the profile and its data,
 * sets panels, then calls UpdateVisualisation and sends analytics. The continue button opens team
 * selection with the stored mission or id, and the close button reopens the street HUD that OnOpen
 * closed.
 */
namespace Pegasus.UX.Popup
{
    using System.Collections.Generic;

    using Model;
    using Guilds;
    using CharacterRoster;

    using QuareTor.Sdk.UX.Popup;
    using QuareTor.Sdk.Core;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using Model.Guilds;
    using Model.Discovery;
    using Model.Missions;
    using Model.FirstTimeUserExperience;
    using Pegasus.ClientAnalytics;

    public class LocationCharacterPopup : PopupBase
    {
        #region SerializedFields

        [Header("Panels")]
        [SerializeField]
        private GameObject _playerInfoPanel;

        [SerializeField]
        private GameObject _soloCluePanel;

        [Header("General")]
        [SerializeField]
        private GameObject _continueButton;

        [SerializeField]
        private GameObject _playerInfoButton;

        [SerializeField]
        private TextMeshProUGUI _popupTitle;

        [SerializeField]
        private TextMeshProUGUI _otherPlayerName;

        [SerializeField]
        private TextMeshProUGUI _otherPlayerGuild;

        [SerializeField]
        private TextMeshProUGUI _missionDescription;

        [SerializeField]
        private CharacterRosterItem _allyRosterItem;

        [SerializeField]
        private CharacterRosterItem _enemyRosterItem;

        [Header("Solo clues")]
        [SerializeField]
        private TextMeshProUGUI _difficultyText;

        // How are the reward prefabs parented
        [SerializeField]
        private GameObject[] _soloRewardContainers;

        [SerializeField]
        private GameObject _closeSoloClueButton;

        [SerializeField]
        private GameObject _rewardPrefab;

        [Header("Daily missions")]

        public GameObject DailyMissionItemPrefab;

        public GridLayoutGroup DailyMissionContainer;

        [Header("PlayerProfile")]
        [SerializeField]
        private TextMeshProUGUI _clearanceLevel;

        [SerializeField]
        private TextMeshProUGUI _guildName;

        [SerializeField]
        private TextMeshProUGUI _guildTitle;

        [SerializeField]
        private Image[] _rosterIcons;

        [SerializeField]
        private GameObject _addFriendButton;

        [SerializeField]
        private GameObject _sendMessageButton;

        [SerializeField]
        private Button _inviteToGuildButton;

        [SerializeField]
        private TextMeshProUGUI _inviteToGuildButtonText;

        // This needs to be serialized to be set up prior to the FTUE triggers
        [SerializeField]
        private CharacterNodeAnalytics _characterNodeAnalytics;
        #endregion

        private int _missionId;

        /// <summary>
        /// Read by UpdateVisualisation and the continue button when the solo clue panel is active
        /// outside the FTUE flow, so it must be set before that panel shows.
        /// </summary>
        private SoloClueMission _soloClueMission;

        private PlayerDataInfoDiscovery _playerProfile;

        private FTUEBattlesModel _ftueBattlesModel;

        /// <summary>
        /// Chooses the FTUE branch in UpdateVisualisation and OnButtonContinueClick. Only the FTUE
        /// Init sets it, and both the close and continue buttons clear it.
        /// </summary>
        private bool _isFTUE;

        /// <summary>
        /// Battle id passed to team selection; UpdateVisualisation requires it to split on '_' into
        /// at least three parts.
        /// </summary>
        private string _ftueID;

        /// <summary>
        /// Reward components spawned by CreateReward, kept so Clear can destroy them.
        /// </summary>
        private List<RewardItem> _rewards = new List<RewardItem>();

        private List<DailyDungeonItem> _dailyDungeonItems = new List<DailyDungeonItem>();

        public override void OnOpen()
        {
            base.OnOpen();

            // close streethud, because it is not even needed, and it can cause forced chatterbox open
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>(null);
        }

        #region Inits and analytics
        /// <summary>
        /// Profile-only entry point; panel states are left unchanged.
        /// </summary>
        public void Init(PlayerDataInfoDiscovery playerProfile)
        {
            this._playerProfile = playerProfile;

            this.UpdateVisualisation();
            this.SendAnalytics();
        }

        /// <summary>
        /// Stores the mission before UpdateVisualisation reads it. This overload does not switch
        /// the solo clue panel on, so rewards and enemy fill only if the panel is already active.
        /// </summary>
        public void Init(SoloClueMission soloClueMission, PlayerDataInfoDiscovery playerProfile)
        {
            this._playerProfile = playerProfile;
            this._soloClueMission = soloClueMission;

            this.UpdateVisualisation();
            this.SendAnalytics();
        }

        public void Init(DailyDungeonModel dailyDungeonModel, PlayerDataInfoDiscovery playerProfile)
        {
            this._playerProfile = playerProfile;

            // Hiding both panels leaves UpdateVisualisation filling only the name, guild and ally
            // leader.
            this._soloCluePanel.SetActive(false);
            this._playerInfoPanel.SetActive(false);
            this._playerInfoButton.SetActive(true);
            this.UpdateVisualisation();
            this.SendAnalytics();
        }

        public void Init(CaseContainerModel model, List<StoryBattles> storyBattle,
            PlayerDataInfoDiscovery playerProfile)
        {
            this._playerProfile = playerProfile;
            // With the solo clue panel hidden, UpdateVisualisation skips the reward and enemy
            // section.
            this._soloCluePanel.SetActive(false);
            this.UpdateVisualisation();
            this.SendAnalytics();
        }

        public void Init(FTUEBattlesModel model, string id, PlayerDataInfoDiscovery playerProfile)
        {
            // The flag, id and model are stored, and the panel is activated, before
            // UpdateVisualisation, because it reads all four to take its FTUE reward branch.
            this._isFTUE = true;
            this._ftueID = id;
            this._ftueBattlesModel = model;

            this._playerProfile = playerProfile;
            this._soloCluePanel.SetActive(true);

            this.UpdateVisualisation();

            this.SendAnalytics();
        }

        private void SendAnalytics()
        {
            // The analytics component comes from the serialized field and receives only the other
            // player's name.
            this._characterNodeAnalytics.SendCharacterNodeAnalytics(this._playerProfile.PlayerName);
        }
        #endregion

        public override void OnLanguageChanged()
        {
            this.UpdateVisualisation();
        }

        /// <summary>
        /// Reads _playerProfile, so an Init must have run. The solo clue section runs only while
        /// that panel is active, and it branches on _isFTUE.
        /// </summary>
        private void UpdateVisualisation()
        {
            this._otherPlayerName.text = this._playerProfile.PlayerName;

            // Need to update the guild name
            this._otherPlayerGuild.text = string.Empty;

            this._allyRosterItem.InitAsFriend(this._playerProfile.LeaderCharacterId, null, 0,
                this._playerProfile.LeaderCharacterLevel, this._playerProfile.LeaderCharacterRarity,
                this._playerProfile.PlayerName);

            GuildController guildController = GameManager.Instance.GuildController;

            // The guild name arrives through a callback. The label was cleared above so an earlier
            // name does not linger, and on failure it stays empty.
            guildController.GetGuildInfoById(this._playerProfile.GuildId, delegate (GuildDiscovery guildinfo, bool success)
            {
                if (success)
                {
                    this._otherPlayerGuild.text = guildinfo.Name;
                }
            });

            if (this._soloCluePanel.activeSelf)
            {
                if (!this._isFTUE)
                {
                    int intelReward = 0;
                    for (int i = 0; i < this._soloClueMission.Rewards.Count; i++)
                    {
                        if (this._soloClueMission.Rewards[i].RewardType == ItemType.Intel)
                        {
                            intelReward += this._soloClueMission.Rewards[i].RewardAmount;
                        }
                    }

                    int rewardsCount = this._soloClueMission.Rewards.Count;
                    // Rewards fill the slots in order and stop when either runs out: 4 rewards and
                    // 3 containers show the first 3.
                    for (int i = 0; i < rewardsCount && i < this._soloRewardContainers.Length; i++)
                    {
                        CreateReward(this._soloRewardContainers[i], this._soloClueMission.Rewards[i]);
                    }

                    // The enemy is the last character of the last opponent group: group sizes 2, 2
                    // and 4 give boss 2 and character 3. Levels and rarities use the same indices,
                    // so they must match Opponents in shape, and no group may be empty.
                    int boss = this._soloClueMission.Opponents.Count - 1;
                    int soloClueCharacter = this._soloClueMission.Opponents[boss].Count - 1;
                    this._enemyRosterItem.InitAsFriend(this._soloClueMission.Opponents[boss][soloClueCharacter], null, 0,
                        this._soloClueMission.OpponentLevels[boss][soloClueCharacter],
                        this._soloClueMission.OpponentRarities[boss][soloClueCharacter], string.Empty);
                }
                else
                {
                    // The id must split on '_' into at least three parts with a non-empty third,
                    // as in "a_b_c". Otherwise an error is logged and the method returns before
                    // placing rewards.
                    string[] ids = this._ftueID.Split('_');
                    if (ids.Length < 3 || string.IsNullOrEmpty(ids[2]))
                    {
                        Debug.LogError("Unable to parse the FTUE battle ID for id to be used for description localization in the LocationCharacterPopup.");
                        return;
                    }

                    // set the rewards
                    RewardEntry normalEntry = GameManager.Instance.PegasusModel.Cashier.GetRewardEntryById(this._ftueBattlesModel.GetRewardEntriesForNextFTUEBattle()[0]);

                    // Rewards come from the cashier entry whose id is first in the next FTUE
                    // battle's list, so that list must not be empty. As above, slots beyond the
                    // entry's items stay empty.
                    for(int i = 0; i < normalEntry.RewardItems.Count 
                        && i < this._soloRewardContainers.Length; i++)
                    {
                        CreateReward(this._soloRewardContainers[i], normalEntry.RewardItems[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the tracked daily dungeon item objects, skipping any that read as null, then
        /// empties the list.
        /// </summary>
        public void ClearDaily()
        {
            for(int i = 0; i < this._dailyDungeonItems.Count; i++)
            {
                if(this._dailyDungeonItems[i].gameObject != null)
                {
                    GameObject.Destroy(this._dailyDungeonItems[i].gameObject);
                }
            }

            this._dailyDungeonItems.Clear();
        }

        /// <summary>
        /// The parameter is the model reward type, while the component fetched from the clone is
        /// the UI RewardItem.
        /// </summary>
        public void CreateReward(GameObject parent, Model.RewardItem item)
        {
            GameObject rewardGo = GameObject.Instantiate(this._rewardPrefab, parent.transform);
            RectTransform rewardRect = rewardGo.transform as RectTransform;
            // Min and max anchors at the centre with zero offset pin the clone to the middle of
            // its slot, whatever anchors the prefab has.
            rewardRect.anchorMax = Vector2.one * 0.5f;
            rewardRect.anchorMin = Vector2.one * 0.5f;
            rewardRect.anchoredPosition = Vector2.zero;

            RewardItem rewardItem = rewardGo.GetComponent<RewardItem>();
            rewardItem.Init(item);
            this._rewards.Add(rewardItem);
        }

        /// <summary>
        /// Destroys every reward object created by CreateReward and empties the list, so later
        /// fills start from empty slots.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < this._rewards.Count; i++)
            {
                GameObject.Destroy(this._rewards[i].gameObject);
            }

            this._rewards.Clear();
        }

        public override void OnClose()
        {
            this.Clear();
            this.ClearDaily();

            base.OnClose();
        }

        /// <summary>
        /// Clears the FTUE flag, closes this popup and reopens the street HUD additively, placing
        /// the chat ticker from the HUD passed to the callback.
        /// </summary>
        public void OnButtonCloseClick()
        {
            this._isFTUE = false;

            SingletonMonoBehaviour<PopupManager>.Instance.Close<LocationCharacterPopup>(null);
            SingletonMonoBehaviour<PopupManager>.Instance.Open<StreetHUD>(PopupManager.OpenFlags.Additive,
                (popup) => 
                {
                    GameManager.Instance.SetChatTicker(popup.ChatTickerPosition);
                });
        }

        public void OnButtonContinueClick()
        {
            // The branch is picked from the panel state and _isFTUE. The open callbacks read the
            // stored mission or id rather than the flag, so clearing _isFTUE afterwards does not
            // change what team selection receives.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<LocationCharacterPopup>(null);
            if (this._soloCluePanel.activeSelf)
            {
                if(!this._isFTUE)
                {
                    SingletonMonoBehaviour<PopupManager>.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive,
                    (obj) =>
                    {
                        obj.Init(this._soloClueMission);
                    });
                }
                else
                {
                    SingletonMonoBehaviour<PopupManager>.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive,
                    (obj) =>
                    {
                        obj.Init(this._ftueID);
                    });
                }
            }
            else
            {
                // With the solo clue panel inactive nothing is opened, but this popup has already
                // been closed.
                Debug.LogWarning("No active mission role!");
            }

            this._isFTUE = false;
        }

        public void OnButtonPlayerInfoClick()
        {
        }

        public void OnButtonGuildSearchClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive,
                (obj) =>
                {
                    obj.Init(Localization.Instance.GetText("LOC_UI_NOT_IMPLEMENTED_TITLE"),
                        Localization.Instance.GetText("LOC_UI_NOT_IMPLEMENTED_BODY"),
                        Localization.Instance.GetText("LOC_UI_BUTTON_CONTINUE"));
                });
        }

        public void OnInviteToGuildButtonClick()
        {
            GuildController guildController = GameManager.Instance.GuildController;
            // Acts only when the guild state is Normal and the controller allows inviting this
            // player; otherwise the click does nothing.
            if (guildController.GuildState == GuildState.Normal && guildController.CanInvite(this._playerProfile.PlayerId))
            {
                // Listen to guild invites changed but only until it is called back since this popup does not need to update itself after
                GameManager.Instance.GuildController.GuildInvitesChanged += this.OnGuildInvitesChanged;

                // The button toggles: a pending invite for this player is cancelled, otherwise one
                // is sent, both addressed by player id and inbox id. Subscribing before the
                // request catches a change raised during the call.
                if (!guildController.Guild.PendingInvites.ContainsKey(this._playerProfile.PlayerId))
                {
                    // Send invite
                    guildController.InviteToGuild(this._playerProfile.PlayerId, this._playerProfile.InboxId);
                }
                else
                {
                    // Cancel invite
                    guildController.CancelGuildInvite(this._playerProfile.PlayerId, this._playerProfile.InboxId);
                }
            }
        }

        /// <summary>
        /// Refreshes the view, then removes itself from the event, so each subscription yields one
        /// refresh.
        /// </summary>
        private void OnGuildInvitesChanged()
        {
            this.UpdateVisualisation();

            GameManager.Instance.GuildController.GuildInvitesChanged -= this.OnGuildInvitesChanged;
        }

        public void OnSendMessageButtonClick()
        {

        }

        public void OnAddFriendButtonClick()
        {
        }
    }
}
