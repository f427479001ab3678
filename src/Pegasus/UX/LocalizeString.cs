/*
 * Shows the localized text for a serialized key on the TextMeshPro label of the same GameObject.
 * Awake finds the label, subscribes to the language-changed event and fills the text. Each
 * language change refills the label, and OnDestroy unsubscribes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pegasus.UX
{
    public class LocalizeString : MonoBehaviour
    {
        [SerializeField]
        private string _localizationKey = null;
        private TextMeshProUGUI _text;

        public void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            if(_text == null)
            {
                Debug.LogError("Gameobject " + name + " has localization component, but no text component");
                // Only this component is removed, and it returns before subscribing, so the label
                // is never written; the GameObject stays.
                Destroy(this);
                return;
            }
            // An empty key is only logged; the component still subscribes and asks for text with
            // that key.
            if(String.IsNullOrEmpty(_localizationKey))
            {
                Debug.LogError("Gameobject " + name + " has localization component, but to localization key is set");
            }

            Localization.Instance.OnLocalizationLanguageChanged += Instance_OnLocalizationLanguageChanged;

            UpdateText();
        }

        private void UpdateText()
        {
            // Until localizations are loaded the label keeps its current text and is refilled only
            // on a later language-changed event.
            if(Localization.Instance.LocalizationsLoaded() == true)
            {
                _text.text = Localization.Instance.GetText(_localizationKey);
            }
        }

        private void Instance_OnLocalizationLanguageChanged(string newLanguageID)
        {
            UpdateText();
        }

        public void OnDestroy()
        {
            // The check avoids touching the singleton once it is no longer available.
            if(Localization.Instance != null)
            {
                Localization.Instance.OnLocalizationLanguageChanged -= Instance_OnLocalizationLanguageChanged;
            }
        }
    }
}
