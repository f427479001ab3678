/*
 * Drives one line of a call transcript between Joshi and Hiraga. UpdateVisuals shows the container
 * of the line's speaker and hides the other one. It fills that speaker's label, starts a
 * typewriter reveal on it and records the speaker in _isHiragaTalking. SetAsOldLine and
 * SkipAnimation act only on the label recorded there, so they assume UpdateVisuals ran first;
 * before that the flag is false and they touch Joshi's label.
 */
namespace Pegasus.UX.Popup
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using Effects;

    public class JoshiCallingLine : MonoBehaviour
    {
        #region Visuals serialized fields

        [SerializeField]
        private GameObject _joshiTalkingContainer;

        [SerializeField]
        private GameObject _hiragaTalkingContainer;

        [SerializeField]
        private TextMeshProUGUI _joshiTalkingLabel;

        [SerializeField]
        private TextMeshProUGUI _hiragaTalkingLabel;

        [Tooltip("Color to be used for the new text, so the last one in the call")]
        [SerializeField]
        private Color _newTextColorJoshi;

        [SerializeField]
        private Color _oldTextColorJoshi;

        [Tooltip("Color to be used for the new text, so the last one in the call")]
        [SerializeField]
        private Color _newTextColorHiraga;

        [SerializeField]
        private Color _oldTextColorHiraga;

        #endregion

        /// <summary>
        /// Set by each UpdateVisuals call; picks the label that SetAsOldLine and SkipAnimation act
        /// on.
        /// </summary>
        private bool _isHiragaTalking;

        public void UpdateVisuals(string text, bool isHiragaTalking,
            Action onShowEffectCompletedCallback = null)
        {
            this._isHiragaTalking = isHiragaTalking;

            this._joshiTalkingContainer.SetActive(!isHiragaTalking);
            this._hiragaTalkingContainer.SetActive(isHiragaTalking);

            if(isHiragaTalking)
            {
                this._hiragaTalkingLabel.text = text;
                this._hiragaTalkingLabel.color = this._newTextColorHiraga;
                // Starting from zero visible characters lets the typewriter effect reveal the text
                // from nothing. The label must carry a TextTypeWriterEffect, or GetComponent
                // returns null and the next call throws.
                this._hiragaTalkingLabel.maxVisibleCharacters = 0;

                this._hiragaTalkingLabel.GetComponent<TextTypeWriterEffect>().
                    StartEffect(false, onShowEffectCompletedCallback);
                
                // The label is rebuilt before its container so the container's layout is computed
                // from the label's new size in this frame rather than at the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this._hiragaTalkingLabel.transform);
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this._hiragaTalkingContainer.transform);
            }
            else
            {
                this._joshiTalkingLabel.text = text;
                this._joshiTalkingLabel.color = this._newTextColorJoshi;
                this._joshiTalkingLabel.maxVisibleCharacters = 0;

                this._joshiTalkingLabel.GetComponent<TextTypeWriterEffect>().
                    StartEffect(false, onShowEffectCompletedCallback);

                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this._joshiTalkingLabel.transform);
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this._joshiTalkingContainer.transform);
            }
        }

        /// <summary>
        /// Recolors the current line with its speaker's old-text color, so it reads as earlier than
        /// the latest line of the call.
        /// </summary>
        public void SetAsOldLine()
        {
            if(this._isHiragaTalking)
            {
                this._hiragaTalkingLabel.color = this._oldTextColorHiraga;
            }
            else
            {
                this._joshiTalkingLabel.color = this._oldTextColorJoshi;
            }
        }

        public void SkipAnimation()
        {
            if(this._isHiragaTalking)
            {
                this._hiragaTalkingLabel.GetComponent<TextTypeWriterEffect>().SkipEffect();
            }
            else
            {
                this._joshiTalkingLabel.GetComponent<TextTypeWriterEffect>().SkipEffect();
            }
        }
    }
}
