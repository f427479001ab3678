/*
 * Provides the in-combat pause menu. It stops game time while open and restores it on close,
 * mirrors the music and effects toggles to PlayerPrefs and the AudioManager, and offers a forfeit
 * that first asks for confirmation.
 */
using Pegasus.Combat;
using Pegasus.Model;
using Pegasus.Model.Combat;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Utils;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Pegasus.UX.Popup
{
    public class CombatSettingsPopup : PopupBase
    {
        [SerializeField] private Toggle _musicToggle;
        [SerializeField] private Toggle _effectsToggle;
        [SerializeField] private TextMeshProUGUI _tipText;

        public override void OnOpen()
        {
            base.OnOpen();
            UpdateToMatchPrefs();
            // A time scale of 0 freezes scaled-time gameplay; OnClose sets it back to 1, so every
            // path out must close through PopupManager.
            Time.timeScale = 0;
        }

        private void UpdateToMatchPrefs()
        {
            // A missing key reads as 1, so music and effects count as on until the player turns
            // them off.
            _musicToggle.isOn = (PlayerPrefs.GetInt(NGPlayerPrefs.S_MusicKey, 1) == 0) ? false : true;
            _effectsToggle.isOn = (PlayerPrefs.GetInt(NGPlayerPrefs.S_EffectsKey, 1) == 0) ? false : true;
        }

        public void ToggleMusicClick()
        {
            // The toggle's new value is read here, so this must be bound to a point after the
            // toggle has changed.
            var musicIsOn = _musicToggle.isOn;
            SingletonMonoBehaviour<AudioManager>.Instance.SetMute("MusicVolume", !musicIsOn);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_MusicKey, musicIsOn ? 1 : 0);
        }

        public void ToggleEffectsClick()
        {
            var effectsIsOn = _effectsToggle.isOn;
            SingletonMonoBehaviour<AudioManager>.Instance.SetMute("SFXVolume", !effectsIsOn);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_EffectsKey, effectsIsOn ? 1 : 0);
        }

        public void ButtonTipsClicked()
        {
        }

        public void ButtonPreviousTipClicked()
        {
        }

        public void ButtonNextTipClicked()
        {
        }

        public void ButtonContinueClicked()
        {
            ButtonCloseClick();
        }

        public void ButtonForfeitClicked()
        {
            // The confirmation popup is configured in the open callback and reports its answer to
            // OnForfeitConfirmation.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<ConfirmationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive,
                (popup) =>
                {
                    popup.Show(
                        Localization.Instance.GetText("LOC_UI_FORFEIT_CONFIRMATION_TITLE"),
                        Localization.Instance.GetText("LOC_UI_FORFEIT_CONFIRMATION_MESSAGE"),
                        Localization.Instance.GetText("LOC_YES"),
                        Localization.Instance.GetText("LOC_NO"),
                        OnForfeitConfirmation);
                });
        }

        public void OnForfeitConfirmation(bool forfeit)
        {
            // A "no" answer does nothing and the menu stays open. A "yes" closes the menu, runs
            // the forfeit command on the current model and then switches combat autoplay on.
            if (forfeit) {
                ButtonCloseClick();
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new ForfeitCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));
                CombatVisualization.Instance.ToggleAutoplay(true);
            }
        }

        public void ButtonCloseClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<CombatSettingsPopup>();
        }

        public override void OnClose()
        {
            base.OnClose();
            Time.timeScale = 1;
        }
    }
}
