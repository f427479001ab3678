/*
 * Renders one inbox entry, which is a guild invitation, a kick notice or a ban notice, and handles
 * dismissing it. Each Init overload records the entry type and guild id, hides the server message
 * block and requests the guild's info. On success the callback fills the title, message and badge
 * sprites; on failure it destroys the row's GameObject. The invitation overload also fetches the
 * invitor's player info before it fills anything. OnClickDismiss acts according to the recorded
 * type, and OnClickInfo opens the guild info popup for the stored id.
 */
namespace Pegasus.UX.Popup
{
	using System;
	using Pegasus.Content;
	using Pegasus.Guilds;
	using Pegasus.Model.Discovery;
	using Pegasus.Model.Guilds;
	using TMPro;
	using UnityEngine;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using UnityEngine.UI;

	public class InboxListItem : MonoBehaviour
	{
		/// <summary>
		/// Set by whichever Init overload runs. If it stays None, OnClickDismiss matches no case
		/// and does nothing.
		/// </summary>
		private enum ItemType
		{
			None,
			GuildInvite,
			GuildBan,
			GuildKick
		}

		[SerializeField] private GameObject _inviteContainer;
		[SerializeField] private GameObject _newIndicator;
		[SerializeField] private TextMeshProUGUI _inviteTitle;
		[SerializeField] private TextMeshProUGUI _inviteMessage;
		[SerializeField] private TextMeshProUGUI _inviteDismissText;
		[SerializeField] private Image _guildBadgeColor;
		[SerializeField] private Image _guildBadgeStyle;
		[SerializeField] private Image _guildBadgeIcon;
		[SerializeField] private GameObject _serverMessageContainer;
		[SerializeField] private TextMeshProUGUI _serverMessageTitle;
		[SerializeField] private TextMeshProUGUI _serverMessage;
		[SerializeField] private TextMeshProUGUI _serverMessageTime;
		[SerializeField] private TextMeshProUGUI _serverMessageDismissText;

		private PendingGuildInvite _invite;
		private Guid _guildId;
		/// <summary>
		/// Read by OnClickDismiss to choose the controller call.
		/// </summary>
		private ItemType _itemType;

		public void Init(InboxModel.KickNotification notification, Guid guildId)
		{
			_itemType = ItemType.GuildKick;
			_guildId = guildId;
			_serverMessageContainer.SetActive(false);

			// The result arrives in a callback, so the invite container is shown only once the
			// info is returned. A failed lookup destroys the row instead.
			SingletonMonoBehaviour<GameManager>.Instance.GuildController.GetGuildInfoById(guildId, (info, success) =>
			{
				if (success)
				{
					_inviteContainer.SetActive(true);
					_inviteTitle.text = info.Name;
					_inviteMessage.text = Localization.Instance.GetText("LOC_UI_GUILD_KICK_NOTIFICATION");

					// Each badge id indexes its asset list directly, so it must be within that
					// list's range.
					_guildBadgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[info.BadgeIconId];
					_guildBadgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[info.BadgeColorId];
					_guildBadgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[info.BadgeStyleId];
				}
				else
				{
					Destroy(gameObject);
				}
			});
		}

		public void Init(InboxModel.BanNotification notification, Guid guildId)
		{
			_itemType = ItemType.GuildBan;
			_guildId = guildId;
			_serverMessageContainer.SetActive(false);
			SingletonMonoBehaviour<GameManager>.Instance.GuildController.GetGuildInfoById(guildId, (info, success) =>
			{
				if (success)
				{
					_inviteContainer.SetActive(true);
					_inviteTitle.text = info.Name;
					_inviteMessage.text = Localization.Instance.GetText("LOC_UI_GUILD_BAN_NOTIFICATION");

					_guildBadgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[info.BadgeIconId];
					_guildBadgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[info.BadgeColorId];
					_guildBadgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[info.BadgeStyleId];
				}
				else
				{
					Destroy(gameObject);
				}
			});
		}
		
		public void Init(PendingGuildInvite invite, Guid guildId)
		{
			_itemType = ItemType.GuildInvite;
			_invite = invite;
			_guildId = guildId;
			_serverMessageContainer.SetActive(false);
			SingletonMonoBehaviour<GameManager>.Instance.GuildController.GetGuildInfoById(guildId, (info, success) =>
			{
				if (success)
				{
					// This fetch is nested, so the invitation row is filled only after both the
					// guild info and the invitor's info arrive.
					SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayerInfo(_invite.InvitorId.ToString(), playerInfo =>
					{
						_inviteContainer.SetActive(true);
						_inviteTitle.text = info.Name;
						// The age is Pipeline.Time minus the invite time, scaled by
						// TicksPerMillisecond, so both values are in milliseconds. For example, a
						// difference of 60000 becomes a one-minute TimeSpan.
						_inviteMessage.text = Localization.Instance.GetText(
							"LOC_UI_INVITATION_MESSAGE{sender}{time}",
							playerInfo.PlayerName, 
							UXHelpers.DateTimeAgoChat(new TimeSpan((SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - _invite.Time) * TimeSpan.TicksPerMillisecond)));

						_guildBadgeIcon.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeIcons[info.BadgeIconId];
						_guildBadgeColor.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeColors[info.BadgeColorId];
						_guildBadgeStyle.sprite = AssetHolder<GuildBadgeData>.Instance.BadgeStyles[info.BadgeStyleId];
					});
				}
				else
				{
					Destroy(gameObject);
				}
			});
		}

		public void OnClickDismiss()
		{
			// An invitation is rejected by guild id with the local player's inbox id. The kick and
			// ban cases call clear methods that take no id or entry.
			switch (_itemType)
			{
				case ItemType.GuildInvite:
					SingletonMonoBehaviour<GameManager>.Instance.GuildController.RejectGuildInvite(_guildId, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.InboxId);
					break;
				case ItemType.GuildKick:
					SingletonMonoBehaviour<GameManager>.Instance.InboxController.ClearKickNotifications();
					break;
				case ItemType.GuildBan:
					SingletonMonoBehaviour<GameManager>.Instance.InboxController.ClearBanNotifications();
					break;
			}
		}

		public void OnClickInfo()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Open<GuildInfoPopup>(
				PopupManager.OpenFlags.Additive,
				popup => { popup.Init(_guildId); });
		}
	}
}
