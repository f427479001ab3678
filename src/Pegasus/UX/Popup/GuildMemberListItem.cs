/*
 * Shows one player in a guild list, either as a current member with stats and online status or as
 * a pending join request or outgoing invite with action buttons. Init stores the player info,
 * rank, funding and two mode flags, then UpdateVisuals sets every field. The accept and decline
 * handlers pass the player's id and inbox id to the guild controller, and the mode flags decide
 * which call is made.
 */
namespace Pegasus.UX.Popup
{
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Model.Discovery;
	using Pegasus.Model.Guilds;
	using Pegasus.UX;
	using Pegasus.Utils;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildMemberListItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _rank;
		[SerializeField] private TextMeshProUGUI _challengePoints;
		[SerializeField] private TextMeshProUGUI _funding;
		[SerializeField] private TextMeshProUGUI _level;
		[SerializeField] private GameObject _onlineIndicator;
		[SerializeField] private Image _portrait;
		[SerializeField] private GameObject _statsContainer;
		[SerializeField] private GameObject _buttonsContainer;
		[SerializeField] private Button _acceptButton;
		[SerializeField] private Button _declineButton;
		[SerializeField] private TextMeshProUGUI _declineButtonText;

		private PlayerDataInfoDiscovery _info;
		private GuildRank _guildRank;
		private int _guildFunding;

		/// <summary>
		/// If both flags are set, request mode wins in UpdateVisuals and in OnClickDecline.
		/// </summary>
		private bool _isRequest;
		private bool _isInvite;

		public void Init(PlayerDataInfoDiscovery info, GuildRank rank, int funding, bool isRequest = false, bool isInvite = false)
		{
			_isInvite = isInvite;
			_isRequest = isRequest;
			_guildRank = rank;
			_guildFunding = funding;
			_info = info;
			UpdateVisuals();
		}

		public void UpdateVisuals()
		{
			_name.text = _info.PlayerName;

			// The stats and the buttons are mutually exclusive: member rows get stats, while
			// request and invite rows get buttons.
			_statsContainer.SetActive(!_isRequest && !_isInvite);
			_buttonsContainer.SetActive(_isRequest || _isInvite);

			// Offline time is the difference between the pipeline clock and the player's last
			// online time. The member branches below compare it against 90000.
			long memberOfflineTime = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - _info.LastOnlineTime;

			if (_isRequest)
			{
				_declineButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_DECLINE");
				// On a request row, decline and accept are enabled by the same CanAccept result.
				_declineButton.interactable = SingletonMonoBehaviour<GameManager>.Instance.GuildController.CanAccept();
				_acceptButton.gameObject.SetActive(true);
				_acceptButton.interactable = SingletonMonoBehaviour<GameManager>.Instance.GuildController.CanAccept();
				_onlineIndicator.SetActive(false);
				_rank.text = string.Empty;
			}
			else if (_isInvite)
			{
				_declineButtonText.text = Localization.Instance.GetText("LOC_UI_CANCEL");
				// The invite row has no accept button, and its cancel button is enabled by
				// CanInvite for this player.
				_declineButton.interactable = SingletonMonoBehaviour<GameManager>.Instance.GuildController.CanInvite(_info.PlayerId);
				_acceptButton.gameObject.SetActive(false);
				_onlineIndicator.SetActive(false);
				_rank.text = string.Empty;
			}
			else if (memberOfflineTime < 90000)
			{
				_onlineIndicator.SetActive(true);
				_rank.text = Localization.Instance.GetGuildMemberRank(_guildRank);
			}
			else
			{
				_onlineIndicator.SetActive(false);
				_rank.text = Localization.Instance.GetText(
					"LOC_UI_GUILD_LAST_ONLINE{rank}{time}", 
					Localization.Instance.GetGuildMemberRank(_guildRank),
					UXHelpers.FormatTime(memberOfflineTime));
			}

			// Challenge points are always shown as 0.
			_challengePoints.text = "0";
			_funding.text = _guildFunding.ToString();
			_level.text = _info.PlayerLevel.ToString();
			// The portrait is set asynchronously from the player's leader character id.
			IconHolderAssetBundle<CharacterRosterIconHolder, BaseIconData>.AsyncSetIcon(_portrait, _info.LeaderCharacterId);
		}

		public void OnClick()
		{
		}
		
		public void OnClickAccept()
		{
			SingletonMonoBehaviour<GameManager>.Instance.GuildController.AcceptJoinRequest(_info.PlayerId, _info.InboxId);
		}

		public void OnClickDecline()
		{
			if (_isRequest)
			{
				SingletonMonoBehaviour<GameManager>.Instance.GuildController.RejectJoinRequest(_info.PlayerId, _info.InboxId);
			}
			else if (_isInvite)
			{
				SingletonMonoBehaviour<GameManager>.Instance.GuildController.CancelGuildInvite(_info.PlayerId, _info.InboxId);
			}
		}
	}
}
