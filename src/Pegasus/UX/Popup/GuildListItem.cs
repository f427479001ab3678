/*
 * Displays one guild discovery entry as a list row and sends its button clicks to the guild
 * controller. Init stores the guild and two mode flags, then UpdateVisuals fills the texts and
 * badge sprites and picks which buttons to show. A pending request shows only a cancel button, an
 * invitation shows accept and decline, and any other row shows neither. OnClick opens the guild
 * info popup. OnClickAccept and OnClickReject choose their guild controller call from the same
 * flags. CanJoin is a separate eligibility check that reads only the stored guild and its
 * arguments.
 */
namespace Pegasus.UX.Popup
{
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Content;
	using Pegasus.Guilds;
	using Pegasus.Model.Discovery;
	using Pegasus.Model.Guilds;
	using Pegasus.UX;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildListItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _description;
		[SerializeField] private GameObject _friendContainer;
		[SerializeField] private TextMeshProUGUI _friendAmount;
		[SerializeField] private Image _friendPotrait1;
		[SerializeField] private Image _friendPotrait2;
		[SerializeField] private Image _friendPotrait3;
		[SerializeField] private TextMeshProUGUI _type;
		[SerializeField] private TextMeshProUGUI _level;
		[SerializeField] private TextMeshProUGUI _members;
		[SerializeField] private Image _badgeColor;
		[SerializeField] private Image _badgeStyle;
		[SerializeField] private Image _badgeIcon;
		[SerializeField] private Button _acceptButton;
		[SerializeField] private GameObject _rejectButton;
		[SerializeField] private TextMeshProUGUI _rejectButtonText;

		/// <summary>
		/// If both flags are set, request mode wins in UpdateVisuals but invitation mode wins in
		/// OnClickReject.
		/// </summary>
		private bool _isInvitation;
		private bool _isRequest;

		public GuildDiscovery Guild { get; protected set; }

		public void Init(GuildDiscovery guild, bool isRequest = false, bool isInvitation = false)
		{
			_isRequest = isRequest;
			_isInvitation = isInvitation;
			this.Guild = guild;
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			// Both buttons are hidden first so that a row which is initialised again doesn't keep
			// the buttons from its earlier mode.
			_acceptButton.gameObject.SetActive(false);
			_rejectButton.SetActive(false);

			if (_isRequest)
			{
				_rejectButton.SetActive(true);
				_rejectButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILD_CANCEL_REQUEST");
			}
			else if (_isInvitation)
			{
				_acceptButton.gameObject.SetActive(true);
				// Accept can be clicked only while the controller reports GuildState.None.
				_acceptButton.interactable = SingletonMonoBehaviour<GameManager>.Instance.GuildController.GuildState == GuildState.None;
				_rejectButton.SetActive(true);
				_rejectButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_DECLINE");
			}
			
			// The id number is zero-padded to at least four digits, so IdNumber 42 gives
			// "Name#0042", while 12345 is shown unchanged.
			_name.text = this.Guild.Name + "#" + this.Guild.IdNumber.ToString().PadLeft(4, '0');
			_description.text = this.Guild.Description;

			// The friend block stays hidden and its count is always formatted with 0.
			_friendContainer.SetActive(false);
			_friendAmount.text = Localization.Instance.GetText("LOC_UI_GUILD_ITEM_FRIEND_AMOUNT{amount}", 0);
			_level.text = Localization.Instance.GetText("LOC_UI_GUILD_ITEM_LEVEL{amount}", this.Guild.Level);
			_members.text = Localization.Instance.GetText("LOC_UI_GUILD_ITEM_MEMBERS{amount}", this.Guild.MemberCount);
			_type.text = Localization.Instance.GetGuildType(this.Guild.JoinType);

			// Each badge id indexes its asset list directly, so it must be within that list's
			// range.
			_badgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[this.Guild.BadgeIconId];
			_badgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[this.Guild.BadgeColorId];
			_badgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[this.Guild.BadgeStyleId];
		}

		/// <summary>
		/// Returns true only when the join type is InviteOnly or Open, the player's level is at
		/// least the guild's requirement, and the member count is below maxMembers. For example,
		/// with maxMembers 30 a guild of 30 fails, and a level-10 requirement fails for playerLevel
		/// 9.
		/// </summary>
		public bool CanJoin(int playerLevel, int maxMembers)
		{
			if (this.Guild.JoinType != GuildJoinType.InviteOnly &&
			    this.Guild.JoinType != GuildJoinType.Open)
			{
				return false;
			}

			if (this.Guild.LevelRequirement > playerLevel)
			{
				return false;
			}

			if (this.Guild.MemberCount >= maxMembers)
			{
				return false;
			}

			return true;
		}

		public void OnClick()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildInfoPopup>(
				PopupManager.OpenFlags.SortOnTop | 
				PopupManager.OpenFlags.Additive,
				popup => {
					popup.Init(this.Guild.GuildId);
				});
		}

		public void OnClickAccept()
		{
			// Accept does nothing while the guild state is Normal, or when this row is not an
			// invitation.
			if (SingletonMonoBehaviour<GameManager>.Instance.GuildController.GuildState == GuildState.Normal)
			{
				return;
			}

			if (!_isInvitation)
			{
				return;
			}

			// The invitation value is looked up in the inbox by guild id, so an invitation for
			// this guild must be present there.
			SingletonMonoBehaviour<GameManager>.Instance.GuildController.AcceptGuildInvite(
				this.Guild.GuildId,
				SingletonMonoBehaviour<GameManager>.Instance.InboxController.Inbox.GuildInvitations[this.Guild.GuildId]);
		}

		public void OnClickReject()
		{
			if (_isInvitation)
			{
				// Declining sends the guild id together with the local player's own inbox id.
				SingletonMonoBehaviour<GameManager>.Instance.GuildController.RejectGuildInvite(this.Guild.GuildId, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.InboxId);
			}
			else if (_isRequest)
			{
				SingletonMonoBehaviour<GameManager>.Instance.GuildController.CancelJoinRequest(this.Guild.GuildId, true);
			}
		}
	}
}
