using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Guilds;
using Pegasus.Model.Discovery;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Guild chat: one row per message of the guild's chat, oldest first, and a field to write a
    /// new one. The inbox (guild invitations, kick and ban notices) is the popup's second tab.
    /// Messages count as read while the popup shows them.
    /// </summary>
    public class ChatPopup : PopupBase
    {
        [SerializeField]
        private GameObject _chatContainer;

        [SerializeField]
        private Transform _messageContainer;

        [SerializeField]
        private TextMeshProUGUI _messagePrefab;

        [SerializeField]
        private TMP_InputField _messageInput;

        [SerializeField]
        private InboxPopup _inbox;

        private GuildController _guildController;
        private List<TextMeshProUGUI> _messageRows = new List<TextMeshProUGUI>();

        /// <summary>
        /// Safe to call again: the handler on an earlier controller is removed before subscribing.
        /// </summary>
        public void Init()
        {
            if (_guildController != null)
            {
                _guildController.Message -= OnMessage;
            }
            _guildController = SingletonMonoBehaviour<GameManager>.Instance.GuildController;
            _guildController.Message += OnMessage;
            Destroyed -= OnDestroyed;
            Destroyed += OnDestroyed;

            ClearMessages();
            List<GuildController.ChatMessage> messages = _guildController.Messages;
            for (int i = 0; i < messages.Count; i++)
            {
                AddMessageRow(messages[i]);
            }

            _inbox.Init();
            OnChatClick();

            _guildController.MarkAllChatMessagesAsRead();
        }

        public void OnChatClick()
        {
            _chatContainer.SetActive(true);
            _inbox.gameObject.SetActive(false);
        }

        public void OnInboxClick()
        {
            _chatContainer.SetActive(false);
            _inbox.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sends the typed text to the guild chat and empties the field; an empty field sends
        /// nothing. The message appears when the chat broker delivers it back.
        /// </summary>
        public void OnSendClick()
        {
            if (string.IsNullOrEmpty(_messageInput.text))
            {
                return;
            }
            _guildController.SendChatMessage(_messageInput.text);
            _messageInput.text = string.Empty;
        }

        public void OnCloseClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<ChatPopup>();
        }

        private void OnMessage(GuildController.ChatMessage message)
        {
            AddMessageRow(message);
            _guildController.MarkAllChatMessagesAsRead();
        }

        /// <summary>
        /// Messages from muted players get no row. The text is filled in once the names of the
        /// sender (and, for a system message, its target) are known.
        /// </summary>
        private void AddMessageRow(GuildController.ChatMessage message)
        {
            if (_guildController.Player.IsMuted(message.SenderId))
            {
                return;
            }

            TextMeshProUGUI row = Instantiate(_messagePrefab, _messageContainer);
            row.text = string.Empty;
            row.gameObject.SetActive(true);
            _messageRows.Add(row);

            bool isSystemMessage = message.Message.IsSystemMessage;
            Guid[] playerIds = isSystemMessage
                ? new Guid[] { message.Message.SenderId, message.Message.TargetId }
                : new Guid[] { message.SenderId };
            SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayerInfos(playerIds, infos =>
            {
                // The popup may have been closed while the names were looked up.
                if (row == null)
                {
                    return;
                }

                string senderName = infos[0] != null ? infos[0].PlayerName : string.Empty;
                string time = UXHelpers.DateTimeAgoChat(new TimeSpan((SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - message.Message.Time) * TimeSpan.TicksPerMillisecond));
                if (isSystemMessage)
                {
                    string targetName = infos[1] != null ? infos[1].PlayerName : string.Empty;
                    row.text = string.Format("<i>{0}</i> ({1})", Localization.Instance.GetSystemMessage(message.Message.SystemMessageType, senderName, targetName, message.Message.ItemIds), time);
                }
                else
                {
                    row.text = string.Format("<b>{0}</b> ({1}): {2}", senderName, time, message.Message.Message);
                }
            });
        }

        private void ClearMessages()
        {
            for (int i = 0; i < _messageRows.Count; i++)
            {
                Destroy(_messageRows[i].gameObject);
            }
            _messageRows.Clear();
        }

        /// <summary>
        /// Detaches from the long-lived controller so it stops calling into a destroyed popup.
        /// </summary>
        private void OnDestroyed()
        {
            if (_guildController != null)
            {
                _guildController.Message -= OnMessage;
            }
            ClearMessages();
        }
    }
}
