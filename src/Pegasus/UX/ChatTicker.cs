using QuareTor.Sdk.Core;
using Pegasus.Guilds;
using TMPro;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// One line on the HUD showing the latest guild chat message. GameManager creates one and moves
    /// it under each HUD that has a ticker position.
    /// </summary>
    public class ChatTicker : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;

        private GuildController _guildController;

        public void Init()
        {
            Unsubscribe();
            _guildController = SingletonMonoBehaviour<GameManager>.Instance.GuildController;
            _text.text = string.Empty;
            if (_guildController == null)
            {
                return;
            }

            _guildController.Message += OnMessage;
            if (_guildController.Messages.Count > 0)
            {
                OnMessage(_guildController.Messages[_guildController.Messages.Count - 1]);
            }
        }

        private void OnMessage(GuildController.ChatMessage message)
        {
            _text.text = message.Message.Message;
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (_guildController != null)
            {
                _guildController.Message -= OnMessage;
                _guildController = null;
            }
        }
    }
}
