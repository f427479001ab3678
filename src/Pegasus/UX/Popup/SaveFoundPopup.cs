/*
 * Lets the player pick between two save summaries, a previous one and a current one, and reports
 * the choice through a callback. Initialize fills each side's name, level and last-played labels.
 * It starts one guild lookup per side that fills or hides the guild label, stores the callback and
 * resets both sides to neutral. The click handlers switch the sides between neutral, selected and
 * unselected, and the confirm panel shows only once a side is picked.
 */
using Pegasus.Model.Discovery;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class SaveFoundPopup : QuareTor.Sdk.UX.Popup.PopupBase
    {
        /// <summary>
        /// Widget set for one save side; the popup holds one set for the previous save and one for
        /// the current save.
        /// </summary>
        [Serializable]
        public class Game
        {
            public ButtonAnalytics Button;
            public GameObject Selected;
            public GameObject Unselected;
            public TextMeshProUGUI PlayerName;
            public TextMeshProUGUI PlayerLevel;
            public TextMeshProUGUI GuildName;
            public TextMeshProUGUI LastPlayed;
        }

        [SerializeField]
        private Game _previousGame;
        [SerializeField]
        private Game _currentGame;
        [SerializeField]
        private GameObject _confirm;
        [SerializeField]
        private Button _backButton;
        [SerializeField]
        private Button _confirmButton;

        private Action<bool> _onRestore;

        public void Initialize(PlayerDataInfoDiscovery previousInfo, PlayerDataInfoDiscovery currentInfo, Action<bool> onRestore)
        {
            _previousGame.PlayerName.text = previousInfo != null ? Localization.Instance.GetText("LOC_UI_SAVE_PLAYERNAME",previousInfo.PlayerName) : string.Empty;
            _currentGame.PlayerName.text = currentInfo != null ? Localization.Instance.GetText("LOC_UI_SAVE_PLAYERNAME", currentInfo.PlayerName) : string.Empty;
            _previousGame.PlayerLevel.text = previousInfo != null ? Localization.Instance.GetText("LOC_UI_SAVE_PLAYERLEVEL", previousInfo.PlayerLevel.ToString()) : string.Empty;
            _currentGame.PlayerLevel.text = currentInfo != null ? Localization.Instance.GetText("LOC_UI_SAVE_PLAYERLEVEL", currentInfo.PlayerLevel.ToString()) : string.Empty;
            // Elapsed time is pipeline time minus the save's last online time, e.g. 1000 - 400
            // gives 600 for FormatTime; a last online time of zero or less, or a null info, leaves
            // the label empty.
            _previousGame.LastPlayed.text = previousInfo != null ? previousInfo.LastOnlineTime > 0 ? Localization.Instance.GetText("LOC_LAST_PLAYED", UXHelpers.FormatTime(GameManager.Instance.Pipeline.Time - previousInfo.LastOnlineTime)) : string.Empty : string.Empty;
            _currentGame.LastPlayed.text = currentInfo != null ? currentInfo.LastOnlineTime > 0 ? Localization.Instance.GetText("LOC_LAST_PLAYED", UXHelpers.FormatTime(GameManager.Instance.Pipeline.Time - currentInfo.LastOnlineTime)) : string.Empty : string.Empty;
            // The current save's last-played label is hidden whatever text was just set.
            _currentGame.LastPlayed.gameObject.SetActive(false);
            if (previousInfo != null)
            {
                // The guild label is filled or hidden inside the callback, so its final state
                // depends on when the lookup answers, not on the end of Initialize.
                GameManager.Instance.GuildController.GetGuildInfoById(previousInfo.GuildId, (guildinfo, success) =>
                {
                    if (success == true)
                    {
                        _previousGame.GuildName.text = Localization.Instance.GetText("LOC_UI_SAVE_GUILDNAME", guildinfo.Name);
                    }
                    else
                    {
                        _previousGame.GuildName.gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                _previousGame.GuildName.gameObject.SetActive(false);
            }
            if (currentInfo != null)
            {
                GameManager.Instance.GuildController.GetGuildInfoById(currentInfo.GuildId, (guildinfo, success) =>
                {
                    if (success == true)
                    {
                        _currentGame.GuildName.text = Localization.Instance.GetText("LOC_UI_SAVE_GUILDNAME", guildinfo.Name);
                    }
                    else
                    {
                        _currentGame.GuildName.gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                _currentGame.GuildName.gameObject.SetActive(false);
            }

            // The callback is stored before the reset so it is in place for the first confirm;
            // OnClickBack then shows both pick buttons and hides the confirm panel.
            _onRestore = onRestore;
            OnClickBack();
        }

        /// <summary>
        /// Neutral (both flags false) shows only the pick button; selected shows the Selected
        /// object, unselected the Unselected object, and either flag hides the button.
        /// </summary>
        private void SetState(Game game, bool selected, bool unselected)
        {
            game.Selected.SetActive(selected);
            game.Unselected.SetActive(unselected);
            game.Button.gameObject.SetActive(!selected && !unselected);
        }

        public void OnClickPrevious()
        {
            SetState(_previousGame, true, false);
            SetState(_currentGame, false, true);
            _confirm.SetActive(true);
        }

        public void OnClickCurrent()
        {
            SetState(_previousGame, false, true);
            SetState(_currentGame, true, false);
            _confirm.SetActive(true);
        }

        public void OnClickBack()
        {
            SetState(_previousGame, false, false);
            SetState(_currentGame, false, false);
            _confirm.SetActive(false);
        }

        public void OnClickConfirm()
        {
            // The previous side's Selected object is active only after OnClickPrevious, so this
            // passes true for the previous save and false for the current one.
            _onRestore(_previousGame.Selected.activeSelf);
            QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close(this);
        }
    }
}
