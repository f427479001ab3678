/*
 * Shows a guild-browsing popup with three tabs: suggested guilds, a name search with filters, and
 * the player's pending join requests and guild invitations. Init reads config content, subscribes
 * to the guild and inbox controllers and opens the invitations tab if any invitations exist, or
 * the suggestions tab if none do. Suggestion and search results come back through coroutines on
 * the guild controller, and each callback rebuilds the rows. Request and invitation rows are built
 * one lookup at a time from the player's join requests and the inbox. Every row is a GuildListItem
 * instance under one shared container, and the three lists below track which rows belong to which
 * group so they can be destroyed separately. Controller events rebuild or refresh the view
 * depending on the current tab, and OnDestroy removes every handler Init added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Brivatec.Sdk;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Guilds;
using Pegasus.Model;
using Pegasus.Model.Analytics;
using Pegasus.Model.Discovery;
using Pegasus.Model.Guilds;

namespace Pegasus.UX.Popup
{
    public class GuildBrowsingPopup : PopupBase
    {
        [SerializeField]
        private TextMeshProUGUI _title;

        [SerializeField]
        private Toggle _showJoinableOnly;

        [SerializeField]
        private GameObject _guildListContainer;
        /// <summary>
        /// Parent for every row instance: suggestion and search results are appended at the end,
        /// while request and invitation rows are moved directly below their title objects.
        /// </summary>
        [SerializeField]
        private GameObject _guildResultsContainer;

        [SerializeField]
        private GuildListItem _guildResultsPrefab;

        [SerializeField]
        private GameObject _searchParamsContainer;

        [SerializeField]
        private Button _suggestedButton;

        [SerializeField]
        private Button _guildSearchButton;

        [SerializeField]
        private Button _invitationsButton;

        [SerializeField]
        private TextMeshProUGUI _invitationsButtonText;

        [SerializeField]
        private GameObject _invitationsNotification;
        [SerializeField]
        private TextMeshProUGUI _invitationsAmount;

        [SerializeField]
        private Button _createGuildButton;

        [SerializeField]
        private GameObject _loadingIndicator;

        [SerializeField]
        private GameObject _invitationsTitle;
        [SerializeField]
        private GameObject _requestsTitle;

        //-----Search ui settings
        [SerializeField]
        private TMP_InputField _searchTerm;
        [SerializeField]
        private Button _excecuteSearchButton;

        /// <summary>
        /// The position of a button in this list is the selected index, which is later cast to
        /// GuildPurpose; the member list works the same way with GuildJoinType.
        /// </summary>
        [SerializeField]
        private List<Button> _ambitionPoliciesButtons;
        [SerializeField]
        private List<Button> _memberPoliciesButtons;

        [SerializeField]
        private Slider _levelSelector;
        [SerializeField]
        private TextMeshProUGUI _levelAmount;
        //-------------

        private GuildController _guildController;
        private InboxController _inboxController;

        private Config _config;

        /// <summary>
        /// Rows from suggestion or search results; AddGuildInfo checks this list for duplicates,
        /// and the filter and the suggestion and search analytics read it.
        /// </summary>
        private List<GuildListItem> _guildItems = new List<GuildListItem>();
        /// <summary>
        /// Invitation and request rows are kept apart from result rows so each group can be rebuilt
        /// alone when its own data changes.
        /// </summary>
        private List<GuildListItem> _guildInviteItems = new List<GuildListItem>();
        private List<GuildListItem> _guildRequestItems = new List<GuildListItem>();

        //search defaults
        private int _selectedAmbition;
        /// <summary>
        /// These three selections stay 0 until a button or the slider changes them, and
        /// ClearSearchParams sets them back to 0.
        /// </summary>
        private int _selectedType;
        private int _selectedLevel;
        /// <summary>
        /// Search terms shorter than this are rejected before any search starts.
        /// </summary>
        private readonly int _minSearchTerm = 3;

        private bool _showOnlyJoinable = false;

        //analytic variables
        private List<string> _suggestedGuildIds = new List<string>();
        /// <summary>
        /// Hold the guild ids sent in the last analytics event of each kind; the search analytics
        /// also reuse the suggested list.
        /// </summary>
        private List<string> _requestGuildIds = new List<string>();
        private List<string> _invitesGuildIds = new List<string>();

        //Tab
        private SelectedTab _selectedTab = SelectedTab.Suggestion;

        //Running discovery coroutines
        private Coroutine _discoveryRoutine;
        /// <summary>
        /// Handles to the running coroutines, kept so StopDiscovery can cancel them; each is set
        /// back to null once it is stopped.
        /// </summary>
        private Coroutine _searchRoutine;

        public void Init()
        {
            // Uses only the first entry of the config list; its GuildMemberCap feeds the joinable
            // filter.
            _config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            _levelSelector.minValue = 0;
            var data = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<PlayerXPList>("BinaryGed/PlayerXPList");
            // The slider's top value is the Level of the PlayerXPList entry whose XPRequired is
            // -1.
            var maxAmbitions = data.Find(a => a.XPRequired == -1).Level;
            _levelSelector.maxValue = maxAmbitions;

            // Handlers are removed from any earlier controller before being added, so calling Init
            // twice does not run each handler twice per event.
            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildCommandExecuted -= OnGuildCommandExecuted;
                _guildController.GuildRequestsChanged -= OnGuildRequestsChanged;
            }

            _guildController = SingletonMonoBehaviour<GameManager>.Instance.GuildController;
            _guildController.GuildStateChanged += OnGuildStateChanged;
            _guildController.GuildCommandExecuted += OnGuildCommandExecuted;
            _guildController.GuildRequestsChanged += OnGuildRequestsChanged;

            if (_inboxController != null)
            {
                _inboxController.InboxChanged -= OnInboxChanged;
            }

            _inboxController = SingletonMonoBehaviour<GameManager>.Instance.InboxController;
            _inboxController.InboxChanged += OnInboxChanged;

            _createGuildButton.interactable = (_guildController.GuildState == GuildState.None);
            // The loading indicator shows for any guild state other than None or Normal.
            _loadingIndicator.SetActive(!(_guildController.GuildState == GuildState.None || _guildController.GuildState == GuildState.Normal));
            _guildListContainer.SetActive(true);
            _searchParamsContainer.SetActive(false);
            _requestsTitle.SetActive(false);
            _invitationsTitle.SetActive(false);

            UpdateInvitationNotification();

            // Resets the search form and selects the first ambition and type buttons; this needs
            // both button lists to hold at least one button.
            ClearSearchParams();

            // if invites are available, show title depending on available
            if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.Count != 0 &&
                SingletonMonoBehaviour<GameManager>.Instance.InboxController.Inbox.GuildInvitations.Count != 0)
            {
                _invitationsButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_REQUESTS_INVITATIONS");
            }
            else if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.Count != 0)
            {
                _invitationsButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_REQUESTS");
            }
            else
            {
                _invitationsButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_INVITATIONS");
            }

            // if no invites are available, open up suggested
            if (SingletonMonoBehaviour<GameManager>.Instance.InboxController.Inbox.GuildInvitations.Count == 0)
                OnSuggestedClick();
            else
                OnInvitationsClick();
        }

        /// <summary>
        /// Reacts to a change in join requests according to the tab: the invites tab rebuilds both
        /// groups, the suggestions tab restarts discovery, the search results tab is cleared, and
        /// the search input tab is left as it is.
        /// </summary>
        private void OnGuildRequestsChanged()
        {
            if (_selectedTab == SelectedTab.Invites)
            {
                UpdateInvitationNotification();

                UpdateRequests();
                UpdateInvitations();
            }
            else if (_selectedTab == SelectedTab.Suggestion)
            {
                OnSuggestedClick();
            }
            else if (_selectedTab == SelectedTab.SearchResults)
            {
                Clear();
            }
        }



        /// <summary>
        /// Index 0 highlights suggested, 1 search and 2 invitations; any other value turns all
        /// three off.
        /// </summary>
        private void SetButtonColors(int buttonIndex)
        {
            _suggestedButton.image.color = buttonIndex == 0 ? AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn") : AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
            _guildSearchButton.image.color = buttonIndex == 1 ? AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn") : AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
            _invitationsButton.image.color = buttonIndex == 2 ? AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn") : AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
        }

        #region FILTERS SEARCH
        /// <summary>
        /// Stores the index of the pressed button and highlights only that one; for example,
        /// pressing the third button sets _selectedAmbition to 2. A button not in the list leaves
        /// the index unchanged but turns every button off.
        /// </summary>
        public void OnAmbitonToggle(Button pressed)
        {
            for (int i = 0; i < _ambitionPoliciesButtons.Count; i++)
            {
                if (pressed == _ambitionPoliciesButtons[i])
                {
                    _selectedAmbition = i;
                    _ambitionPoliciesButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn");
                }
                else
                    _ambitionPoliciesButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
            }
        }

        /// <summary>
        /// Same as the ambition toggle, but for member join type: the index becomes _selectedType
        /// and is cast to GuildJoinType when searching.
        /// </summary>
        public void OnTypeToggle(Button pressed)
        {
            for (int i = 0; i < _memberPoliciesButtons.Count; i++)
            {
                if (pressed == _memberPoliciesButtons[i])
                {
                    _selectedType = i;
                    _memberPoliciesButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOn");
                }
                else
                    _memberPoliciesButtons[i].image.color = AssetHolder<ColorHolder>.Instance.GetColorByName("GuildCreationButtonOff");
            }
        }

        public void OnLevelSelectChange()
        {
            // The cast drops the fraction, so a value of 4.7 selects level 4.
            _selectedLevel = (int)_levelSelector.value;
            _levelAmount.text = _selectedLevel.ToString();
        }

        /// <summary>
        /// Only shows or hides rows that already exist; no new discovery or search is started.
        /// </summary>
        public void OnJoinableOnlyToggle(bool isOn)
        {
            _showOnlyJoinable = isOn;
            FilterGuildList(_showOnlyJoinable);
        }
        #endregion

        #region Search Logic
        /// <summary>
        /// Opens the suggestions tab: clears every row and the search form, stops running work and
        /// starts default discovery.
        /// </summary>
        public void OnSuggestedClick()
        {
            _selectedTab = SelectedTab.Suggestion;
            Clear();
            SetButtonColors(0);
            _guildListContainer.SetActive(true);
            _searchParamsContainer.SetActive(false);
            _requestsTitle.SetActive(false);
            _invitationsTitle.SetActive(false);
            // Any earlier discovery or search run is stopped through its stored handle, so it
            // cannot call its completion callback on this tab.
            StopDiscovery();
            _loadingIndicator.SetActive(true);
            _discoveryRoutine = StartCoroutine(_guildController.CoDefaultGuildDiscovery(SuggestionSearchCompleted));
        }

        /// <summary>
        /// The loading indicator is hidden only when a routine was actually running, so calling
        /// this when idle leaves the indicator alone.
        /// </summary>
        private void StopDiscovery()
        {
            if (_discoveryRoutine != null)
            {
                StopCoroutine(_discoveryRoutine);
                _discoveryRoutine = null;
                _loadingIndicator.SetActive(false);
            }
            if (_searchRoutine != null)
            {
                StopCoroutine(_searchRoutine);
                _searchRoutine = null;
                _loadingIndicator.SetActive(false);
            }
        }

        /// <summary>
        /// May be called more than once per discovery run; each call throws away all three row
        /// groups and rebuilds only from the guilds passed in. The indicator stays on until a call
        /// arrives with last set.
        /// </summary>
        private void SuggestionSearchCompleted(List<GuildDiscovery> guilds, bool last)
        {
            ClearGuildItems();
            ClearGuildInviteItems();
            ClearGuildRequestItems();

            if (last)
                _loadingIndicator.SetActive(false);

            // With no guilds the rows stay empty and no suggestion analytics are sent.
            if (guilds == null || guilds.Count == 0)
            {
                return;
            }

            for (int i = 0; i < guilds.Count; i++)
            {
                AddGuildInfo(guilds[i]);
            }

            // The filter runs before analytics so the event lists only rows that are visible.
            FilterGuildList(_showOnlyJoinable);

            SendSuggestionAnalytics();
        }



        /// <summary>
        /// Handles search callbacks the same way suggestions are handled, but sends search
        /// analytics instead.
        /// </summary>
        private void SearchCompleted(List<GuildDiscovery> guilds, bool last)
        {
            ClearGuildItems();
            ClearGuildInviteItems();
            ClearGuildRequestItems();

            if (last)
                _loadingIndicator.SetActive(false);

            if (guilds == null || guilds.Count == 0)
            {
                return;
            }

            for (int i = 0; i < guilds.Count; i++)
            {
                AddGuildInfo(guilds[i]);
            }

            FilterGuildList(_showOnlyJoinable);

            SendSearchAnalytics();
        }

        /// <summary>
        /// Only rows that are active in the hierarchy are counted, so rows hidden by the joinable
        /// filter are left out. The ids are joined with semicolons, so ids A and B give "A;B".
        /// </summary>
        private void SendSuggestionAnalytics()
        {
            _suggestedGuildIds.Clear();
            for (int i = 0; i < _guildItems.Count; i++)
            {
                if (_guildItems[i].gameObject.activeInHierarchy)
                    _suggestedGuildIds.Add(_guildItems[i].Guild.GuildId.ToString());
            }
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Social_SuggestedGuilds, string.Join(";", _suggestedGuildIds.ToArray())));
        }

        /// <summary>
        /// Sends the visible request rows as a semicolon-joined list of guild ids.
        /// </summary>
        private void SendRequestAnalytics()
        {
            _requestGuildIds.Clear();
            for (int i = 0; i < _guildRequestItems.Count; i++)
            {
                if (_guildRequestItems[i].gameObject.activeInHierarchy)
                    _requestGuildIds.Add(_guildRequestItems[i].Guild.GuildId.ToString());
            }
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Social_PendingRequests, string.Join(";", _requestGuildIds.ToArray())));
        }

        /// <summary>
        /// Sends the visible invitation rows as a semicolon-joined list of guild ids.
        /// </summary>
        private void SendInviteAnalytics()
        {
            _invitesGuildIds.Clear();
            for (int i = 0; i < _guildInviteItems.Count; i++)
            {
                if (_guildInviteItems[i].gameObject.activeInHierarchy)
                    _invitesGuildIds.Add(_guildInviteItems[i].Guild.GuildId.ToString());
            }
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Social_GuildInvitations, string.Join(";", _invitesGuildIds.ToArray())));
        }

        /// <summary>
        /// Uses the same id list as the suggestion analytics, so that list always holds whichever
        /// of the two events was sent last.
        /// </summary>
        private void SendSearchAnalytics()
        {
            _suggestedGuildIds.Clear();//reusing creation from suggested
            for (int i = 0; i < _guildItems.Count; i++)
            {
                if (_guildItems[i].gameObject.activeInHierarchy)
                    _suggestedGuildIds.Add(_guildItems[i].Guild.GuildId.ToString());
            }
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Social_SearchGuildResults, string.Join(";", _suggestedGuildIds.ToArray())));
        }

        
        /// <summary>
        /// Adds one result row, unless a row for the same GuildId already exists in the results;
        /// rows marked as requested are guilds already present in the player's join requests.
        /// </summary>
        private void AddGuildInfo(GuildDiscovery guild)
        {
            //Dubble catch
            for (int i = 0; i < _guildItems.Count; i++)
            {
                if (_guildItems[i].Guild.GuildId == guild.GuildId) return;
            }

            var isRequested = false;
            // A linear scan over the request keys; the flag is set if any key matches and is
            // passed as the second Init argument.
            var reqs = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.Keys.ToArray();
            for (int i = 0; i < reqs.Length; i++)
            {
                if(reqs[i] == guild.GuildId)
                {
                    isRequested = true;
                }
            }
            var newInfo = Instantiate(_guildResultsPrefab, _guildResultsContainer.transform);

            newInfo.Init(guild, isRequested, false);

            _guildItems.Add(newInfo);
        }

        /// <summary>
        /// A row is visible if the player can join it with their level and the config member cap,
        /// or if the filter is off; with the filter off every row shows.
        /// </summary>
        private void FilterGuildList(bool showJoinableOnly)
        {
            for (int i = 0; i < _guildItems.Count; i++)
            {
                var activeItem = _guildItems[i];
                activeItem.gameObject.SetActive(activeItem.CanJoin(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level, _config.GuildMemberCap) || !showJoinableOnly);
            }
        }


        /// <summary>
        /// Switches to the search form; running work is stopped so late results cannot land behind
        /// the form, but existing rows are not destroyed.
        /// </summary>
        public void OnSearchViewClick()
        {
            _selectedTab = SelectedTab.SearchInput;
            StopDiscovery();
            SetButtonColors(1);
            _guildListContainer.SetActive(false);
            _searchParamsContainer.SetActive(true);
        }

        public void OnSearchButtonClick()
        {
            // Checks the raw text length: "ab" is rejected with a popup naming the minimum, and
            // "abc" is searched.
            if (_searchTerm.text.Length < _minSearchTerm)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive, popup => popup.Init(Localization.Instance.GetText("LOC_UI_GUILD_SEARCH_MIN_WARNING_TITLE"), Localization.Instance.GetText("LOC_UI_GUILD_SEARCH_MIN_WARNING_INFO{min}", _minSearchTerm), Localization.Instance.GetText("LOC_UI_OK"), null, null));
                return;
            }
            _selectedTab = SelectedTab.SearchResults;
            _guildListContainer.SetActive(true);
            _searchParamsContainer.SetActive(false);
            _requestsTitle.SetActive(false);
            _invitationsTitle.SetActive(false);
            // Earlier runs are stopped through their stored handles, as for the suggestion tab.
            StopDiscovery();
            _loadingIndicator.SetActive(true);
            // Ambition and type indices become enum values by cast; the level is passed as-is and
            // is 0 after a reset.
            _searchRoutine = StartCoroutine(_guildController.CoDiscoverGuildsByName(SearchCompleted, _searchTerm.text, (GuildPurpose)_selectedAmbition, (GuildJoinType)_selectedType, _selectedLevel));
        }
        #region InvitationsRequests
        /// <summary>
        /// Opens the invitations tab: clears all rows and the search form, then asks for guild info
        /// for every invitation and request, and shows both titles.
        /// </summary>
        public void OnInvitationsClick()
        {
            _selectedTab = SelectedTab.Invites;
            StopDiscovery();
            Clear();
            SetButtonColors(2);
            _guildListContainer.SetActive(true);
            _searchParamsContainer.SetActive(false);

            UpdateInvitations();
            UpdateRequests();

            _requestsTitle.SetActive(true);
            _invitationsTitle.SetActive(true);

            //Analytics
            SendInviteAnalytics();
            SendRequestAnalytics();
        }
        #endregion

        public void OnCreateClick()
        {
            // Opened additively, so this popup stays open beneath the creation popup.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildCreationPopup>(PopupManager.OpenFlags.Additive, obj => obj.Init());
        }

        /// <summary>
        /// The invitation badge is refreshed after every guild command, but the rows are rebuilt
        /// only while the invites tab is shown.
        /// </summary>
        private void OnGuildCommandExecuted(ISharedCommand obj)
        {
            UpdateInvitationNotification();

            if (_selectedTab != SelectedTab.Invites)
                return;

            UpdateInvitations();
            UpdateRequests();
        }

        /// <summary>
        /// Rebuilds request rows from the player's join request keys; a lookup that fails adds no
        /// row.
        /// </summary>
        private void UpdateRequests()
        {
            ClearGuildRequestItems();

            var requests = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.Keys.ToArray();
            for (int i = 0; i < requests.Length; i++)
            {
                _guildController.GetGuildInfoById(requests[i], (guild, success) =>
                    {
                        if (success)
                        {

                            var newInfo = Instantiate(_guildResultsPrefab, _guildResultsContainer.transform);
                            // Each new row goes directly below the title, so later arrivals appear
                            // above earlier ones: with the title at index 5, the first row goes to
                            // 6, and the second also goes to 6, which pushes the first to 7.
                            newInfo.gameObject.transform.SetSiblingIndex(_requestsTitle.transform.GetSiblingIndex() + 1);
                            // Flags here mark the row as a request, the same position that
                            // AddGuildInfo uses for its requested flag.
                            newInfo.Init(guild, true, false);

                            _guildRequestItems.Add(newInfo);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Any inbox change rebuilds invitation rows even when another tab is shown, and refreshes
        /// the badge.
        /// </summary>
        private void OnInboxChanged(Guid arg1, InboxModel arg2)
        {
            UpdateInvitations();
            UpdateInvitationNotification();
        }

        /// <summary>
        /// Rebuilds invitation rows from the inbox invitation keys, placing each row just below the
        /// invitations title in the same reversed-arrival order as requests.
        /// </summary>
        private void UpdateInvitations()
        {
            ClearGuildInviteItems();

            var inbox = SingletonMonoBehaviour<GameManager>.Instance.InboxController.Inbox;
            var inviteKeys = inbox.GuildInvitations.Keys.ToArray();
            for (int i = 0; i < inviteKeys.Length; i++)
            {
                _guildController.GetGuildInfoById(inviteKeys[i], (guild, success) =>
                    {
                        if (success)
                        {

                            var newInfo = Instantiate(_guildResultsPrefab, _guildResultsContainer.transform);
                            newInfo.gameObject.transform.SetSiblingIndex(_invitationsTitle.transform.GetSiblingIndex() + 1);
                            // The third flag marks the row as an invitation, in contrast to the
                            // request rows above.
                            newInfo.Init(guild, false, true);

                            _guildInviteItems.Add(newInfo);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The badge is hidden first and shown again only for a positive count; when it is hidden
        /// the old count text is left in place.
        /// </summary>
        private void UpdateInvitationNotification()
        {
            _invitationsNotification.SetActive(false);

            var count = SingletonMonoBehaviour<GameManager>.Instance.InboxController.Inbox.GuildInvitations.Count;

            if (count > 0)
            {
                _invitationsNotification.SetActive(true);
                _invitationsAmount.text = count.ToString();
            }
        }

        /// <summary>
        /// Creating a guild is allowed only in state None. On reaching Normal, requests,
        /// invitations and the badge are rebuilt whatever tab is shown; the loading indicator is
        /// not changed here.
        /// </summary>
        private void OnGuildStateChanged(GuildState state, GuildController controller)
        {
            _createGuildButton.interactable = (state == GuildState.None);

            if(state == GuildState.Normal)
            {
                UpdateRequests();
                UpdateInvitations();
                UpdateInvitationNotification();
            }
        }
        #endregion
        #region UX
        public void OnCloseClicked()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildBrowsingPopup>();
        }

        /// <summary>
        /// Resets the search form to the first ambition and type button, level 0 and joinable-only
        /// off, then makes every remaining result row visible again.
        /// </summary>
        private void ClearSearchParams()
        {
            _searchTerm.text = string.Empty;

            OnAmbitonToggle(_ambitionPoliciesButtons[0]);
            OnTypeToggle(_memberPoliciesButtons[0]);

            _selectedLevel = 0;
            _levelSelector.value = _selectedLevel;
            _levelAmount.text = _selectedLevel.ToString();

            _showOnlyJoinable = false;
            _showJoinableOnly.isOn = _showOnlyJoinable;

            FilterGuildList(_showOnlyJoinable);
        }

        /// <summary>
        /// Unity's Destroy removes the objects at the end of the frame, while the list is emptied
        /// at once so no later code reaches the destroyed rows.
        /// </summary>
        private void ClearGuildItems()
        {
            for (int i = 0; i < _guildItems.Count; i++)
            {
                Destroy(_guildItems[i].gameObject);
            }
            _guildItems.Clear();
        }
        private void ClearGuildInviteItems()
        {
            for (int i = 0; i < _guildInviteItems.Count; i++)
            {
                Destroy(_guildInviteItems[i].gameObject);
            }
            _guildInviteItems.Clear();
        }
        private void ClearGuildRequestItems()
        {
            for (int i = 0; i < _guildRequestItems.Count; i++)
            {
                Destroy(_guildRequestItems[i].gameObject);
            }
            _guildRequestItems.Clear();
        }

        /// <summary>
        /// Clears all three row groups and also resets the search form, so every tab change that
        /// calls this discards typed search settings.
        /// </summary>
        private void Clear()
        {
            ClearGuildItems();
            ClearGuildInviteItems();
            ClearGuildRequestItems();
            ClearSearchParams();
        }

        /// <summary>
        /// The null checks cover a popup destroyed before Init ran, when no handlers were added.
        /// </summary>
        public void OnDestroy()
        {
            Clear();

            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildCommandExecuted -= OnGuildCommandExecuted;
                _guildController.GuildRequestsChanged -= OnGuildRequestsChanged;
            }

            if (_inboxController != null)
            {
                _inboxController.InboxChanged -= OnInboxChanged;
            }
        }
        #endregion
        /// <summary>
        /// SearchInput is the search form view and SearchResults is the view after a search has
        /// run; events that depend on the tab treat the two differently.
        /// </summary>
        private enum SelectedTab
        {
            Suggestion,
            SearchInput,
            SearchResults,
            Invites
        }
    }
}
