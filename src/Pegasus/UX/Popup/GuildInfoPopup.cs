/*
 * Shows one guild's details in a popup: its name and badge, funding progress, stats and member
 * list. For the player's own guild it also shows pending join requests and sent invites, and for
 * any other guild it shows a join, request, cancel or accept button. Init stores the guild id and
 * subscribes to the shared guild controller's state and command events, and it builds the view
 * only while the controller is in the None or Normal state. UpdateVisuals fetches the guild data
 * asynchronously and passes it to UpdateGuildVisuals, which fetches player infos for the members.
 * All member, request and invite rows are instantiated under one container, are tracked in three
 * lists and are destroyed by the Clear methods before a rebuild or when the popup is destroyed.
 */
namespace Pegasus.UX.Popup
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Guilds;
	using Pegasus.Content;
	using Pegasus.Model.Discovery;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using Pegasus.Model.Guilds;
	using Brivatec.Sdk;

	public class GuildInfoPopup : PopupBase
	{
		[SerializeField]
		private TextMeshProUGUI _name;

		[SerializeField]
		private Image _badgeIcon;

		[SerializeField]
		private Image _badgeStyle;

		[SerializeField]
		private Image _badgeColor;

		[SerializeField]
		private GameObject _guildBonusContainer;

		[SerializeField]
		private TextMeshProUGUI _description;

		[SerializeField]
		private TextMeshProUGUI _levelAndAmbition;

		[SerializeField]
		private TextMeshProUGUI _fundingForOwnLevel;

		[SerializeField]
		private Slider _fundingForLevelOwnBar;

		[SerializeField]
		private Image _nextLevelUnlock;

		[SerializeField]
		private TextMeshProUGUI _levelOwnProgress;

		[SerializeField]
		private TextMeshProUGUI _fundingForOtherLevel;

		[SerializeField]
		private Slider _fundingForLevelOtherBar;

		[SerializeField]
		private TextMeshProUGUI _levelOtherProgress;

		[SerializeField]
		private TextMeshProUGUI _weeklyChallengeTimeLeft;

		[SerializeField]
		private TextMeshProUGUI _membersTitle;

		[SerializeField]
		private TextMeshProUGUI _statsTitle;

		[SerializeField]
		private GameObject _memberTabContainer;

		[SerializeField]
		private GameObject _statsTabContainer;

		[SerializeField]
		private GameObject _memberQuickMenuContainer;

		[SerializeField]
		private GameObject _memberQuickMenuButtonContainer;

		[SerializeField]
		private Button _memberQuickMenuEditButton;

		[SerializeField]
		private GameObject _memberRightMenuContainer;

		[SerializeField]
		private GameObject _nonMemberRightMenuContainer;

		[SerializeField]
		private GameObject _friendsContainer;

		[SerializeField]
		private TextMeshProUGUI _joinDescription;

		[SerializeField]
		private TextMeshProUGUI _joinButtonText;

		[SerializeField]
		private Button _joinButton;

		[SerializeField]
		private TextMeshProUGUI _statWonLost;

		[SerializeField]
		private TextMeshProUGUI _statWeeklyBattles;

		[SerializeField]
		private TextMeshProUGUI _statWeeklyFunding;

		[SerializeField]
		private TextMeshProUGUI _statWeeklyChallenge;

		[SerializeField]
		private TextMeshProUGUI _statPreviousChallenge;

		[SerializeField]
		private TextMeshProUGUI _statAvgMemberLevel;

		[SerializeField]
		private GameObject _memberListContainer;

		[SerializeField]
		private GuildMemberListItem _memberListItemPrefab;

		[SerializeField]
		private GameObject _membersLoadingIndicator;

		[SerializeField]
		private GameObject _loadingIndicator;

		[SerializeField]
		private GameObject _requestNotification;

		[SerializeField]
		private TextMeshProUGUI _requestAmount;

		[SerializeField]
		private GameObject _requestListHeader;

		[SerializeField]
		private GameObject _inviteListHeader;

		[SerializeField]
		private GameObject _memberListHeader;

		
		/// <summary>
		/// Taken from the game manager in Init. Init and OnDestroy use this reference to
		/// unsubscribe the handlers, so it must stay the controller whose events were subscribed.
		/// </summary>
		private GuildController _guildController;

		/// <summary>
		/// Member rows created by UpdateGuildVisuals. ClearMembersList destroys their objects and
		/// empties this list before each rebuild.
		/// </summary>
		private List<GuildMemberListItem> _membersList = new List<GuildMemberListItem>();

		/// <summary>
		/// Request rows, each placed directly under the request header, owned and cleared the same
		/// way as the member rows.
		/// </summary>
		private List<GuildMemberListItem> _requestList = new List<GuildMemberListItem>();

		/// <summary>
		/// Invite rows, each placed directly under the invite header, owned and cleared the same
		/// way as the member rows.
		/// </summary>
		private List<GuildMemberListItem> _inviteList = new List<GuildMemberListItem>();

		/// <summary>
		/// Compared with the controller's GuildId to choose between the member and non-member
		/// layouts, and to decide whether requests and invites are shown at all.
		/// </summary>
		private Guid _guildId;

		private Pegasus.Model.Config _config;

		/// <summary>
		/// Last successful result of GetGuildInfoById. OnJoinClick reads it, so the join button
		/// depends on UpdateVisuals having completed successfully at least once.
		/// </summary>
		private GuildDiscovery _guildDiscovery;

		/// <summary>
		/// Set by OnLeaveClick so that the next change to the None state closes the popup instead
		/// of only redrawing it.
		/// </summary>
		private bool _isLeavingGuild;

		/// <summary>
		/// Safe to call again on a reused popup. It resets the leaving flag and detaches the
		/// handlers from the previous controller before attaching them to the current one, so each
		/// event reaches these handlers only once.
		/// </summary>
		public void Init(Guid guildId)
		{
			this._isLeavingGuild = false;
			this._guildId = guildId;
			// Takes the first entry of the config list. Only its GuildMemberCap is read, for the
			// members title.
			this._config = SingletonMonoBehaviour<Pegasus.GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.ConfigList>("BinaryGed/ConfigList")[0];

			if (this._guildController != null)
			{
				this._guildController.GuildStateChanged -= this.OnGuildStateChanged;
				this._guildController.GuildCommandExecuted -= this.OnGuildCommandExecuted;
			}

			this._guildController = SingletonMonoBehaviour<Pegasus.GameManager>.Instance.GuildController;
			this._guildController.GuildStateChanged += this.OnGuildStateChanged;
			this._guildController.GuildCommandExecuted += this.OnGuildCommandExecuted;

			// Any other state means a guild operation is still running. The loading indicator then
			// stays visible until OnGuildStateChanged sees None or Normal and redraws.
			if (this._guildController.GuildState == GuildState.None
				|| this._guildController.GuildState == GuildState.Normal)
			{
				this._loadingIndicator.SetActive(false);

				this.UpdateRequests();
				this.UpdateInvites();
				this.UpdateVisuals();
			}
			else
			{
				this._loadingIndicator.SetActive(true);
			}
		}

		/// <summary>
		/// Shows the loading indicator and requests the guild by id. On failure the callback only
		/// hides the indicator and leaves the existing content as it was. On success it caches the
		/// result, fills the shared visuals and chooses the right-hand menu. Both branches reset
		/// the view to the members tab and close the quick menu.
		/// </summary>
		private void UpdateVisuals()
		{
			this._loadingIndicator.SetActive(true);

			SingletonMonoBehaviour<Pegasus.GameManager>.Instance.GuildController.GetGuildInfoById(this._guildId, (GuildDiscovery guild, bool success) =>
			{
				if (success == false)
				{
					this._loadingIndicator.SetActive(false);
					return;
				}


				this._guildDiscovery = guild;

				this.UpdateGuildVisuals(guild);

				this._memberQuickMenuContainer.SetActive(false);

				// The member layout needs both a settled guild and this guild. For example, a
				// player in the Normal state who views another guild gets the non-member layout,
				// where the Open and RequestOnly buttons are disabled because the state is not
				// None.
				if (this._guildController.GuildState == GuildState.Normal
					&& this._guildId == this._guildController.GuildId)
				{
					// Update right menu
					this.SetTabSelection(false);
					this._memberRightMenuContainer.SetActive(true);
					this._nonMemberRightMenuContainer.SetActive(false);

					this._memberQuickMenuButtonContainer.SetActive(true);

					// The edit button is enabled if the player holds either of the two editing
					// rights.
					this._memberQuickMenuEditButton.interactable = this._guildController.CanEditDetails()
						|| this._guildController.CanEditOpenState();
				}
				else
				{
					// Update right menu
					this.SetTabSelection(false);
					this._memberRightMenuContainer.SetActive(false);
					this._nonMemberRightMenuContainer.SetActive(true);

					this._memberQuickMenuButtonContainer.SetActive(false);

					this._joinDescription.text = Localization.Instance.GetText("LOC_UI_GUILD_JOIN_DESCRIPTION{level}", guild.Level);
					this._friendsContainer.SetActive(false);

					this._joinDescription.text = Localization.Instance.GetText("LOC_UI_GUILD_JOIN_DESCRIPTION{level}", guild.LevelRequirement);

					// The checks run in a fixed order: the player's own outstanding join request
					// wins over an inbox invitation, and both win over the guild's join type.
					// OnJoinClick checks in the same order, so the label always matches the action
					// a click performs.
					if (SingletonMonoBehaviour<Pegasus.GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.ContainsKey(this._guildDiscovery.GuildId))
					{
						this._joinButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_CANCEL_REQUEST");
						this._joinButton.interactable = true;
					}
					else if (SingletonMonoBehaviour<Pegasus.GameManager>.Instance.InboxController.Inbox.GuildInvitations.ContainsKey(guild.GuildId))
					{
						this._joinButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_ACCEPT_INVITE");
						this._joinButton.interactable = true;
					}
					else
					{
						switch (guild.JoinType)
						{
							case GuildJoinType.Open:
								this._joinButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_JOIN_GUILD");
								// Joining is allowed only when the player has no guild.
								this._joinButton.interactable = SingletonMonoBehaviour<Pegasus.GameManager>.Instance.GuildController.GuildState == GuildState.None;
								break;
							case GuildJoinType.RequestOnly:
								this._joinButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_REQUEST_JOIN_GUILD");
								this._joinButton.interactable = SingletonMonoBehaviour<Pegasus.GameManager>.Instance.GuildController.GuildState == GuildState.None;
								break;
							// An invite-only guild replaces the description text and disables the
							// button. The button label keeps whatever text it had before.
							case GuildJoinType.InviteOnly:
								this._joinDescription.text = Localization.Instance.GetText("LOC_UI_GUILD_INVITE_ONLY", guild.LevelRequirement);
								this._joinButton.interactable = false;
								break;
						}
					}
				}

				this._loadingIndicator.SetActive(false);
			});
		}

		/// <summary>
		/// Shows exactly one of the two tab containers. The visible tab's title gets the active
		/// color from the color holder and the other title gets the inactive color.
		/// </summary>
		private void SetTabSelection(bool statsTab)
		{
			this._memberTabContainer.SetActive(!statsTab);
			this._statsTabContainer.SetActive(statsTab);

			this._statsTitle.color = AssetHolder<ColorHolder>.Instance.GetColorByName(statsTab ? "GuildInfoTabActive" : "GuildInfoTabInactive");
			this._membersTitle.color = AssetHolder<ColorHolder>.Instance.GetColorByName(!statsTab ? "GuildInfoTabActive" : "GuildInfoTabInactive");
		}

		private int GetDonationAmountForNextLevel(int level)
		{
			return 500;
		}

		private Sprite GetSkillUnlockForNextLevel(int level)
		{
			return null;
		}

		private void UpdateGuildVisuals(GuildDiscovery guild)
		{
			// Pads the id number to four digits: "Wolves" with id 7 becomes "Wolves#0007". PadLeft
			// never truncates, so a five-digit number keeps all its digits.
			this._name.text = guild.Name + "#" + guild.IdNumber.ToString().PadLeft(4, '0');
			// The badge ids are used directly as indexes into the badge data arrays.
			this._badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[guild.BadgeIconId];
			this._badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[guild.BadgeStyleId];
			this._badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[guild.BadgeColorId];

			this._guildBonusContainer.SetActive(false);

			this._description.text = guild.Description;

			this._levelAndAmbition.text = Localization.Instance.GetText("LOC_UI_GUILD_INFO_LEVEL_AND_AMBITION{level}{ambition}",
				guild.Level, 
				Localization.Instance.GetGuildAmbition(guild.Purpose));

			// The own and other funding sections show the same level + 1 target and the same
			// ratio. For example, 250 donated against a target of 1000 gives a bar value of 0.25
			// and the text "250/1000".
			this._fundingForOwnLevel.text = Localization.Instance.GetText("LOC_UI_GUILD_INFO_FUNDING{level}", guild.Level + 1);
			this._fundingForLevelOwnBar.value = (float)guild.DonationAmount / GetDonationAmountForNextLevel(guild.Level);
			this._levelOwnProgress.text = $"{guild.DonationAmount}/{GetDonationAmountForNextLevel(guild.Level)}";
			this._nextLevelUnlock.sprite = GetSkillUnlockForNextLevel(guild.Level);

			this._fundingForOtherLevel.text = Localization.Instance.GetText("LOC_UI_GUILD_INFO_FUNDING{level}", guild.Level + 1);
			this._fundingForLevelOtherBar.value = (float)guild.DonationAmount / GetDonationAmountForNextLevel(guild.Level);
			this._levelOtherProgress.text = $"{guild.DonationAmount}/{GetDonationAmountForNextLevel(guild.Level)}";

			// Written as won/lost, for example "12/3".
			this._statWonLost.text = $"{guild.StatsWon}/{guild.StatsLost}";
			this._statWeeklyBattles.text = guild.StatsWeeklyBattles.ToString();
			this._statWeeklyFunding.text = guild.StatsWeeklyFunding.ToString();
			this._statWeeklyChallenge.text = guild.StatsWeeklyChallenge.ToString();
			this._statPreviousChallenge.text = guild.StatsPreviousChallenge.ToString();

			// The title uses the guild's reported MemberCount and the config cap, not the number
			// of infos that come back later.
			this._membersTitle.text = Localization.Instance.GetText("LOC_UI_GUILD_INFO_MEMBERS{amount}{max}", guild.MemberCount, this._config.GuildMemberCap);
			this._membersLoadingIndicator.SetActive(true);

			// Asks for the infos of every key in MemberRanks. The callback clears the old rows
			// first so repeated refreshes do not stack rows. Each rank is looked up again in
			// MemberRanks by the returned PlayerId.
			SingletonMonoBehaviour<Pegasus.GameManager>.Instance.PlayerInfoController.GetPlayerInfos(guild.MemberRanks.Keys.Select(x => x).ToArray(), (infos) => 
			{
				int totalLevel = 0;
				this.ClearMembersList();

				for (int i = 0; i < infos.Count(); i++)
				{
					PlayerDataInfoDiscovery info = infos[i];
					GuildMemberListItem item = Instantiate(this._memberListItemPrefab, this._memberListContainer.transform);
					
					// Sums the levels for the average. For example, levels 10, 20 and 30 give 60 /
					// 3, shown as "20.0".
					totalLevel += info.PlayerLevel;
					item.Init(info, guild.MemberRanks[info.PlayerId], info.GuildDonations, false, false);

					this._membersList.Add(item);
				}

				this._statAvgMemberLevel.text = ((float)totalLevel / infos.Count()).ToString("0.0"); 

				this._membersLoadingIndicator.SetActive(false);
			});
		}

		/// <summary>
		/// Only commands that change join requests or invitations trigger a refresh. Every other
		/// command is ignored.
		/// </summary>
		private void OnGuildCommandExecuted(ISharedCommand command)
		{
			if (command is RequestJoinGuildSharedCommand
				|| command is CancelRequestJoinGuildSharedCommand
				|| command is AcceptJoinRequestSharedCommand
				|| command is RejectJoinRequestSharedCommand
				|| command is InviteToGuildSharedCommand
				|| command is AddGuildInviteSharedCommand
				|| command is CancelGuildInvitationCommandSharedCommand
				|| command is RejectGuildInvitationSharedCommand
				|| command is AddPlayerToInviteOnlyGuildSharedCommand)
			{
				this.UpdateRequests();
				this.UpdateInvites();
				this.UpdateVisuals();
				this._loadingIndicator.SetActive(false);
			}
		}

		/// <summary>
		/// Hides the header before the early return, so the header stays hidden while viewing
		/// another guild or while the state is not settled. Old invite rows are cleared only on the
		/// path that rebuilds them.
		/// </summary>
		private void UpdateInvites()
		{
			this._inviteListHeader.SetActive(false);

			if (this._guildController.GuildState != GuildState.Normal
				|| this._guildController.GuildId != this._guildId)
			{
				return;
			}

			this.ClearInviteList();

			int invites = this._guildController.GetSentInvitestCount();

			if (invites > 0)
			{
				this._inviteListHeader.SetActive(true);

				SingletonMonoBehaviour<Pegasus.GameManager>.Instance.PlayerInfoController.GetPlayerInfos(this._guildController.Guild.PendingInvites.Keys.Select(x => x).ToArray(), (infos) =>
				{
					for (int i = 0; i < infos.Count(); i++)
					{
						PlayerDataInfoDiscovery info = infos[i];
						GuildMemberListItem item = Instantiate(this._memberListItemPrefab, this._memberListContainer.transform);
						// Each new row is moved to just after the header, which pushes earlier
						// rows down. Infos A then B therefore end up ordered header, B, A.
						item.gameObject.transform.SetSiblingIndex(this._inviteListHeader.transform.GetSiblingIndex() + 1);
						// Invite rows get no rank and zero donations. Their two flags are false
						// then true, while request rows pass true then false and member rows pass
						// false for both.
						item.Init(info, GuildRank.None, 0, false, true);

						this._inviteList.Add(item);
					}
				});
			}
		}

		/// <summary>
		/// Works like UpdateInvites but for incoming join requests, and it also shows the
		/// notification badge with the count from the controller.
		/// </summary>
		private void UpdateRequests()
		{
			this._requestNotification.SetActive(false);
			this._requestListHeader.SetActive(false);

			if (this._guildController.GuildState != GuildState.Normal
				|| this._guildController.GuildId != this._guildId)
			{
				return;
			}

			this.ClearRequestList();

			int requests = this._guildController.GetPendingRequestCount();

			if (requests > 0)
			{
				this._requestNotification.SetActive(true);
				this._requestListHeader.SetActive(true);
				this._requestAmount.text = requests.ToString();

				SingletonMonoBehaviour<Pegasus.GameManager>.Instance.PlayerInfoController.GetPlayerInfos(this._guildController.Guild.PendingRequests.Keys.Select(x => x).ToArray(), (infos) =>
				{
					for (int i = 0; i < infos.Count(); i++)
					{
						PlayerDataInfoDiscovery info = infos[i];
						GuildMemberListItem item = Instantiate(this._memberListItemPrefab, this._memberListContainer.transform);
						// The same insertion as for invites: each row goes right after the request
						// header, so the rows appear in reverse order of the returned infos.
						item.gameObject.transform.SetSiblingIndex(this._requestListHeader.transform.GetSiblingIndex() + 1);
						item.Init(info, GuildRank.None, 0, true, false);

						this._requestList.Add(item);
					}
				});
			}
		}

		/// <summary>
		/// If a leave is pending and the state has reached None, the popup closes. Execution still
		/// continues to the redraw below, because None also counts as a settled state.
		/// </summary>
		private void OnGuildStateChanged(GuildState state, GuildController controller)
		{
			if (this._isLeavingGuild
				&& this._guildController.GuildState == GuildState.None)
			{
				// Left guild - close popup
				this._isLeavingGuild = false;
				SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildInfoPopup>();
			}

			if (this._guildController.GuildState == GuildState.None
				|| this._guildController.GuildState == GuildState.Normal)
			{
				this._loadingIndicator.SetActive(false);

				this.UpdateRequests();
				this.UpdateVisuals();
			}
			else
			{
				this._loadingIndicator.SetActive(true);
			}
		}

		public void OnStatsClick()
		{
			SetTabSelection(true);
		}

		public void OnMembersClick()
		{
			SetTabSelection(false);
		}

		public void OnMemberMenuClick()
		{
			// Uses activeInHierarchy, so a menu whose parent is inactive reads as closed, and a
			// click activates it.
			this._memberQuickMenuContainer.SetActive(!this._memberQuickMenuContainer.activeInHierarchy);
		}

		public void OnGuildFundingClick()
		{
			Debug.Log("OnGuildFundingClick");
		}

		public void OnGuildShopClick()
		{
			Debug.Log("OnGuildShopClick");
		}

		public void OnWeeklyChallengeClick()
		{
			Debug.Log("OnWeeklyChallengeClick");
		}

		// Members menu

		public void OnBrowseGuildsClick()
		{
			// Close this popup and open browsing popup
			SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildBrowsingPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (popup) =>
			{
				// This popup closes from inside the open callback, so it is removed only after the
				// browsing popup exists and has been initialized.
				popup.Init();
				SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildInfoPopup>();
			});
		}

		public void OnEditClick()
		{
			// Open editable guild creation popup
			SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildCreationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (popup) =>
			{
				// Init takes no arguments. The creation popup is opened additively on top, and
				// this popup stays open beneath it.
				popup.Init();
			});
		}

		public void OnLeaveClick()
		{			
			// The flag is set before LeaveGuild runs, so any state change raised during or after
			// that call already sees it.
			this._isLeavingGuild = true;
			this._guildController.LeaveGuild();
		}

		// Non-members menu

		public void OnJoinClick()
		{
			// Cancellation if request is found
			if (SingletonMonoBehaviour<Pegasus.GameManager>.Instance.PegasusModel.Player.GuildJoinRequests.ContainsKey(this._guildDiscovery.GuildId)) {
                // Cancels the pending request and redraws at once, so the button switches back to
                // its join label.
                this._guildController.CancelJoinRequest(this._guildId, true);
                this.UpdateVisuals();
                return;
            }

            if (SingletonMonoBehaviour<Pegasus.GameManager>.Instance.InboxController.Inbox.GuildInvitations.ContainsKey(this._guildDiscovery.GuildId))
            {
                // Accepts the invitation using the inbox entry stored under this guild's id.
                SingletonMonoBehaviour<Pegasus.GameManager>.Instance.GuildController.AcceptGuildInvite(this._guildDiscovery.GuildId, SingletonMonoBehaviour<Pegasus.GameManager>.Instance.InboxController.Inbox.GuildInvitations[this._guildDiscovery.GuildId]);
                return;
            }

            this._guildController.JoinGuild(this._guildDiscovery);

            // Only request-only guilds redraw here, so the button shows the cancel label once the
            // request is recorded in the player's join requests.
            if (this._guildDiscovery.JoinType == GuildJoinType.RequestOnly)
            {
                this.UpdateVisuals();
            }
		}

		public void OnCloseClicked()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Close<GuildInfoPopup>();
		}

		/// <summary>
		/// Destroys the rows of all three lists. Only OnDestroy calls it.
		/// </summary>
		private void Clear()
		{
			this.ClearMembersList();
			this.ClearRequestList();
			this.ClearInviteList();
		}

		private void ClearMembersList()
		{
			for (int i = 0; i < this._membersList.Count; i++)
			{
				// Unity's Destroy takes effect at the end of the frame. The list is still cleared
				// at once, so no later code reaches these rows through it.
				Destroy(this._membersList[i].gameObject);
			}

			this._membersList.Clear();
		}

		private void ClearRequestList()
		{
			for (int i = 0; i < this._requestList.Count; i++)
			{
				Destroy(this._requestList[i].gameObject);
			}

			this._requestList.Clear();
		}

		private void ClearInviteList()
		{
			for (int i = 0; i < this._inviteList.Count; i++)
			{
				Destroy(this._inviteList[i].gameObject);
			}

			this._inviteList.Clear();
		}

		/// <summary>
		/// Unity calls this when the popup object is destroyed. If Init never ran there is no
		/// controller and nothing to unsubscribe. Otherwise both handlers are removed so the
		/// long-lived controller keeps no reference to this popup.
		/// </summary>
		public void OnDestroy()
		{
			this.Clear();

			this._guildDiscovery = null;

			if (this._guildController == null)
				return;

			this._guildController.GuildStateChanged -= this.OnGuildStateChanged;
			this._guildController.GuildCommandExecuted -= this.OnGuildCommandExecuted;
		}
	}
}
