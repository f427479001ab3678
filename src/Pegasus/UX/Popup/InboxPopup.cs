/*
 * Lists the player's inbox as rows built from one prefab, and rebuilds the whole list whenever the
 * inbox controller raises InboxChanged. Init subscribes to that event, first removing the handler
 * from any earlier controller so that repeated calls don't stack subscriptions. OnDestroy
 * unsubscribes and destroys the rows. UpdateVisuals always clears the existing rows, then adds
 * invitations, kick notices and ban notices, in that order.
 */
namespace Pegasus.UX.Popup
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Guilds;
	using Pegasus.Model.Discovery;
	using Pegasus.Model.Guilds;
	using UnityEngine;
	using UnityEngine.UI;

	public class InboxPopup : PopupBase
	{
		[SerializeField] private GameObject _inboxContainer;
		[SerializeField] private InboxListItem _inboxItemPrefab;

		/// <summary>
		/// Every row this popup created, kept so they can be destroyed on a rebuild, on Clear or on
		/// destroy.
		/// </summary>
		private List<InboxListItem> _inboxMessages = new List<InboxListItem>();
		private InboxController _inboxController;
		
		public void Init()
		{
			if (_inboxController != null)
			{
				_inboxController.InboxChanged -= OnInboxChanged;
			}
			_inboxController = SingletonMonoBehaviour<GameManager>.Instance.InboxController;
			_inboxController.InboxChanged += OnInboxChanged;

			UpdateVisuals();
		}

		private void OnDestroy()
		{
			if (_inboxController != null)
			{
				_inboxController.InboxChanged -= OnInboxChanged;
			}
			
			// Unsubscribing before clearing stops a late InboxChanged from rebuilding rows on a
			// popup that is being destroyed.
			Clear();
		}

		public void Clear()
		{
			ClearInboxItems();
		}

		private void ClearInboxItems()
		{
			for (int i = 0; i < _inboxMessages.Count; i++)
			{
				Destroy(_inboxMessages[i].gameObject);
			}
			_inboxMessages.Clear();
		}

		private void OnInboxChanged(Guid playerId, InboxModel inbox)
		{
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			ClearInboxItems();
			
			// The keys are copied to an array so the loop works on a snapshot and indexes the
			// dictionary by each copied key.
			var keys = _inboxController.Inbox.GuildInvitations.Keys.ToArray();
			for (int i = 0; i < keys.Length; i++)
			{
				var guildItem = Instantiate(_inboxItemPrefab, _inboxContainer.transform);
				guildItem.Init(_inboxController.Inbox.GuildInvitations[keys[i]], keys[i]);
				_inboxMessages.Add(guildItem);
			}

			// A null kick list yields no kick rows. The ban list below has no such check, so it
			// must be non-null here.
			for (int i = 0; _inboxController.Inbox.GuildKickNotifications != null && i < _inboxController.Inbox.GuildKickNotifications.Count; i++)
			{
				var kickItem = Instantiate(_inboxItemPrefab, _inboxContainer.transform);
				kickItem.Init(_inboxController.Inbox.GuildKickNotifications[i], _inboxController.Inbox.GuildKickNotifications[i].GuildId);
				_inboxMessages.Add(kickItem);
			}
			
			for (int i = 0; i < _inboxController.Inbox.GuildBanNotifications.Count; i++)
			{
				var banItem = Instantiate(_inboxItemPrefab, _inboxContainer.transform);
				banItem.Init(_inboxController.Inbox.GuildBanNotifications[i], _inboxController.Inbox.GuildBanNotifications[i].GuildId);
				_inboxMessages.Add(banItem);
			}
		}

		public void OnClickClose()
		{
			// The rows are destroyed before the close request is made.
			Clear();
			SingletonMonoBehaviour<PopupManager>.Instance.Close<ChatPopup>();
		}
	}
}
