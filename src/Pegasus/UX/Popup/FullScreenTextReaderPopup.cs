using System.Collections;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class FullScreenTextReaderPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private TextMeshProUGUI _descriptionCredits;
        [SerializeField] private TextMeshProUGUI _title;

        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private ContentSizeFitter _sizeFitter;
        [SerializeField] private RectTransform _scrollContent;

        private FullScreenTextReaderPopupType _type;

        public void Init(FullScreenTextReaderPopupType type)
        {
            _type = type;
        }
        /// <summary>
        /// Init must run before opening, or the default type, TermsOfService, is shown. Any type
        /// other than the first two falls through to credits.
        /// </summary>
        public override void OnOpen()
        {
            if (_type == FullScreenTextReaderPopupType.TermsOfService)
                SetupTermsOfService();
            else if (_type == FullScreenTextReaderPopupType.PrivacyPolicy)
                SetupPrivacyPolicy();
            else
                SetupCredits();

            StartCoroutine(ResizeContent());
        }

        public void OnClickClose()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<FullScreenTextReaderPopup>();
        }

        private void SetupTermsOfService()
        {
            _description.gameObject.SetActive(true);
            _descriptionCredits.gameObject.SetActive(false);
            _title.text = Localization.Instance.GetText("LOC_TERMS_SERVICE_TITLE");
            _description.text = Localization.Instance.GetText("LOC_TERMS_SERVICE_TEXT");
        }

        private void SetupPrivacyPolicy()
        {
            _description.gameObject.SetActive(true);
            _descriptionCredits.gameObject.SetActive(false);
            _title.text = Localization.Instance.GetText("LOC_PRIVACY_POLICY_TITLE");
            _description.text = Localization.Instance.GetText("LOC_PRIVACY_POLICY_TEXT");
        }

        private void SetupCredits()
        {
            _description.gameObject.SetActive(false);
            _descriptionCredits.gameObject.SetActive(true);
            _title.text = Localization.Instance.GetText("LOC_CREDITS_TITLE");
            // Credits text goes into _descriptionCredits, the field shown here.
            _descriptionCredits.text = Localization.Instance.GetText("LOC_CREDITS_TEXT");
        }

        /// <summary>
        /// The fitter is kept enabled for exactly one frame so layout can measure the text. It is
        /// then disabled so later layout passes leave the size alone.
        /// </summary>
        private IEnumerator ResizeContent()
        {
            // Make content size fitter enabled one frame to resize content
            _sizeFitter.enabled = true;
            yield return null;
            // Save size
            Vector2 size = _scrollContent.sizeDelta;
            // Now disable size fitter that is now at correct size
            _sizeFitter.enabled = false;
            // And restore size
            _scrollContent.sizeDelta = size;

            // A value of (0, 1) scrolls to the top, so reading starts at the first line.
            _scrollRect.normalizedPosition = new Vector2(0f, 1f);
        }
    }
}
