/*
 * Shows and applies player settings: interface language, music and effects toggles, and links to
 * support, privacy and terms. The language list comes from the first ConfigList entry, and its
 * order ties dropdown indices to language codes both when drawing and when applying a choice.
 * Toggle states are kept in PlayerPrefs and drive audio mute groups. While the popup is open, a
 * support message handler is registered with the Helpshift callback singleton so incoming counts
 * update the badge, and it is unregistered on close.
 */
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using QuareTor.Sdk.Utils;
using Pegasus;
using Pegasus.Externals;
using Pegasus.Model;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class SettingsPopup : PopupBase
    {
        [SerializeField]
        private TMP_Dropdown _languageSelector;
        [SerializeField]
        private Toggle _musicToggle;
        [SerializeField]
        private Toggle _effectsToggle;
        [SerializeField]
        private NumberNotificationBadge _supportNotification;

        /// <summary>
        /// Created once and kept, so the same delegate instance is passed to both the add in OnOpen
        /// and the remove in OnClose.
        /// </summary>
        private System.Action<int> _onMessageReceived;

        public override void OnOpen()
        {
            base.OnOpen();
            // The handler is registered only when the callback singleton exists; OnClose checks
            // the same before removing it.
            if(SingletonMonoBehaviour<HelpshiftCallback>.Instance != null)
            {
                if (_onMessageReceived == null)
                {
                    _onMessageReceived = (int val) =>
                    {
                        _supportNotification.Init(val);
                    };
                }
                SingletonMonoBehaviour<HelpshiftCallback>.Instance.AddOnMessageReceived(_onMessageReceived);
            }
            UpdateVisualisation();
        }

        public override void OnLanguageChanged()
        {
            UpdateVisualisation();
        }


        private void UpdateVisualisation()
        {
            // Language codes; dropdown option i stands for loc[i].
            string[] loc = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].GetLanguages();

            List<TMP_Dropdown.OptionData> languages = new List<TMP_Dropdown.OptionData>();
            // Stays 0, the first language, when the current language is not in the list.
            int optionIndex = 0;
            _languageSelector.ClearOptions();
            string currentLanguage = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Settings.CurrentLanguage;
            for (int i = 0; i < loc.Length; i++)
            {
                languages.Add(new TMP_Dropdown.OptionData(Localization.Instance.GetLanguageName(loc[i])));
                // E.g. codes {"en","fr","de"} with current "fr" select option 1.
                if (loc[i].CompareTo(currentLanguage) == 0)
                {
                    optionIndex = i;
                }
            }
            _languageSelector.AddOptions(languages);
            _languageSelector.value = optionIndex;
            // A missing key reads as 1, so both toggles start on; any stored value other than 0
            // also counts as on.
            _musicToggle.isOn = PlayerPrefs.GetInt(NGPlayerPrefs.S_MusicKey, 1) == 0 ? false : true;
            _effectsToggle.isOn = PlayerPrefs.GetInt(NGPlayerPrefs.S_EffectsKey, 1) == 0 ? false : true;
        }

        public void ChangeLanguage()
        {
            string[] loc = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].GetLanguages();
            // Applies the code at the dropdown's index; if that index is past the end of the list,
            // nothing is applied.
            for (int i = 0; i < loc.Length; i++)
            {
                if (i == _languageSelector.value)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(
                        new SetLanguageCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Settings, loc[i]));
                    // Runs after the setting command has stored the new code.
                    SingletonMonoBehaviour<GameManager>.Instance.UpdateLanguage(string.Empty);
                    break;
                }
            }

        }

        public void ToggleMusicClick()
        {
            bool isOn = _musicToggle.isOn;
            // Turning the toggle off mutes the music group and stores 0; turning it on unmutes and
            // stores 1, which UpdateVisualisation reads back.
            SingletonMonoBehaviour<QuareTor.Sdk.Audio.AudioManager>.Instance.SetMute("MusicVolume" , !isOn);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_MusicKey, isOn == true ? 1 : 0);
        }

        public void ToggleEffectsClick()
        {
            bool isOn = _effectsToggle.isOn;
            SingletonMonoBehaviour<QuareTor.Sdk.Audio.AudioManager>.Instance.SetMute("SFXVolume", !isOn);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_EffectsKey, isOn == true ? 1 : 0);
        }

        public void ButtonFacebookConnectClick()
        {
        }

        public void ButtonGooglePlayConnectClick()
        {
            SingletonMonoBehaviour<GameManager>.Instance.SecondaryAuthenticatorController.AskLogin();
        }

        public void ButtonCloseClick()
        {
            SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<SettingsPopup>();
        }

        public void ButtonTipsClick()
        {

        }

        public void ButtonSupportClick()
        {
            SingletonMonoBehaviour<HelpshiftManager>.Instance.ShowFAQs();
        }

        public void ButtonPrivacyClick()
        {
            // Init runs in the open callback with the privacy policy type; the terms button does
            // the same with the terms type.
            SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Open<FullScreenTextReaderPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, (popup) =>
            {
                popup.Init(FullScreenTextReaderPopupType.PrivacyPolicy);
            });
        }

        public void ButtonTermsClick()
        {
            SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Open<FullScreenTextReaderPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, (popup) =>
            {
                popup.Init(FullScreenTextReaderPopupType.TermsOfService);

            });
        }

        public override void OnClose()
        {
            base.OnClose();
            // The base close runs first, and removal happens only if a handler was created by an
            // earlier OnOpen.
            if (SingletonMonoBehaviour<HelpshiftCallback>.Instance != null && _onMessageReceived != null)
            {
                SingletonMonoBehaviour<HelpshiftCallback>.Instance.RemoveOnMessageReceived(_onMessageReceived);
            }
        }
    }
}
