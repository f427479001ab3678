using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Shown to a player without a name: the player picks one of the player characters from the
    /// config (Config.PlayerCharacters) and enters a name. Confirming stores both, updates the
    /// player's discovery info, closes the popup and calls the callback given to Init.
    /// </summary>
    public class PlayerCharacterSelectionPopup : PopupBase
    {
        private const int MAXIMUM_NAME_LENGTH = 16;

        [SerializeField] private TMP_InputField _nameInput;
        [SerializeField] private TextMeshProUGUI _characterName;
        [SerializeField] private Button _confirmButton;
        [SerializeField] private TextMeshProUGUI _errorText;

        private Action _onDone;
        private string[] _characterIds = new string[0];
        private int _selectedIndex;

        public string SelectedCharacterId
        {
            get { return _characterIds.Length > 0 ? _characterIds[_selectedIndex] : null; }
        }

        public void Init(Action onDone)
        {
            _onDone = onDone;
            _nameInput.characterLimit = MAXIMUM_NAME_LENGTH;
            _errorText.enabled = false;

            ConfigList configList = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList");
            List<string> ids = new List<string>();
            foreach (string id in configList[0].GetPlayerCharacters())
            {
                if (!string.IsNullOrEmpty(id))
                {
                    ids.Add(id.Trim());
                }
            }
            _characterIds = ids.ToArray();

            SelectCharacter(0);
        }

        /// <summary>
        /// Selects the character at the index, wrapping around at both ends.
        /// </summary>
        public void SelectCharacter(int index)
        {
            if (_characterIds.Length == 0)
            {
                return;
            }

            _selectedIndex = ((index % _characterIds.Length) + _characterIds.Length) % _characterIds.Length;
            _characterName.text = Localization.Instance.GetCharacterName(SelectedCharacterId);
        }

        public void OnNextClicked()
        {
            SelectCharacter(_selectedIndex + 1);
        }

        public void OnPreviousClicked()
        {
            SelectCharacter(_selectedIndex - 1);
        }

        /// <summary>
        /// An empty name shows an error and keeps the popup open.
        /// </summary>
        public void OnConfirmClicked()
        {
            string playerName = _nameInput.text == null ? string.Empty : _nameInput.text.Trim();
            if (playerName.Length == 0)
            {
                _errorText.enabled = true;
                _errorText.text = Localization.Instance.GetText("LOC_ERROR_STRING_TOO_SHORT{min}", 1);
                return;
            }

            GameManager gameManager = SingletonMonoBehaviour<GameManager>.Instance;
            PlayerModel player = gameManager.PegasusModel.Player;

            gameManager.Pipeline.ExecuteCommand(new SetNameCommand(player, playerName));
            if (string.IsNullOrEmpty(player.PlayerCharacterId) && SelectedCharacterId != null)
            {
                gameManager.Pipeline.ExecuteCommand(new SelectPlayerCharacterCommand(player, SelectedCharacterId));
            }

            gameManager.PlayerInfoController.UpdatePlayerInfo(info =>
            {
                info.PlayerName = player.Name;
            }, true);

            SingletonMonoBehaviour<PopupManager>.Instance.Close(this);

            if (_onDone != null)
            {
                _onDone();
            }
        }
    }
}
