/*
 * Collects a player name, checks its length and applies it through the game pipeline. OnOpen hides
 * any leftover error and caps the input field. OkClicked rejects short text with a localized
 * error. Otherwise it runs a SetNameCommand on the player model, copies the stored name into
 * player info, closes itself, refreshes the street HUD name and pushes team power to the
 * leaderboard.
 */
using Pegasus.Model.Discovery;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class EnterNamePopup : PopupBase
    {
        private const int MINIMUM_LENGTH = 4;

        private const int MAXIMUM_LENGTH = 16;

        [SerializeField] private Text _inputText;
        [SerializeField] private InputField _inputField;
        [SerializeField] private Button _okButton;
        [SerializeField] private TextMeshProUGUI _errorText;

        public override void OnOpen()
        {
            base.OnOpen();

            HideError();

            _inputField.characterLimit = MAXIMUM_LENGTH;
        }

        public void OkClicked()
        {
            HideError();

            // Validation reads _inputText, not _inputField. A three-character entry such as "abc"
            // fails here and the popup stays open.
            if (string.IsNullOrEmpty(_inputText.text) || _inputText.text.Length < MINIMUM_LENGTH)
            {
                OnError(Localization.Instance.GetText("LOC_ERROR_STRING_TOO_SHORT{min}", MINIMUM_LENGTH));
                return;
            }

            // This trim backs up characterLimit from OnOpen. Text longer than 16 characters is cut
            // to its first 16.
            if (_inputText.text.Length > MAXIMUM_LENGTH)
                _inputText.text = _inputText.text.Substring(0, MAXIMUM_LENGTH);

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                new SetNameCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player, _inputText.text));

            SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.UpdatePlayerInfo(x =>
            {
                // The name is read back from the model rather than from the input, so player info
                // gets whatever the command stored.
                x.PlayerName = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Name;
            }, true);
            SingletonMonoBehaviour<PopupManager>.Instance.Close<EnterNamePopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Get<StreetHUD>(x =>
            {
                x.UpdateName();
            });
            SingletonMonoBehaviour<GameManager>.Instance.UpdateTeamPowerToLeaderboard();
        }

        private void HideError()
        {
            _errorText.enabled = false;
        }

        private void OnError(string errorMessage)
        {
            _errorText.enabled = true;
            _errorText.text = errorMessage;
        }
    }
}
